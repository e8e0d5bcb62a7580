using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

public class HistoryAndLicenceTests
{
    [Fact]
    public void The_history_view_lists_each_sheet_and_opens_the_card_of_the_selected_one()
    {
        App.Seed();
        string title = null;
        var timeline = new List<string>();
        App.Run(form =>
        {
            App.Click(form, "Asset History Sheets");
            Assert.Equal(Repository.DB.HistorySheets.Select(h => h.SerialNumber), App.Column(form, 0));
            Assert.Equal(new[] { "2026-10-05", "" }, App.Column(form, 4).Skip(1).Take(2));

            App.Select(form, r => (string)r.Cells[0].Value == "SN-HP-2026-002");
            using (new Modals(card => { title = card.Text; timeline.AddRange(App.Find<ListBox>(card).Items.Cast<string>()); App.Click(card, "Close"); }))
                App.Click(form, "View Asset Card");
        });
        Assert.EndsWith("SN-HP-2026-002", title);
        Assert.Equal(new[] {
            "[2026-10-01] Purchased via GeM Order GEMC-5116877209341, inwarded to Central Store.",
            "[2026-10-05] Supplied to Northfield Branch Unit vide Letter No: INV/SUPPLY/2026/01." }, timeline);
    }

    private static List<string> Activate(string key)
    {
        var said = new List<string>();
        App.Run(form =>
        {
            App.Click(form, "License & Activation");
            App.Find<TextBox>(form).Text = key;
            using (new Modals(App.Answer("OK", said)))
                App.Click(form, "Activate");
            Assert.NotNull(App.Find<Label>(form, l => l.Text == "trial"));
        });
        Assert.Equal("trial", App.OnDisk().License.Status);
        Assert.Null(Repository.DB.License.LicenseKey);
        return said;
    }

    [Fact]
    public void A_key_that_does_not_start_with_DIGI_is_refused()
    {
        App.Seed();
        Assert.Equal(new[] { "Invalid key format. License keys start with DIGI-" }, Activate("KEY-1234-5678"));
    }

    [Fact]
    public void A_key_the_portal_refuses_leaves_the_trial_and_shows_the_portals_error()
    {
        using (var portal = new FakePortal("{\"success\":false,\"error\":\"Unknown license key.\"}"))
        {
            App.Seed(serverUrl: portal.Url);
            Assert.Equal(new[] { "Unknown license key." }, Activate(" digi-y365-abcd "));
            string sent = portal.Bodies("/api/license/redeem").Single();
            Assert.Contains("\"key\":\"DIGI-Y365-ABCD\"", sent);
            Assert.Contains("\"deviceId\":\"" + Repository.GetHardwareDeviceId() + "\"", sent);
        }
    }
}
