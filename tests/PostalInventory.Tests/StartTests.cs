using System.IO;
using System.Linq;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

public class StartTests
{
    [Fact]
    public void The_sidebar_shows_each_view_filled_from_the_data_file()
    {
        App.Seed(db => { db.Settings.OfficeName = "Hilltown Divisional Office"; db.Items[4].Stock = 0; });
        App.Run(form =>
        {
            Assert.Contains("Hilltown Divisional Office", form.Text);
            Assert.Contains("COMP_HW", App.Column(form, 0));

            var views = new[] {
                new { Button = "Store Item Master", Column = 0, Shows = "Digital Weighing Scale 10kg" },
                new { Button = "GeM Purchases", Column = 1, Shows = "GEMC-5116877209342" },
                new { Button = "Stock Ledger", Column = 5, Shows = "❌ Out of Stock" },
                new { Button = "Supplies & Dispatches", Column = 1, Shows = "INV/SUPPLY/2026/01" },
                new { Button = "Branch Offices", Column = 0, Shows = "Eastwood Zonal Depot" },
                new { Button = "Asset History Sheets", Column = 0, Shows = "SN-HP-2026-004" },
                new { Button = "Category Master", Column = 0, Shows = "BIOMETRIC" }
            };
            foreach (var v in views)
            {
                App.Click(form, v.Button);
                Assert.Contains(v.Shows, App.Column(form, v.Column));
                Assert.Single(App.All(form).OfType<DataGridView>());
            }

            App.Click(form, "License & Activation");
            Assert.NotNull(App.Find<Label>(form, l => l.Text == Repository.GetHardwareDeviceId()));
        });
    }

    [Fact]
    public void A_data_file_without_settings_or_offices_loads_with_defaults_and_a_running_trial()
    {
        File.WriteAllText(App.DataFile, "{\"Categories\":[{\"Id\":\"c1\",\"Code\":\"X\",\"Name\":\"Kept\",\"Active\":true}]}");
        Repository.Initialize();

        Assert.Equal("Kept", Repository.DB.Categories.Single().Name);
        Assert.False(string.IsNullOrWhiteSpace(Repository.DB.Settings.OfficeName));
        Assert.False(string.IsNullOrWhiteSpace(Repository.DB.Settings.SignatoryName));
        Assert.Null(Repository.DB.Settings.ServerUrl);
        Assert.Equal(5, Repository.DB.AttachedOffices.Count);
        Assert.Contains("Valley Field Station", Repository.DB.Offices);
        Assert.Equal("trial", Repository.DB.License.Status);
        Assert.True(Repository.IsWriteAllowed());
    }
}
