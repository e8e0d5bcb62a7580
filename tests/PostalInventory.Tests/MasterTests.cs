using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

public class MasterTests
{
    [Fact]
    public void A_category_is_added_edited_and_deleted_through_its_dialog()
    {
        App.Seed();
        App.Run(form =>
        {
            using (new Modals(dlg => { App.Set(dlg, "Category Code", "NET_EQP"); App.Set(dlg, "Category Name", "Network Equipment"); App.Click(dlg, "Save"); }))
                App.Click(form, "Add Category");
            Category added = App.OnDisk().Categories.Single(c => c.Code == "NET_EQP");
            Assert.True(added.Active);
            Assert.Equal(1, App.OnDisk().Categories.Count(c => c.Id == added.Id));
            Assert.Contains("Network Equipment", App.Column(form, 1));

            App.Select(form, r => (string)r.Cells[0].Value == "NET_EQP");
            using (new Modals(dlg => { App.Set(dlg, "Category Name", "Network & Wi-Fi"); App.Set(dlg, "Status", false); App.Click(dlg, "Save"); }))
                App.Click(form, "Edit Selected");
            Category edited = App.OnDisk().Categories.Single(c => c.Id == added.Id);
            Assert.Equal("Network & Wi-Fi", edited.Name);
            Assert.False(edited.Active);

            App.Select(form, r => (string)r.Cells[0].Value == "NET_EQP");
            using (new Modals(App.Answer("Yes")))
                App.Click(form, "Delete Selected");
            Assert.DoesNotContain(App.OnDisk().Categories, c => c.Id == added.Id);
            Assert.DoesNotContain("NET_EQP", App.Column(form, 0));
        });
    }

    [Fact]
    public void An_item_is_added_edited_and_deleted_and_a_deleted_category_shows_as_missing()
    {
        App.Seed();
        App.Run(form =>
        {
            App.Click(form, "Store Item Master");
            using (new Modals(dlg =>
            {
                App.Set(dlg, "Item Name", "UPS 1 kVA");
                App.Set(dlg, "Category", "Computer Hardware");
                App.Set(dlg, "Make", "APC");
                App.Set(dlg, "Reorder Level", 4);
                App.Click(dlg, "Save");
            }))
                App.Click(form, "Add New Item");
            ItemMaster added = App.OnDisk().Items.Single(i => i.Name == "UPS 1 kVA");
            Assert.Equal(new object[] { "cat-1", "Serialized", 0, 4, DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                         new object[] { added.CategoryId, added.Type, added.Stock, added.ReorderLevel, added.CreatedAt });

            App.Select(form, r => (string)r.Cells[0].Value == "UPS 1 kVA");
            using (new Modals(dlg => { App.Set(dlg, "Type", "Consumable"); App.Set(dlg, "Category", "Office Operational"); App.Click(dlg, "Save"); }))
                App.Click(form, "Edit Selected");
            ItemMaster edited = App.OnDisk().Items.Single(i => i.Id == added.Id);
            Assert.Equal("Consumable", edited.Type);
            Assert.Equal("cat-5", edited.CategoryId);

            App.Select(form, r => (string)r.Cells[0].Value == "UPS 1 kVA");
            using (new Modals(App.Answer("Yes")))
                App.Click(form, "Delete Selected");
            Assert.DoesNotContain(App.OnDisk().Items, i => i.Id == added.Id);

            App.Click(form, "Category Master");
            App.Select(form, r => (string)r.Cells[0].Value == "SCALE_SYS");
            using (new Modals(App.Answer("No")))
                App.Click(form, "Delete Selected");
            Assert.Equal(5, App.OnDisk().Categories.Count);
            using (new Modals(App.Answer("Yes")))
                App.Click(form, "Delete Selected");
            App.Click(form, "Store Item Master");
            Assert.Equal("Uncategorized", App.Grid(form).Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "Digital Weighing Scale 10kg").Cells[1].Value);
        });
    }

    [Fact]
    public void An_empty_name_is_refused_and_nothing_is_saved()
    {
        App.Seed();
        var said = new List<string>();
        App.Run(form =>
        {
            using (new Modals(dlg => { App.Set(dlg, "Category Code", "EMPTY"); App.Click(dlg, "Save"); Assert.True(dlg.Visible); App.Click(dlg, "Cancel"); }, App.Answer("OK", said)))
                App.Click(form, "Add Category");
            App.Click(form, "Store Item Master");
            using (new Modals(dlg => { App.Set(dlg, "Category", "Computer Hardware"); App.Click(dlg, "Save"); App.Click(dlg, "Cancel"); }, App.Answer("OK", said)))
                App.Click(form, "Add New Item");
        });
        Assert.Equal(new[] { "Category Code and Category Name are required.", "Item Name and Category are required." }, said);
        Assert.Equal(5, App.OnDisk().Categories.Count);
        Assert.Equal(5, App.OnDisk().Items.Count);
    }

    [Fact]
    public void After_the_trial_adding_an_item_is_refused_and_the_licence_view_shown()
    {
        App.Seed(db => db.License.TrialStartedAt = DateTime.UtcNow.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ss"));
        var said = new List<string>();
        App.Run(form =>
        {
            App.Click(form, "Store Item Master");
            using (new Modals(App.Answer("OK", said)))
                App.Click(form, "Add New Item");
            Assert.NotNull(App.Find<Label>(form, l => l.Text == "License Key"));
            Assert.Equal("expired", App.Find<Label>(form, l => l.Text == "expired").Text);
        });
        Assert.Contains("48-Hour Free Trial has concluded", said.Single());
        Assert.Equal(5, App.OnDisk().Items.Count);
    }
}
