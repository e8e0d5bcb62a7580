using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

public class SyncTests
{
    private static Label StatusLine(Form form)
    {
        return App.Find<Label>(form, l => l.Dock == DockStyle.Bottom);
    }

    [Fact]
    public void A_save_sends_the_payload_and_a_revoked_answer_revokes_the_licence()
    {
        using (var portal = new FakePortal("{\"deviceId\":\"x\",\"licenseStatus\":\"Revoked\"}"))
        {
            App.Seed(serverUrl: portal.Url);
            App.Run(form =>
            {
                Repository.SaveDatabase();
                App.WaitFor(() => StatusLine(form).Text.Contains("Online") && Repository.DB.License.Status == "revoked");
            });

            var sent = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(portal.Bodies("/api/sync").First());
            Assert.Equal(Repository.GetHardwareDeviceId(), sent["deviceId"]);
            var stats = (Dictionary<string, object>)sent["stats"];
            Assert.Equal(new object[] { 5, 5, 55, 2, 1, 5, 5 }, new[] { "categoriesCount", "itemsCount", "totalStock", "purchasesCount", "suppliesCount", "historySheetsCount", "attachedOfficesCount" }.Select(k => stats[k]));
            var full = (Dictionary<string, object>)sent["fullDatabase"];
            Assert.Equal(5, ((System.Collections.ArrayList)full["Categories"]).Count);
        }
    }

    [Fact]
    public void With_nothing_listening_the_status_line_and_sync_now_say_offline()
    {
        App.Seed();
        string url = Repository.DB.Settings.ServerUrl;
        var said = new List<string>();
        App.Run(form =>
        {
            App.Click(form, "License & Activation");
            using (new Modals(App.Answer("OK", said)))
            {
                // A manual sync that starts while an automatic one runs is dropped without an
                // answer, so the button is pressed again until one comes.
                for (int i = 0; i < 5 && said.Count == 0; i++)
                {
                    App.Click(form, "Sync Now");
                    App.WaitFor(() => said.Count == 1, 40, false);
                }
            }
            App.WaitFor(() => StatusLine(form).Text.Contains("Server Offline"));
        });
        Assert.StartsWith("Could not reach server at " + url, said.Single());
        Assert.False(Repository.IsOnline);
    }

    [Fact]
    public void The_dashboard_page_shows_each_item_with_its_stock_at_the_time_of_the_request()
    {
        App.Seed();
        Repository.DB.Items[4].Stock = 12;
        string page = new WebClient().DownloadString("http://localhost:5173/");
        Assert.Contains("<td>Barcoded Booking Labels (Roll)</td><td>12 Rolls</td><td>10</td><td>Healthy</td>", page);
        Assert.Contains("<th>Total stock</th><td>27</td>", page);
    }
}
