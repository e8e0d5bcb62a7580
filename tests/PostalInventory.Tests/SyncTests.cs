/*
 * Checks the link between the app and a licensing portal and a local dashboard page. A save starts
 * an automatic sync that posts a device id, stats and the whole database to /api/sync, and the
 * portal's answer can change the licence status. The status line at the bottom of the form shows
 * whether the server is online or offline.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

public class SyncTests
{
    /// <summary>
    /// The status line is found as the label docked to the bottom of the form.
    /// </summary>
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
                // A Revoked answer from the portal is stored in the licence as "revoked".
                App.WaitFor(() => StatusLine(form).Text.Contains("Online") && Repository.DB.License.Status == "revoked");
            });

            var sent = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(portal.Bodies("/api/sync").First());
            Assert.Equal(Repository.GetHardwareDeviceId(), sent["deviceId"]);
            var stats = (Dictionary<string, object>)sent["stats"];
            // JavaScriptSerializer reads the counts back as ints, so they are compared as objects;
            // 55 is the seeded total stock.
            Assert.Equal(new object[] { 5, 5, 55, 2, 1, 5, 5 }, new[] { "categoriesCount", "itemsCount", "totalStock", "purchasesCount", "suppliesCount", "historySheetsCount", "attachedOfficesCount" }.Select(k => stats[k]));
            var full = (Dictionary<string, object>)sent["fullDatabase"];
            Assert.Equal(5, ((System.Collections.ArrayList)full["Categories"]).Count);
        }
    }

    [Fact]
    public void Sync_now_pressed_while_an_automatic_sync_waits_still_answers_and_the_status_line_says_offline()
    {
        // Port 0 gets a free port; the listener accepts connections but never answers them.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        string url = "http://localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port;
        App.Seed(serverUrl: url);
        var said = new List<string>();
        App.Run(form =>
        {
            App.Click(form, "License & Activation");
            // The save's automatic sync waits on a portal that takes the connection and never
            // answers, until the portal goes away.
            Repository.SaveDatabase();
            App.WaitFor(() => Repository.IsSyncing);
            using (new Modals(App.Answer("OK", said)))
            {
                App.Click(form, "Sync Now");
                // This first wait comes before the listener stops; the single message is only
                // asserted on the second wait.
                App.WaitFor(() => said.Count == 1, 10, false);
                silent.Stop();
                App.WaitFor(() => said.Count == 1);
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
        // The stock is changed in memory only, without a save.
        Repository.DB.Items[4].Stock = 12;
        string page = new WebClient().DownloadString("http://localhost:5173/");
        Assert.Contains("<td>Barcoded Booking Labels (Roll)</td><td>12 Rolls</td><td>10</td><td>Healthy</td>", page);
        // The seed's total of 55 had 40 on this item, so 55 − 40 + 12 = 27 shows the page reads
        // the stock at request time.
        Assert.Contains("<th>Total stock</th><td>27</td>", page);
    }
}
