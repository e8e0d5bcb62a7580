/*
 * Drives the inventory window end to end through the App helpers, records a GeM purchase, issues
 * supplies and prints the stock register, then reloads the saved database with App.OnDisk to check
 * stock, orders and asset history sheets. Each test seeds a fresh database with App.Seed before
 * App.Run opens the form. Dialogs are answered by Modals handlers, which are set up before the
 * click that opens them. Page counts and message texts are gathered into lists and asserted once
 * the form has closed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

public class StockTests
{
    /// <summary>
    /// Checks every row of the dialog's "Serial Numbers" list whose history sheet has one of the
    /// given serials; rows not named are left as they were, not unchecked.
    /// </summary>
    private static void Tick(Form dlg, params string[] serials)
    {
        var list = (CheckedListBox)App.Field(dlg, "Serial Numbers");
        for (int i = 0; i < list.Items.Count; i++)
            if (serials.Contains(((ProductHistorySheet)list.Items[i]).SerialNumber)) list.SetItemChecked(i, true);
    }

    [Fact]
    public void A_purchase_raises_the_stock_and_opens_a_sheet_for_each_serial()
    {
        App.Seed();
        App.Run(form =>
        {
            App.Click(form, "GeM Purchases");
            using (new Modals(dlg =>
            {
                App.Set(dlg, "GeM Order No", "GEMC-777");
                App.Set(dlg, "Item", "Handheld Barcode Scanner");
                App.Set(dlg, "Quantity", 2);
                App.Set(dlg, "Unit Cost", 1500.5m);
                // Padded serials and a trailing line break must still give exactly two serials,
                // SN-HW-1 and SN-HW-2, trimmed and with the blank line dropped.
                App.Set(dlg, "Serial Numbers", "SN-HW-1\r\n SN-HW-2 \r\n");
                App.Click(dlg, "Save");
            }))
                App.Click(form, "Record GeM Purchase");
            Assert.Contains("GEMC-777", App.Column(form, 1));
        });
        PostalDatabase db = App.OnDisk();
        // itm-3 ends at 7 after the two units are added.
        Assert.Equal(7, db.Items.Single(i => i.Id == "itm-3").Stock);
        PurchaseOrder p = db.Purchases.Single(x => x.GemOrderNo == "GEMC-777");
        // The invoice amount is quantity times unit cost: 2 × 1500.5 = 3001.
        Assert.Equal(3001m, p.InvoiceAmount);
        Assert.Equal(new[] { "SN-HW-1", "SN-HW-2" }, p.SerialNumbers);
        ProductHistorySheet h = db.HistorySheets.Single(x => x.SerialNumber == "SN-HW-2");
        Assert.Equal(new[] { "itm-3", "Honeywell", "IN_STOCK", "Central Store (In Stock)", p.PurchaseDate }, new[] { h.ItemId, h.Make, h.Status, h.SuppliedOffice, h.PurchaseDate });
        // A sheet opened by a purchase has no supply date until the unit is supplied.
        Assert.Null(h.SupplyDate);
        Assert.Equal("Purchased via GeM Order GEMC-777, inwarded to Central Store.", h.Timeline.Single().Event);
    }

    [Fact]
    public void A_supply_lowers_the_stock_moves_the_ticked_sheets_and_previews_the_letter()
    {
        // D4 pads the index to four digits, giving SN-HW-2026-0000 to SN-HW-2026-0019.
        string[] many = Enumerable.Range(0, 20).Select(i => "SN-HW-2026-" + i.ToString("D4")).ToArray();
        // The stock is raised to 25 so that all 20 added in-stock sheets of itm-3 can be supplied
        // in one go.
        App.Seed(seed => { seed.Items[2].Stock = 25; seed.HistorySheets.AddRange(many.Select(sn => new ProductHistorySheet { SerialNumber = sn, ItemId = "itm-3", Status = "IN_STOCK" })); });
        var pages = new List<int>();
        var lowest = new List<int>();
        App.Run(form =>
        {
            App.Click(form, "Supplies & Dispatches");
            using (new Modals(dlg =>
            {
                App.Set(dlg, "Letter / Sanction Ref", "INV/SUPPLY/2026/09");
                App.Set(dlg, "Receiving Office", "City Center Station");
                App.Set(dlg, "Item", "Desktop PC");
                Tick(dlg, "SN-HP-2026-003", "SN-HP-2026-005");
                // The quantity follows the number of ticked serials, so two ticks give 2.
                Assert.Equal(2m, ((NumericUpDown)App.Field(dlg, "Quantity")).Value);
                App.Click(dlg, "Save");
            }, App.CountPages(pages, lowest)))
                App.Click(form, "Issue Supply to Branch");
            Assert.Contains("INV/SUPPLY/2026/09", App.Column(form, 1));

            // A serial list that wraps on several lines makes the letter's row taller.
            using (new Modals(dlg =>
            {
                App.Set(dlg, "Letter / Sanction Ref", "INV/SUPPLY/2026/10");
                App.Set(dlg, "Receiving Office", "City Center Station");
                App.Set(dlg, "Item", "Handheld Barcode Scanner");
                Tick(dlg, many);
                App.Click(dlg, "Save");
            }, App.CountPages(pages, lowest)))
                App.Click(form, "Issue Supply to Branch");
        });
        // Both letters fit on one page, even the one with twenty serials.
        Assert.Equal(new[] { 1, 1 }, pages);
        // The wrapped serial list must push the letter's lowest point more than 50 further down
        // than the two-serial letter does.
        Assert.True(lowest[1] > lowest[0] + 50, "the letter ends at " + string.Join(" and ", lowest));
        PostalDatabase db = App.OnDisk();
        // itm-1 ends at 1 after the two-unit Desktop PC supply.
        Assert.Equal(1, db.Items.Single(i => i.Id == "itm-1").Stock);
        SupplyDispatch d = db.Supplies.Single(s => s.LetterNumber == "INV/SUPPLY/2026/09");
        Assert.Equal(new[] { "SN-HP-2026-003", "SN-HP-2026-005" }, d.SerialNumbers);
        Assert.Equal(2, d.Quantity);
        ProductHistorySheet moved = db.HistorySheets.Single(h => h.SerialNumber == "SN-HP-2026-005");
        Assert.Equal(new[] { "ACTIVE_AT_OFFICE", "City Center Station", d.DispatchDate }, new[] { moved.Status, moved.SuppliedOffice, moved.SupplyDate });
        Assert.Equal("Supplied to City Center Station vide Letter No: INV/SUPPLY/2026/09.", moved.Timeline.Last().Event);
        // SN-HP-2026-004 was not ticked, so its sheet stays in stock.
        Assert.Equal("IN_STOCK", db.HistorySheets.Single(h => h.SerialNumber == "SN-HP-2026-004").Status);
    }

    [Fact]
    public void A_wrong_serial_count_a_known_serial_and_a_quantity_above_the_stock_are_refused()
    {
        App.Seed();
        // Collects the text of each message box answered with OK, in order.
        var said = new List<string>();
        App.Run(form =>
        {
            App.Click(form, "GeM Purchases");
            using (new Modals(dlg =>
            {
                App.Set(dlg, "GeM Order No", "GEMC-1");
                App.Set(dlg, "Item", "Thermal Receipt Printer");
                App.Set(dlg, "Quantity", 2);
                App.Set(dlg, "Serial Numbers", "SN-NEW-1");
                App.Click(dlg, "Save");
                // Now the count matches, but SN-HP-2026-002 already has a sheet, so the save is
                // refused again.
                App.Set(dlg, "Serial Numbers", "SN-NEW-1\nSN-HP-2026-002");
                App.Click(dlg, "Save");
                App.Click(dlg, "Cancel");
            }, App.Answer("OK", said), App.Answer("OK", said)))
                App.Click(form, "Record GeM Purchase");

            App.Click(form, "Supplies & Dispatches");
            using (new Modals(dlg =>
            {
                App.Set(dlg, "Letter / Sanction Ref", "L-1");
                App.Set(dlg, "Receiving Office", "South Hills Branch");
                App.Set(dlg, "Item", "Barcoded Booking Labels");
                // 41 is one more than the 40 rolls in store.
                App.Set(dlg, "Quantity", 41);
                App.Click(dlg, "Save");
                App.Click(dlg, "Cancel");
            }, App.Answer("OK", said)))
                App.Click(form, "Issue Supply to Branch");
        });
        Assert.Equal(new[] {
            "A serialized item needs one serial number a unit: 2 expected, 1 given.",
            "Serial number SN-HP-2026-002 already has an asset history sheet.",
            "Quantity must be from 1 to the stock in store (40 Rolls)." }, said);
        PostalDatabase db = App.OnDisk();
        // 2 purchases, 1 supply and 5 sheets are the seeded counts, so none of the refused saves
        // wrote anything.
        Assert.Equal(new[] { 2, 1, 5 }, new[] { db.Purchases.Count, db.Supplies.Count, db.HistorySheets.Count });
        Assert.Equal(new[] { 3, 40 }, new[] { db.Items[1].Stock, db.Items[4].Stock });
    }

    [Fact]
    public void The_stock_register_preview_renders_a_page_and_a_second_for_a_long_item_list()
    {
        var pages = new List<int>();
        // The database is seeded again on each pass: the seed alone must print on one page, and 60
        // more items must push the register onto a second page.
        foreach (int extra in new[] { 0, 60 })
        {
            App.Seed(db => db.Items.AddRange(Enumerable.Range(0, extra).Select(i => new ItemMaster { Id = "itm-x" + i, Name = "Form " + i, Unit = "Pads" })));
            App.Run(form =>
            {
                App.Click(form, "Stock Ledger");
                using (new Modals(App.CountPages(pages)))
                    App.Click(form, "Print Stock Register");
            });
        }
        Assert.Equal(new[] { 1, 2 }, pages);
    }
}
