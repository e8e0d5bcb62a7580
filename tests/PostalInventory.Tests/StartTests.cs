using System.Collections.Generic;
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

    [Fact]
    public void An_unreadable_data_file_is_left_as_it_is_and_a_seed_beside_the_program_is_only_copied()
    {
        App.Seed();
        string half = File.ReadAllText(App.DataFile).Substring(0, 500);
        File.WriteAllText(App.DataFile, half);
        Assert.Throws<IOException>(() => Repository.Initialize());
        Assert.Equal(half, File.ReadAllText(App.DataFile));

        File.Delete(App.DataFile);
        File.WriteAllText(App.SeedFile, "{\"Settings\":{\"ServerUrl\":\"http://localhost:" + App.FreePort() + "\"},\"Categories\":[{\"Id\":\"c1\",\"Name\":\"Seeded\"}]}");
        try
        {
            Repository.Initialize();
            Repository.DB.Categories[0].Name = "Changed";
            Repository.SaveDatabase();
            Assert.Contains("Seeded", File.ReadAllText(App.SeedFile));
            Assert.Equal("Changed", App.OnDisk().Categories.Single().Name);
        }
        finally { File.Delete(App.SeedFile); }
    }

    [Fact]
    public void A_save_that_cannot_write_the_data_file_says_so()
    {
        App.Seed();
        var said = new List<string>();
        App.Run(form =>
        {
            File.Delete(App.DataFile);
            Directory.CreateDirectory(App.DataFile);
            try
            {
                using (new Modals(App.Answer("OK", said)))
                    Repository.SaveDatabase();
            }
            finally { Directory.Delete(App.DataFile); }
        });
        Assert.StartsWith("The data could not be saved to " + App.DataFile, said.Single());
    }
}
