using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

public class OfficeTests
{
    [Fact]
    public void An_office_is_added_edited_and_deleted_and_supplies_offer_its_name_only_while_it_exists()
    {
        App.Seed();
        App.Run(form =>
        {
            App.Click(form, "Branch Offices");
            using (new Modals(dlg =>
            {
                App.Set(dlg, "Office Name", "Riverside SO");
                App.Set(dlg, "Type", "SO");
                App.Set(dlg, "PIN Code", "670999");
                App.Set(dlg, "Officer In-Charge", "P. Q. Sample");
                App.Click(dlg, "Save");
            }))
                App.Click(form, "Add Branch Office");
            Assert.Contains("Riverside SO", App.OnDisk().Offices);
            Label branchCard = App.Find<Label>(form, l => l.Text == "BRANCH OFFICES");
            Assert.NotNull(App.Find<Label>(branchCard.Parent, l => l.Text == "4"));

            App.Select(form, r => (string)r.Cells[0].Value == "Riverside SO");
            using (new Modals(dlg => { App.Set(dlg, "Mobile", "+91 90000 00099"); App.Click(dlg, "Save"); }))
                App.Click(form, "Edit Selected Office");
            AttachedOffice edited = App.OnDisk().AttachedOffices.Single(o => o.Name == "Riverside SO");
            Assert.Equal(new[] { "SO", "670999", "P. Q. Sample", "+91 90000 00099" }, new[] { edited.Type, edited.Pincode, edited.OfficerInCharge, edited.ContactPhone });
            Assert.True(edited.Active);

            App.Select(form, r => (string)r.Cells[0].Value == "Riverside SO");
            using (new Modals(App.Answer("Yes")))
                App.Click(form, "Delete Office");
            Assert.DoesNotContain("Riverside SO", App.Column(form, 0));
            Assert.DoesNotContain("Riverside SO", App.OnDisk().Offices);
            Assert.DoesNotContain(App.OnDisk().AttachedOffices, o => o.Name == "Riverside SO");

            App.Click(form, "Supplies & Dispatches");
            var offered = new List<string>();
            using (new Modals(dlg => { offered.AddRange(((ComboBox)App.Field(dlg, "Receiving Office")).Items.Cast<string>()); App.Click(dlg, "Cancel"); }))
                App.Click(form, "Issue Supply to Branch");
            Assert.Contains("South Hills Branch", offered);
            Assert.DoesNotContain("Riverside SO", offered);
        });
    }

    [Fact]
    public void The_search_box_filters_by_name_pin_in_charge_and_type()
    {
        App.Seed();
        App.Run(form =>
        {
            App.Click(form, "Branch Offices");
            TextBox search = App.Find<TextBox>(form);
            search.Text = "  VALLEY ";
            Assert.Equal(new[] { "Valley Field Station" }, App.Column(form, 0));
            search.Text = "670006";
            Assert.Equal(new[] { "City Center Station" }, App.Column(form, 0));
            search.Text = "g. h.";
            Assert.Equal(new[] { "City Center Station" }, App.Column(form, 0));
            search.Text = "zonal";
            Assert.Equal(new[] { "Eastwood Zonal Depot" }, App.Column(form, 0));
            search.Text = "+91 90000";
            Assert.Empty(App.Column(form, 0));
            search.Text = "";
            Assert.Equal(5, App.Column(form, 0).Count);
        });
    }

    [Fact]
    public void An_empty_office_name_is_refused_and_the_directory_preview_renders_a_page()
    {
        App.Seed();
        var said = new List<string>();
        var pages = new List<int>();
        App.Run(form =>
        {
            App.Click(form, "Branch Offices");
            using (new Modals(dlg => { App.Set(dlg, "PIN Code", "670001"); App.Click(dlg, "Save"); App.Click(dlg, "Cancel"); }, App.Answer("OK", said)))
                App.Click(form, "Add Branch Office");
            using (new Modals(App.CountPages(pages)))
                App.Click(form, "Print Offices Directory");
        });
        Assert.Equal(new[] { "Office Name is required." }, said);
        Assert.Equal(5, App.OnDisk().AttachedOffices.Count);
        Assert.Equal(new[] { 1 }, pages);
    }
}
