/*
 * Builds the modal dialogs that add and edit categories, store items and branch offices, record a
 * purchase and issue a supply to an office. Each dialog places its fields with AddDialogField at
 * fixed y positions, then passes AddDialogButtons a save callback. The callback checks the input,
 * changes Repository.DB in place, saves and returns true; returning RefuseInput's false leaves the
 * dialog open. An edit writes into the object passed in, and an add creates one with a prefixed
 * GUID id. After an OK result the matching view is redrawn with ShowTab, and a saved supply then
 * goes on to its letter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TALDARIO.PostalInventory.Native
{
    // The add / edit dialogs of the masters, the GeM purchase and the supply to a branch.
    public partial class MainForm : Form
    {
        /// <summary>
        /// A null c means add. The fields are copied into the category only inside the save
        /// callback, so Cancel leaves the data untouched.
        /// </summary>
        private void OpenCategoryDialog(Category c)
        {
            Form dlg = CreateModalForm(c == null ? "Add Category" : "Edit Category - " + c.Name, 500, 300);
            TextBox txtCode = AddDialogField(dlg, "Category Code", new TextBox { Text = c != null ? c.Code : "" }, 20);
            TextBox txtName = AddDialogField(dlg, "Category Name", new TextBox { Text = c != null ? c.Name : "" }, 56);
            TextBox txtDesc = AddDialogField(dlg, "Description", new TextBox { Text = c != null ? c.Description : "", Multiline = true, Height = 60 }, 92);
            CheckBox chkActive = AddDialogField(dlg, "Status", new CheckBox { Text = "Active", Checked = c == null || c.Active }, 162);

            AddDialogButtons(dlg, () =>
            {
                // Only blank code or name is refused; a code already used by another category is
                // not checked here.
                if (txtCode.Text.Trim() == "" || txtName.Text.Trim() == "") return RefuseInput("Category Code and Category Name are required.");
                Category cat = c ?? new Category { Id = NewId("cat-") };
                cat.Code = txtCode.Text.Trim();
                cat.Name = txtName.Text.Trim();
                cat.Description = txtDesc.Text.Trim();
                cat.Active = chkActive.Checked;
                // Only a new category is appended. An edited one is already in the list and was
                // changed in place.
                if (c == null) Repository.DB.Categories.Add(cat);
                Repository.SaveDatabase();
                return true;
            });
            // Each dialog is disposed once it closes. Under Mono a dialog left to the finalizer can
            // lay itself out again with its fonts already freed, which ends the program.
            using (dlg)
                if (dlg.ShowDialog(this) == DialogResult.OK) ShowTab("categories");
        }

        /// <summary>
        /// Removes the category alone; items keep whatever CategoryId they hold.
        /// </summary>
        private void DeleteCategory(Category c)
        {
            if (MessageBox.Show("Are you sure you want to delete category '" + c.Name + "'?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            Repository.DB.Categories.Remove(c);
            Repository.SaveDatabase();
            ShowTab("categories");
        }

        private void OpenItemDialog(ItemMaster item)
        {
            // Adding needs Repository.IsWriteAllowed, but editing an existing item still opens
            // when it is false.
            if (item == null && !Repository.IsWriteAllowed()) { PromptLicenseExpired(); return; }

            Form dlg = CreateModalForm(item == null ? "Add Store Item" : "Edit Store Item - " + item.Name, 500, 380);
            TextBox txtName = AddDialogField(dlg, "Item Name", new TextBox { Text = item != null ? item.Name : "" }, 20);
            ComboBox cboCat = AddDialogField(dlg, "Category", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" }, 56);
            // Only active categories are offered. An item whose category is inactive opens with
            // nothing selected, because its category is not in the list, and it must be given an
            // active one before it can be saved.
            cboCat.Items.AddRange(Repository.DB.Categories.FindAll(x => x.Active).ToArray());
            if (item != null) cboCat.SelectedItem = Repository.DB.Categories.Find(x => x.Id == item.CategoryId);
            ComboBox cboType = AddDialogField(dlg, "Type", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 92);
            cboType.Items.AddRange(new object[] { "Serialized", "Consumable" });
            // A stored type other than the two listed leaves the box unselected, and saving then
            // writes null as Type.
            cboType.SelectedItem = item != null ? item.Type : "Serialized";
            TextBox txtMake = AddDialogField(dlg, "Make", new TextBox { Text = item != null ? item.Make : "" }, 128);
            TextBox txtModel = AddDialogField(dlg, "Model", new TextBox { Text = item != null ? item.Model : "" }, 164);
            TextBox txtUnit = AddDialogField(dlg, "Unit", new TextBox { Text = item != null ? item.Unit : "Nos" }, 200);
            NumericUpDown numReorder = AddDialogField(dlg, "Reorder Level", new NumericUpDown { Maximum = 1000000, Value = item != null ? item.ReorderLevel : 0 }, 236);

            AddDialogButtons(dlg, () =>
            {
                Category cat = cboCat.SelectedItem as Category;
                if (txtName.Text.Trim() == "" || cat == null) return RefuseInput("Item Name and Category are required.");
                // Stock is not on this form: a new item starts at 0, and an edit keeps the current
                // count.
                ItemMaster itm = item ?? new ItemMaster { Id = NewId("itm-"), Stock = 0, CreatedAt = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
                itm.Name = txtName.Text.Trim();
                itm.CategoryId = cat.Id;
                itm.Type = cboType.SelectedItem as string;
                itm.Make = txtMake.Text.Trim();
                itm.Model = txtModel.Text.Trim();
                itm.Unit = txtUnit.Text.Trim();
                itm.ReorderLevel = (int)numReorder.Value;
                // As with categories, only a new item is appended; an edit changed the listed
                // object in place.
                if (item == null) Repository.DB.Items.Add(itm);
                Repository.SaveDatabase();
                return true;
            });
            using (dlg)
                if (dlg.ShowDialog(this) == DialogResult.OK) ShowTab("items");
        }

        /// <summary>
        /// Only the item is removed; its purchases, supplies and history sheets keep its id and
        /// copied name.
        /// </summary>
        private void DeleteItem(ItemMaster item)
        {
            if (MessageBox.Show("Are you sure you want to delete store item '" + item.Name + "'?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            Repository.DB.Items.Remove(item);
            Repository.SaveDatabase();
            ShowTab("items");
        }

        private void OpenAddPurchaseDialog()
        {
            // Recording a purchase always needs write permission, unlike editing a master.
            if (!Repository.IsWriteAllowed()) { PromptLicenseExpired(); return; }

            Form dlg = CreateModalForm("Record GeM Purchase", 560, 560);
            DateTimePicker dtpDate = AddDialogField(dlg, "Purchase Date", new DateTimePicker { Format = DateTimePickerFormat.Short }, 20);
            TextBox txtGem = AddDialogField(dlg, "GeM Order No", new TextBox(), 56);
            TextBox txtSupplier = AddDialogField(dlg, "Supplier", new TextBox(), 92);
            TextBox txtInvoice = AddDialogField(dlg, "Invoice No", new TextBox(), 128);
            ComboBox cboItem = AddDialogField(dlg, "Item", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" }, 164);
            cboItem.Items.AddRange(Repository.DB.Items.ToArray());
            NumericUpDown numQty = AddDialogField(dlg, "Quantity", new NumericUpDown { Maximum = 1000000, Value = 1 }, 200);
            // Two decimal places are kept; the invoice amount is derived from this value on save.
            NumericUpDown numCost = AddDialogField(dlg, "Unit Cost (₹)", new NumericUpDown { Maximum = 100000000, DecimalPlaces = 2 }, 236);
            NumericUpDown numWarranty = AddDialogField(dlg, "Warranty (months)", new NumericUpDown { Maximum = 240 }, 272);
            TextBox txtSerials = AddDialogField(dlg, "Serial Numbers\n(one a line)", new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Height = 120 }, 308);

            AddDialogButtons(dlg, () =>
            {
                ItemMaster itm = cboItem.SelectedItem as ItemMaster;
                int qty = (int)numQty.Value;
                string gemNo = txtGem.Text.Trim();
                if (itm == null) return RefuseInput("Please choose the item purchased.");
                if (gemNo == "") return RefuseInput("GeM Order No is required.");
                // NumericUpDown's minimum defaults to 0, so a zero quantity can be entered and is
                // refused here.
                if (qty < 1) return RefuseInput("Quantity must be at least 1.");

                List<string> serials = new List<string>();
                // For a consumable the serial box is ignored and serials stays empty, so no
                // history sheets are made.
                if (itm.Type == "Serialized")
                {
                    // Lines are trimmed and blank ones dropped; for example, "A1", "" and " B2 "
                    // give A1 and B2, which match a quantity of 2.
                    serials = txtSerials.Lines.Select(l => l.Trim()).Where(l => l != "").ToList();
                    if (serials.Count != qty) return RefuseInput("A serialized item needs one serial number a unit: " + qty + " expected, " + serials.Count + " given.");
                    // Stops at the first serial that already appears on any history sheet,
                    // whatever that sheet's item or status.
                    string taken = serials.Find(sn => Repository.DB.HistorySheets.Exists(h => h.SerialNumber == sn));
                    if (taken != null) return RefuseInput("Serial number " + taken + " already has an asset history sheet.");
                }

                // The date is stored as yyyy-MM-dd text in the invariant culture, so it reads the
                // same on any machine culture and sorts as a string.
                string date = dtpDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // InvoiceAmount is derived as quantity times unit cost; for example, 4 at 1250.50
                // gives 5002.00.
                PurchaseOrder p = new PurchaseOrder
                {
                    Id = NewId("pur-"), PurchaseDate = date, GemOrderNo = gemNo, Supplier = txtSupplier.Text.Trim(), InvoiceNo = txtInvoice.Text.Trim(),
                    InvoiceAmount = qty * numCost.Value, ItemId = itm.Id, ItemName = itm.Name, Quantity = qty, UnitCost = numCost.Value, WarrantyMonths = (int)numWarranty.Value
                };
                p.SerialNumbers.AddRange(serials);
                Repository.DB.Purchases.Add(p);
                // Stock rises by the full quantity for both types. For a serialized item, each
                // unit also gets its own IN_STOCK sheet below.
                itm.Stock += qty;

                // Each new sheet starts IN_STOCK with one timeline entry. The supply dialog offers
                // only sheets in that status.
                foreach (string sn in serials)
                {
                    ProductHistorySheet h = new ProductHistorySheet
                    {
                        Id = NewId("hist-"), SerialNumber = sn, ItemId = itm.Id, ItemName = itm.Name, Make = itm.Make, Model = itm.Model,
                        PurchaseDate = date, GemOrderNo = gemNo, WarrantyMonths = p.WarrantyMonths, Status = "IN_STOCK", SupplyDate = null, SuppliedOffice = "Central Store (In Stock)"
                    };
                    h.Timeline.Add(new TimelineEntry { Date = date, Event = "Purchased via GeM Order " + gemNo + ", inwarded to Central Store." });
                    Repository.DB.HistorySheets.Add(h);
                }
                // Everything above changed only in-memory objects; this one SaveDatabase call is
                // where they are persisted.
                Repository.SaveDatabase();
                return true;
            });
            using (dlg)
                if (dlg.ShowDialog(this) == DialogResult.OK) ShowTab("purchases");
        }

        private void OpenIssueSupplyDialog()
        {
            if (!Repository.IsWriteAllowed()) { PromptLicenseExpired(); return; }

            Form dlg = CreateModalForm("Issue Supply to Branch", 560, 520);
            DateTimePicker dtpDate = AddDialogField(dlg, "Date", new DateTimePicker { Format = DateTimePickerFormat.Short }, 20);
            TextBox txtLetter = AddDialogField(dlg, "Letter / Sanction Ref", new TextBox(), 56);
            ComboBox cboOffice = AddDialogField(dlg, "Receiving Office", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 92);
            // Offices holds plain name strings, so the selection is read back as a string on save.
            cboOffice.Items.AddRange(Repository.DB.Offices.ToArray());
            ComboBox cboItem = AddDialogField(dlg, "Item", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" }, 128);
            cboItem.Items.AddRange(Repository.DB.Items.ToArray());
            NumericUpDown numQty = AddDialogField(dlg, "Quantity", new NumericUpDown { Maximum = 1000000, Value = 1 }, 164);
            CheckedListBox clbSerials = AddDialogField(dlg, "Serial Numbers\n(in store)", new CheckedListBox { DisplayMember = "SerialNumber", CheckOnClick = true, Height = 130 }, 200);
            TextBox txtRemarks = AddDialogField(dlg, "Remarks", new TextBox(), 344);

            // A serialized item is issued by ticking its sheets still in store; the quantity is
            // then the ticked count.
            cboItem.SelectedIndexChanged += (s, e) =>
            {
                // Runs on each item change. A serialized item loads its IN_STOCK sheets and sets
                // the locked quantity to 0 until sheets are ticked. A consumable clears the list
                // and unlocks the quantity at 1.
                ItemMaster sel = cboItem.SelectedItem as ItemMaster;
                bool serialized = sel != null && sel.Type == "Serialized";
                clbSerials.Items.Clear();
                if (serialized) clbSerials.Items.AddRange(Repository.DB.HistorySheets.FindAll(h => h.ItemId == sel.Id && h.Status == "IN_STOCK").ToArray());
                numQty.Enabled = !serialized;
                numQty.Value = serialized ? 0 : 1;
            };
            // ItemCheck fires before the tick changes, so CheckedItems still holds the old count
            // and the change is added by hand; for example, two ticked plus a new tick gives 2 + 1
            // = 3.
            clbSerials.ItemCheck += (s, e) => numQty.Value = clbSerials.CheckedItems.Count + (e.NewValue == CheckState.Checked ? 1 : -1);

            // Captured by the save callback so the letter can be printed after the dialog closes;
            // it stays null if nothing is saved.
            SupplyDispatch issued = null;
            AddDialogButtons(dlg, () =>
            {
                ItemMaster itm = cboItem.SelectedItem as ItemMaster;
                string office = cboOffice.SelectedItem as string;
                string letter = txtLetter.Text.Trim();
                int qty = (int)numQty.Value;
                if (letter == "" || String.IsNullOrEmpty(office)) return RefuseInput("Letter / Sanction Ref and the receiving office are required.");
                if (itm == null) return RefuseInput("Please choose the item to supply.");
                // The upper bound is the item's stock. For a serialized item the quantity is the
                // ticked count, so saving with no sheets ticked is refused here.
                if (qty < 1 || qty > itm.Stock) return RefuseInput("Quantity must be from 1 to the stock in store (" + itm.Stock + " " + itm.Unit + ").");

                string date = dtpDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                issued = new SupplyDispatch
                {
                    Id = NewId("sup-"), DispatchDate = date, LetterNumber = letter, TargetOffice = office, Remarks = txtRemarks.Text.Trim(),
                    ItemId = itm.Id, ItemName = itm.Name, Quantity = qty, CreatedAt = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                };
                // The list only holds sheets for a serialized item, so a consumable skips this
                // loop. Each ticked sheet becomes ACTIVE_AT_OFFICE, which keeps it out of later
                // supply lists.
                foreach (ProductHistorySheet h in clbSerials.CheckedItems)
                {
                    issued.SerialNumbers.Add(h.SerialNumber);
                    h.Status = "ACTIVE_AT_OFFICE";
                    h.SupplyDate = date;
                    h.SuppliedOffice = office;
                    h.Timeline.Add(new TimelineEntry { Date = date, Event = "Supplied to " + office + " vide Letter No: " + letter + "." });
                }
                Repository.DB.Supplies.Add(issued);
                // Stock falls by the issued quantity; for example, 10 in store less 3 leaves 7.
                itm.Stock -= qty;
                Repository.SaveDatabase();
                return true;
            });
            using (dlg)
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
            // Reached only after an OK result, so issued has been set. The letter is printed after
            // the dialog has been disposed.
            ShowTab("supply");
            PrintSupplyLetter(issued);
        }

        private void OpenOfficeDialog(AttachedOffice off)
        {
            Form dlg = CreateModalForm(off == null ? "Add Branch Office" : "Edit Branch Office - " + off.Name, 520, 470);
            TextBox txtName = AddDialogField(dlg, "Office Name", new TextBox { Text = off != null ? off.Name : "" }, 20);
            ComboBox cboType = AddDialogField(dlg, "Type", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 56);
            // A stored type outside these five leaves the box unselected, and saving writes null
            // as Type.
            cboType.Items.AddRange(new object[] { "Branch", "Field", "Zonal", "SO", "BO" });
            cboType.SelectedItem = off != null ? off.Type : "Branch";
            TextBox txtPin = AddDialogField(dlg, "PIN Code", new TextBox { Text = off != null ? off.Pincode : "" }, 92);
            TextBox txtOfficer = AddDialogField(dlg, "Officer In-Charge", new TextBox { Text = off != null ? off.OfficerInCharge : "" }, 128);
            TextBox txtDesig = AddDialogField(dlg, "Designation", new TextBox { Text = off != null ? off.Designation : "" }, 164);
            TextBox txtPhone = AddDialogField(dlg, "Mobile", new TextBox { Text = off != null ? off.ContactPhone : "" }, 200);
            TextBox txtEmail = AddDialogField(dlg, "Email", new TextBox { Text = off != null ? off.ContactEmail : "" }, 236);
            TextBox txtAddress = AddDialogField(dlg, "Address", new TextBox { Text = off != null ? off.Address : "", Multiline = true, Height = 50 }, 272);
            CheckBox chkActive = AddDialogField(dlg, "Status", new CheckBox { Text = "Active", Checked = off == null || off.Active }, 332);

            AddDialogButtons(dlg, () =>
            {
                if (txtName.Text.Trim() == "") return RefuseInput("Office Name is required.");
                // An edit writes into the office passed in; only an add gets a new id and is
                // appended below.
                AttachedOffice o = off ?? new AttachedOffice { Id = NewId("off-") };
                o.Name = txtName.Text.Trim();
                o.Type = cboType.SelectedItem as string;
                o.Pincode = txtPin.Text.Trim();
                o.OfficerInCharge = txtOfficer.Text.Trim();
                o.Designation = txtDesig.Text.Trim();
                o.ContactPhone = txtPhone.Text.Trim();
                o.ContactEmail = txtEmail.Text.Trim();
                o.Address = txtAddress.Text.Trim();
                o.Active = chkActive.Checked;
                if (off == null) Repository.DB.AttachedOffices.Add(o);
                // Runs after the office list is changed and before SaveDatabase, so whatever it
                // updates is written by the same save.
                Repository.SyncOfficeNamesList();
                Repository.SaveDatabase();
                return true;
            });
            using (dlg)
                if (dlg.ShowDialog(this) == DialogResult.OK) ShowTab("offices");
        }

        // Puts a labelled input on a dialog's absolute layout: the label at the left, the input
        // filling the rest of the row.
        private T AddDialogField<T>(Form dlg, string label, T input, int y) where T : Control
        {
            // The label is 150 wide and 32 high, which fits the two-line labels written with a
            // newline. UseMnemonic is off, so an & shows as typed.
            dlg.Controls.Add(new Label { Text = label, Location = new Point(20, y + 3), Size = new Size(150, 32), Font = new Font("Segoe UI", 9f, FontStyle.Bold), UseMnemonic = false });
            input.Location = new Point(175, y);
            // The input ends 40 pixels short of the dialog's outer width: width minus its 175
            // start minus 40. For example, a 500-wide dialog gives 285.
            input.Width = dlg.Width - 215;
            dlg.Controls.Add(input);
            return input;
        }

        // Save keeps the dialog open while onSave refuses the input.
        private void AddDialogButtons(Form dlg, Func<bool> onSave)
        {
            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK. When
            // onSave returns false, nothing is set and the form stays open with the user's input.
            Button bSave = CreatePrimaryButton("💾 Save", () => { if (onSave()) dlg.DialogResult = DialogResult.OK; });
            // Closing with no result set makes ShowDialog return Cancel, so the callers skip their
            // refresh.
            Button bCancel = CreateSecondaryButton("Cancel", () => dlg.Close());
            // Placed from the dialog's outer size: 100 above the bottom, with Save 240 in from the
            // right. For example, a 560 by 560 dialog puts both at y 460 and Save at x 320.
            int y = dlg.Height - 100;
            dlg.Controls.AddRange(new Control[] { bSave, bCancel });
            bSave.Location = new Point(dlg.Width - 240, y);
            bCancel.Location = new Point(bSave.Right + 10, y);
        }

        /// <summary>
        /// Always returns false, so a check can warn and refuse the save in one return statement.
        /// </summary>
        private bool RefuseInput(string message)
        {
            MessageBox.Show(message, "Missing Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes after the prefix, so ids such as cat-…
        /// are easy to tell apart by kind.
        /// </summary>
        private static string NewId(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }
    }
}
