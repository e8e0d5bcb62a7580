/*
 * Builds each main screen of the inventory window: categories, items, purchases, stock ledger,
 * supplies, branch offices, asset history sheets and licensing. Each Render method reads the
 * current lists from Repository.DB and makes the header buttons. It fills a freshly created grid,
 * assigns it to the matching form field, and docks everything into the content area through
 * SetupView. The offices view instead stacks its own panels into pnlContent. Rows in the editable
 * grids carry their model object in Tag, so later clicks and menus act on that object rather than
 * on cell text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.IO;
using System.Linq;

namespace TALDARIO.PostalInventory.Native
{
    public partial class MainForm : Form
    {
        #region View Renderers

        /// <summary>
        /// Builds the category screen. The header buttons, the Action column, a double-click on a
        /// row and the right-click menu all end in the same OpenCategoryDialog or DeleteCategory
        /// calls.
        /// </summary>
        private void RenderCategoriesView()
        {
            // Passing null to OpenCategoryDialog starts a new category. The edit and delete
            // buttons first ask GetSelectedCategory for the selected row's category and show a
            // notice when it returns null.
            Button btnAddCategory = CreatePrimaryButton("➕ Add Category", () => OpenCategoryDialog(null));
            Button btnEditCategory = CreateSecondaryButton("✏️ Edit Selected", () => 
            { 
                var selected = GetSelectedCategory();
                if (selected != null) OpenCategoryDialog(selected);
                else MessageBox.Show("Please select a category from the table to edit.", "Select Category", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
            Button btnDeleteCategory = CreateSecondaryButton("🗑️ Delete Selected", () => 
            { 
                var selected = GetSelectedCategory();
                if (selected != null) DeleteCategory(selected);
                else MessageBox.Show("Please select a category from the table to delete.", "Select Category", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });

            Panel header = CreateViewHeader("📁 Category Master", "Manage inventory classifications for hardware, consumables, and counter equipment.", btnAddCategory, btnEditCategory, btnDeleteCategory);

            // Assigning the form field here lets GetSelectedCategory and the other members read
            // the grid that was just built.
            gridCategories = CreateStyledGrid();
            gridCategories.Columns.Add("Code", "Category Code");
            gridCategories.Columns.Add("Name", "Category Name");
            gridCategories.Columns.Add("Desc", "Description");
            gridCategories.Columns.Add("Status", "Status");

            // Action Column
            var btnCol = new DataGridViewButtonColumn();
            btnCol.Name = "Action";
            btnCol.HeaderText = "Action";
            btnCol.Text = "✏️ Edit";
            // With UseColumnTextForButtonValue set, every button cell shows the column's Text.
            // Rows therefore supply only the four data values and leave the Action cell empty.
            btnCol.UseColumnTextForButtonValue = true;
            btnCol.FlatStyle = FlatStyle.Flat;
            btnCol.DefaultCellStyle.ForeColor = Color.FromArgb(215, 25, 32);
            btnCol.DefaultCellStyle.SelectionForeColor = Color.FromArgb(215, 25, 32);
            btnCol.DefaultCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            gridCategories.Columns.Add(btnCol);

            // FillWeight values are relative shares. Here they add up to 100, so under fill sizing
            // the description takes about 36 percent of the width and the status and action
            // columns about 10 percent each.
            gridCategories.Columns["Code"].FillWeight = 16;
            gridCategories.Columns["Name"].FillWeight = 28;
            gridCategories.Columns["Desc"].FillWeight = 36;
            gridCategories.Columns["Status"].FillWeight = 10;
            gridCategories.Columns["Action"].FillWeight = 10;

            // Inactive categories are listed as well; Active only decides whether the Status text
            // reads Active or Inactive.
            foreach (Category c in Repository.DB.Categories)
            {
                int idx = gridCategories.Rows.Add(c.Code, c.Name, c.Description, c.Active ? "Active" : "Inactive");
                // The row keeps the Category object itself, so the click handlers below edit that
                // object rather than looking it up again by code or name.
                gridCategories.Rows[idx].Tag = c;
            }

            // Inline cell click to edit
            gridCategories.CellClick += (s, e) =>
            {
                // A row index of -1 means the header was clicked, so it is excluded. Only a click
                // in the Action column opens the editor; clicks in other columns just select the
                // row.
                if (e.RowIndex >= 0 && e.ColumnIndex == gridCategories.Columns["Action"].Index)
                {
                    var cat = gridCategories.Rows[e.RowIndex].Tag as Category;
                    if (cat != null) OpenCategoryDialog(cat);
                }
            };
            // A double-click on any data cell also opens the editor. The Tag cast returns null for
            // a row without a Category, and that case is skipped.
            gridCategories.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                {
                    var cat = gridCategories.Rows[e.RowIndex].Tag as Category;
                    if (cat != null) OpenCategoryDialog(cat);
                }
            };

            // Context Menu Strip
            var ctxMenu = new ContextMenuStrip();
            // The context menu works on the current selection and does nothing when nothing is
            // selected, unlike the header buttons, which show a notice.
            ctxMenu.Items.Add("✏️ Edit Category", null, (s, e) => { var sel = GetSelectedCategory(); if (sel != null) OpenCategoryDialog(sel); });
            ctxMenu.Items.Add("🗑️ Delete Category", null, (s, e) => { var sel = GetSelectedCategory(); if (sel != null) DeleteCategory(sel); });
            gridCategories.ContextMenuStrip = ctxMenu;

            Panel gridCard = CreateGridCard(gridCategories);
            SetupView(header, gridCard);
        }

        /// <summary>
        /// Builds the item master screen with the same pattern as categories: header buttons, an
        /// Action column, double-click and a context menu, all routed to OpenItemDialog or
        /// DeleteItem.
        /// </summary>
        private void RenderItemsView()
        {
            Button btnAdd = CreatePrimaryButton("➕ Add New Item", () => OpenItemDialog(null));
            Button btnEdit = CreateSecondaryButton("✏️ Edit Selected", () => 
            { 
                var selected = GetSelectedItem();
                if (selected != null) OpenItemDialog(selected);
                else MessageBox.Show("Please select an item from the table to edit.", "Select Item", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
            Button btnDelete = CreateSecondaryButton("🗑️ Delete Selected", () => 
            { 
                var selected = GetSelectedItem();
                if (selected != null) DeleteItem(selected);
                else MessageBox.Show("Please select an item from the table to delete.", "Select Item", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });

            Panel header = CreateViewHeader("📦 Store Item Master", "All registered store articles, hardware devices, and reorder threshold levels.", btnAdd, btnEdit, btnDelete);

            gridItems = CreateStyledGrid();
            gridItems.Columns.Add("Name", "Item Name");
            gridItems.Columns.Add("Category", "Category");
            gridItems.Columns.Add("MakeModel", "Make / Model");
            gridItems.Columns.Add("Unit", "Unit");
            gridItems.Columns.Add("Stock", "In-Store Stock");
            gridItems.Columns.Add("Reorder", "Reorder Level");

            // Action Column
            var btnCol = new DataGridViewButtonColumn();
            btnCol.Name = "Action";
            btnCol.HeaderText = "Action";
            btnCol.Text = "✏️ Edit";
            btnCol.UseColumnTextForButtonValue = true;
            btnCol.FlatStyle = FlatStyle.Flat;
            btnCol.DefaultCellStyle.ForeColor = Color.FromArgb(215, 25, 32);
            btnCol.DefaultCellStyle.SelectionForeColor = Color.FromArgb(215, 25, 32);
            btnCol.DefaultCellStyle.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            gridItems.Columns.Add(btnCol);

            gridItems.Columns["Name"].FillWeight = 28;
            gridItems.Columns["Category"].FillWeight = 20;
            gridItems.Columns["MakeModel"].FillWeight = 22;
            gridItems.Columns["Unit"].FillWeight = 8;
            gridItems.Columns["Stock"].FillWeight = 11;
            gridItems.Columns["Reorder"].FillWeight = 11;
            gridItems.Columns["Action"].FillWeight = 10;

            foreach (ItemMaster item in Repository.DB.Items)
            {
                // The category is matched by Id on every row. An item whose CategoryId has no
                // match shows Uncategorized here, while the stock ledger shows General for the
                // same case.
                var cat = Repository.DB.Categories.Find(c => c.Id == item.CategoryId);
                string catName = cat != null ? cat.Name : "Uncategorized";
                // Make and Model are joined with a space, so Make "Acme" and Model "X1" give "Acme
                // X1". A null part becomes an empty string in the concatenation.
                int idx = gridItems.Rows.Add(item.Name, catName, item.Make + " " + item.Model, item.Unit, item.Stock, item.ReorderLevel);
                gridItems.Rows[idx].Tag = item;
            }

            // Inline cell click to edit
            gridItems.CellClick += (s, e) =>
            {
                // Same header-row and Action-column test as the category grid, but the Tag is cast
                // to ItemMaster.
                if (e.RowIndex >= 0 && e.ColumnIndex == gridItems.Columns["Action"].Index)
                {
                    var item = gridItems.Rows[e.RowIndex].Tag as ItemMaster;
                    if (item != null) OpenItemDialog(item);
                }
            };
            gridItems.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                {
                    var item = gridItems.Rows[e.RowIndex].Tag as ItemMaster;
                    if (item != null) OpenItemDialog(item);
                }
            };

            // Context Menu Strip
            var ctxMenu = new ContextMenuStrip();
            // Right-click actions reuse GetSelectedItem and ignore an empty selection without a
            // message.
            ctxMenu.Items.Add("✏️ Edit Item", null, (s, e) => { var sel = GetSelectedItem(); if (sel != null) OpenItemDialog(sel); });
            ctxMenu.Items.Add("🗑️ Delete Item", null, (s, e) => { var sel = GetSelectedItem(); if (sel != null) DeleteItem(sel); });
            gridItems.ContextMenuStrip = ctxMenu;

            Panel gridCard = CreateGridCard(gridItems);
            SetupView(header, gridCard);
        }

        /// <summary>
        /// Read-only purchase register. Rows carry no Tag and there are no row handlers, so the
        /// only action is recording a new purchase through the dialog.
        /// </summary>
        private void RenderPurchasesView()
        {
            Button btnAdd = CreatePrimaryButton("🛒 Record GeM Purchase", () => OpenAddPurchaseDialog());

            Panel header = CreateViewHeader("🛒 GeM Procurement Register", "Government e-Marketplace purchase inward records and serial number allocations.", btnAdd);

            gridPurchases = CreateStyledGrid();
            gridPurchases.Columns.Add("Date", "Purchase Date");
            gridPurchases.Columns.Add("GemOrder", "GeM Order Number");
            gridPurchases.Columns.Add("Supplier", "Supplier / Vendor");
            gridPurchases.Columns.Add("Invoice", "Invoice No");
            gridPurchases.Columns.Add("Item", "Item Procured");
            gridPurchases.Columns.Add("Qty", "Qty");
            gridPurchases.Columns.Add("Amount", "Total Amount (₹)");

            gridPurchases.Columns["Date"].FillWeight = 12;
            gridPurchases.Columns["GemOrder"].FillWeight = 18;
            gridPurchases.Columns["Supplier"].FillWeight = 22;
            gridPurchases.Columns["Invoice"].FillWeight = 14;
            gridPurchases.Columns["Item"].FillWeight = 20;
            gridPurchases.Columns["Qty"].FillWeight = 7;
            gridPurchases.Columns["Amount"].FillWeight = 12;

            foreach (PurchaseOrder p in Repository.DB.Purchases)
            {
                // N0 formats the amount with culture grouping and no decimals, so 125000.75
                // becomes "₹125,001" in a culture that groups with commas. PurchaseDate is added
                // as stored.
                gridPurchases.Rows.Add(p.PurchaseDate, p.GemOrderNo, p.Supplier, p.InvoiceNo, p.ItemName, p.Quantity, "₹" + p.InvoiceAmount.ToString("N0"));
            }

            Panel gridCard = CreateGridCard(gridPurchases);
            SetupView(header, gridCard);
        }

        /// <summary>
        /// Read-only view of current stock per item. Its grid is the source for CSV export and sits
        /// beside the printed register.
        /// </summary>
        private void RenderStockLedgerView()
        {
            // The lambda reads the gridStock field when the button is clicked, not now. It
            // therefore exports the grid assigned a few lines below, even though that assignment
            // comes later in this method.
            Button btnExport = CreateSecondaryButton("📥 Export CSV", () => ExportGridToCSV(gridStock, "Stock_Ledger.csv"));
            Button btnPrint = CreateSecondaryButton("🖨️ Print Stock Register", () => PrintStockRegister());
            Panel header = CreateViewHeader("📑 Stock Movement Ledger", "Current in-store balance and inventory health for all store articles.", btnExport, btnPrint);

            gridStock = CreateStyledGrid();
            gridStock.Columns.Add("Name", "Item Description");
            gridStock.Columns.Add("Category", "Category");
            gridStock.Columns.Add("Unit", "Unit");
            gridStock.Columns.Add("Balance", "Current Stock Balance");
            gridStock.Columns.Add("Reorder", "Reorder Level");
            gridStock.Columns.Add("Status", "Inventory Health");

            gridStock.Columns["Name"].FillWeight = 32;
            gridStock.Columns["Category"].FillWeight = 18;
            gridStock.Columns["Unit"].FillWeight = 10;
            gridStock.Columns["Balance"].FillWeight = 14;
            gridStock.Columns["Reorder"].FillWeight = 12;
            gridStock.Columns["Status"].FillWeight = 14;

            foreach (ItemMaster item in Repository.DB.Items)
            {
                var cat = Repository.DB.Categories.Find(c => c.Id == item.CategoryId);
                string catName = cat != null ? cat.Name : "General";
                // Stock strictly above the reorder level is Healthy. Equal or below, but above
                // zero, is Low Stock, so stock 5 with reorder 5 is Low. Zero or less is Out of
                // Stock.
                string health = item.Stock > item.ReorderLevel ? "Healthy" : (item.Stock > 0 ? "⚠️ Low Stock" : "❌ Out of Stock");
                gridStock.Rows.Add(item.Name, catName, item.Unit, item.Stock, item.ReorderLevel, health);
            }

            Panel gridCard = CreateGridCard(gridStock);
            SetupView(header, gridCard);
        }

        /// <summary>
        /// Read-only dispatch register listing each supply to a branch with its sanction reference
        /// and the serial numbers handed out.
        /// </summary>
        private void RenderSupplyView()
        {
            Button btnAdd = CreatePrimaryButton("🚚 Issue Supply to Branch", () => OpenIssueSupplyDialog());
            Panel header = CreateViewHeader("🚚 Office Supplies & Dispatches", "Record and sanction store equipment dispatched to Branch Offices.", btnAdd);

            gridSupplies = CreateStyledGrid();
            gridSupplies.Columns.Add("Date", "Date of Supply");
            gridSupplies.Columns.Add("LetterNo", "Letter / Sanction Ref");
            gridSupplies.Columns.Add("Office", "Receiving Branch / Unit");
            gridSupplies.Columns.Add("Item", "Item Supplied");
            gridSupplies.Columns.Add("Qty", "Qty");
            gridSupplies.Columns.Add("Serials", "Serial Numbers Allotted");

            gridSupplies.Columns["Date"].FillWeight = 12;
            gridSupplies.Columns["LetterNo"].FillWeight = 18;
            gridSupplies.Columns["Office"].FillWeight = 26;
            gridSupplies.Columns["Item"].FillWeight = 24;
            gridSupplies.Columns["Qty"].FillWeight = 8;
            gridSupplies.Columns["Serials"].FillWeight = 20;

            foreach (SupplyDispatch s in Repository.DB.Supplies)
            {
                // The serial list collapses into one cell: ["S1","S2"] becomes "S1, S2", and an
                // empty list gives an empty cell.
                gridSupplies.Rows.Add(s.DispatchDate, s.LetterNumber, s.TargetOffice, s.ItemName, s.Quantity, string.Join(", ", s.SerialNumbers.ToArray()));
            }

            Panel gridCard = CreateGridCard(gridSupplies);
            SetupView(header, gridCard);
        }

        /// <summary>
        /// Builds the offices directory as a vertical stack: header, four KPI cards, a search bar
        /// and the grid card with its own edit and delete bar. Search and delete repopulate the
        /// grid through one shared populate action.
        /// </summary>
        private void RenderAttachedOfficesView()
        {
            Button btnAdd = CreatePrimaryButton("➕ Add Branch Office", () => OpenOfficeDialog(null));
            Button btnPrintDir = CreateSecondaryButton("🖨️ Print Offices Directory", () => PrintOfficesDirectory());
            Button btnExport = CreateSecondaryButton("📥 Export CSV", () => ExportGridToCSV(gridOffices, "Attached_Branch_Offices.csv"));

            Panel header = CreateViewHeader("🏛️ Branch Offices & Attached Units Directory", "Maintain and track all Branch Offices, Field Stations, and Attached Units under this office jurisdiction.", btnAdd, btnPrintDir, btnExport);

            // KPI Stats
            Panel statsPanel = new Panel { Dock = DockStyle.Top, Height = 85, BackColor = Color.White, Padding = new Padding(12), Margin = new Padding(0, 0, 0, 12) };
            // KPI figures are counted once, when the view is built. Type matching is exact and
            // case-sensitive, so "SO" or "Branch" count as branches and "BO" or "Field" as field
            // stations. Offices with any other type appear only in the total.
            int totalOffices = Repository.DB.AttachedOffices.Count;
            int totalBranches = Repository.DB.AttachedOffices.FindAll(o => o.Type == "SO" || o.Type == "Branch").Count;
            int totalFieldStations = Repository.DB.AttachedOffices.FindAll(o => o.Type == "BO" || o.Type == "Field").Count;
            int totalActive = Repository.DB.AttachedOffices.FindAll(o => o.Active).Count;

            // Four equal 25 percent columns give each KPI card a quarter of the strip. The cards
            // are placed by explicit column and row.
            TableLayoutPanel kpis = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4 };
            kpis.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
            kpis.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
            kpis.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
            kpis.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));
            // The subtitle of the first card names the office configured in Settings.OfficeName.
            kpis.Controls.Add(CreateKpiCard("TOTAL ATTACHED OFFICES", totalOffices.ToString(), "Under " + Repository.DB.Settings.OfficeName, Color.FromArgb(215, 25, 32)), 0, 0);
            kpis.Controls.Add(CreateKpiCard("BRANCH OFFICES", totalBranches.ToString(), "Operational Branch Units", Color.FromArgb(59, 130, 246)), 1, 0);
            kpis.Controls.Add(CreateKpiCard("FIELD STATIONS", totalFieldStations.ToString(), "Attached Field Units", Color.FromArgb(16, 185, 129)), 2, 0);
            kpis.Controls.Add(CreateKpiCard("ACTIVE UNITS", totalActive.ToString(), "In Active Service", Color.FromArgb(139, 92, 246)), 3, 0);
            statsPanel.Controls.Add(kpis);

            // Search / Filter toolbar
            Panel filterPanel = new Panel { Dock = DockStyle.Top, Height = 44, BackColor = Color.White, Padding = new Padding(14, 8, 14, 8), Margin = new Padding(0, 0, 0, 10) };
            Label lblSearch = new Label { Text = "🔍 Search Branch Offices / PIN / In-Charge:", Location = new Point(14, 12), AutoSize = true, Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
            // The text box uses a fixed position just right of the label, so a longer label text
            // would need this X offset moved.
            TextBox txtSearch = new TextBox { Location = new Point(275, 10), Size = new System.Drawing.Size(340, 24), Font = new Font("Segoe UI", 9f) };
            filterPanel.Controls.AddRange(new Control[] { lblSearch, txtSearch });

            gridOffices = CreateStyledGrid();
            gridOffices.Columns.Add("Name", "Branch / Office Name");
            gridOffices.Columns.Add("Type", "Category");
            gridOffices.Columns.Add("Pincode", "PIN Code");
            gridOffices.Columns.Add("InCharge", "Branch / Store In-Charge");
            gridOffices.Columns.Add("Mobile", "Mobile Number");
            gridOffices.Columns.Add("Email", "Official Email");
            gridOffices.Columns.Add("Assets", "Allotted Assets");
            gridOffices.Columns.Add("Status", "Status");

            gridOffices.Columns["Name"].FillWeight = 26;
            gridOffices.Columns["Type"].FillWeight = 8;
            gridOffices.Columns["Pincode"].FillWeight = 10;
            gridOffices.Columns["InCharge"].FillWeight = 18;
            gridOffices.Columns["Mobile"].FillWeight = 14;
            gridOffices.Columns["Email"].FillWeight = 18;
            gridOffices.Columns["Assets"].FillWeight = 12;
            gridOffices.Columns["Status"].FillWeight = 10;

            // Populate function
            Action<string> populate = (q) =>
            {
                gridOffices.Rows.Clear();
                // The query is trimmed and lowercased once. Name, in-charge and type are
                // lowercased before matching, while the PIN code is matched as stored.
                q = (q ?? "").Trim().ToLower();
                foreach (AttachedOffice off in Repository.DB.AttachedOffices)
                {
                    if (!string.IsNullOrEmpty(q))
                    {
                        // Any one of the four fields containing the query is enough to keep the
                        // office. An empty query skips this test and lists every office.
                        bool match = (off.Name != null && off.Name.ToLower().Contains(q)) ||
                                     (off.Pincode != null && off.Pincode.Contains(q)) ||
                                     (off.OfficerInCharge != null && off.OfficerInCharge.ToLower().Contains(q)) ||
                                     (off.Type != null && off.Type.ToLower().Contains(q));
                        if (!match) continue;
                    }

                    // Count history sheets supplied to this office
                    int assetsCount = Repository.DB.HistorySheets.FindAll(h => !string.IsNullOrEmpty(h.SuppliedOffice) && (h.SuppliedOffice.Equals(off.Name, StringComparison.OrdinalIgnoreCase) || h.SuppliedOffice.StartsWith(off.Name, StringComparison.OrdinalIgnoreCase))).Count;

                    // The asset count covers history sheets whose SuppliedOffice equals or starts
                    // with the office name, ignoring case. Office "Ward" therefore also counts
                    // sheets supplied to "Ward East". The in-charge cell appends the designation
                    // in brackets when one is set.
                    int rIdx = gridOffices.Rows.Add(
                        off.Name,
                        off.Type,
                        off.Pincode,
                        off.OfficerInCharge + (string.IsNullOrEmpty(off.Designation) ? "" : " (" + off.Designation + ")"),
                        off.ContactPhone,
                        off.ContactEmail,
                        assetsCount + " items",
                        off.Active ? "Active" : "Closed"
                    );
                    // The office object is stored on the row so the edit, delete and double-click
                    // handlers can read it from CurrentRow.
                    gridOffices.Rows[rIdx].Tag = off;
                }
            };
            // Every keystroke rebuilds the grid from the full list. The call just after does the
            // first fill with an empty query.
            txtSearch.TextChanged += (s, e) => populate(txtSearch.Text);
            populate("");

            // Double click to open details/edit
            gridOffices.DoubleClick += (s, e) =>
            {
                // This uses the grid-level DoubleClick and CurrentRow, not a cell event. It opens
                // the editor only when the current row carries an AttachedOffice.
                if (gridOffices.CurrentRow != null && gridOffices.CurrentRow.Tag is AttachedOffice)
                    OpenOfficeDialog((AttachedOffice)gridOffices.CurrentRow.Tag);
            };

            // Bottom Toolbar within Grid Card (Edit / Delete)
            Panel actionBar = new Panel { Dock = DockStyle.Bottom, Height = 44, BackColor = Color.White, Padding = new Padding(14, 6, 14, 6) };
            // The edit button reads the same CurrentRow Tag as the double-click handler and shows
            // a notice when no office row is current.
            Button btnEdit = CreatePrimaryButton("✏️ Edit Selected Office", () =>
            {
                if (gridOffices.CurrentRow != null && gridOffices.CurrentRow.Tag is AttachedOffice)
                    OpenOfficeDialog((AttachedOffice)gridOffices.CurrentRow.Tag);
                else MessageBox.Show("Please select an office row first.", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
            btnEdit.Height = 32;
            Button btnDelete = CreateSecondaryButton("🗑️ Delete Office", () =>
            {
                if (gridOffices.CurrentRow != null && gridOffices.CurrentRow.Tag is AttachedOffice)
                {
                    AttachedOffice selOff = (AttachedOffice)gridOffices.CurrentRow.Tag;
                    // Nothing is removed unless the user answers Yes.
                    if (MessageBox.Show("Are you sure you want to delete subordinate office '" + selOff.Name + "'?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // The office leaves the AttachedOffices list and, by name, the Offices
                        // list. The name list is then synced and the database saved before the
                        // grid is rebuilt with the current search text.
                        Repository.DB.AttachedOffices.Remove(selOff);
                        Repository.DB.Offices.Remove(selOff.Name);
                        Repository.SyncOfficeNamesList();
                        Repository.SaveDatabase();
                        populate(txtSearch.Text);
                    }
                }
            });
            btnDelete.Height = 32;
            actionBar.Controls.AddRange(new Control[] { btnEdit, btnDelete });
            // The buttons sit in a plain panel, so the delete button is placed by hand 12 pixels
            // to the right of the edit button.
            btnDelete.Left = btnEdit.Right + 12;

            Panel gridCard = CreateGridCard(gridOffices);
            // The action bar is docked inside the card so it sits under the grid within the same
            // border.
            gridCard.Controls.Add(actionBar);  // Add bottom actions inside border

            // Docked controls added later are laid out first, so adding them in reverse order puts
            // the header at the top, then stats, then search. The grid card, added first, fills
            // what remains.
            Panel masterStack = new Panel { Dock = DockStyle.Fill };
            masterStack.Controls.Add(gridCard);
            masterStack.Controls.Add(filterPanel);
            masterStack.Controls.Add(statsPanel);
            masterStack.Controls.Add(header);
            pnlContent.Controls.Add(masterStack);
        }

        /// <summary>
        /// Lists every serial-numbered asset's history sheet. A double-click or the View button
        /// opens the full sheet for one asset.
        /// </summary>
        private void RenderHistoryView()
        {
            Button btnView = CreatePrimaryButton("🔍 View Asset Card", () => ViewSelectedAssetCard());
            Panel header = CreateViewHeader("🗂️ Asset History Sheets", "Form MS-14 lifecycle record of every serial-numbered asset, from GeM inward to its current office.", btnView);

            gridHistory = CreateStyledGrid();
            gridHistory.Columns.Add("Serial", "Serial No");
            gridHistory.Columns.Add("Item", "Item");
            gridHistory.Columns.Add("MakeModel", "Make / Model");
            gridHistory.Columns.Add("Purchase", "Purchase Date");
            gridHistory.Columns.Add("Supply", "Supply Date");
            gridHistory.Columns.Add("Office", "Current Office");
            gridHistory.Columns.Add("Status", "Status");

            gridHistory.Columns["Serial"].FillWeight = 14;
            gridHistory.Columns["Item"].FillWeight = 22;
            gridHistory.Columns["MakeModel"].FillWeight = 18;
            gridHistory.Columns["Purchase"].FillWeight = 10;
            gridHistory.Columns["Supply"].FillWeight = 10;
            gridHistory.Columns["Office"].FillWeight = 16;
            gridHistory.Columns["Status"].FillWeight = 10;

            foreach (ProductHistorySheet h in Repository.DB.HistorySheets)
            {
                // A missing supply date shows as an empty cell. Make and model are joined as in
                // the item grid.
                int idx = gridHistory.Rows.Add(h.SerialNumber, h.ItemName, h.Make + " " + h.Model, h.PurchaseDate, h.SupplyDate ?? "", h.SuppliedOffice, h.Status);
                gridHistory.Rows[idx].Tag = h;
            }

            gridHistory.CellDoubleClick += (s, e) =>
            {
                // The row's Tag is passed through the as cast, so a row without a
                // ProductHistorySheet passes null.
                if (e.RowIndex >= 0) ShowAssetHistorySheet(gridHistory.Rows[e.RowIndex].Tag as ProductHistorySheet);
            };

            SetupView(header, CreateGridCard(gridHistory));
        }

        /// <summary>
        /// Shows the license and device details in a fixed label layout, with a key box for
        /// activation and a manual sync button.
        /// </summary>
        private void RenderLicensingView()
        {
            // The sync result arrives through a callback. It is routed through RunOnUiThread
            // before the message box is shown with this form as owner.
            Button btnSync = CreateSecondaryButton("🔄 Sync Now", () => Repository.TriggerManualSync((ok, message) => RunOnUiThread(() =>
                MessageBox.Show(this, message, "Web Admin Portal Sync", MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning))));
            Panel header = CreateViewHeader("🔑 License & Activation", "Device binding, trial period and commercial license key of this installation.", btnSync);

            LicenseInfo lic = Repository.DB.License;
            Panel card = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            // Each pair is a caption and its value, taken from the license and hardware device id
            // at render time.
            string[,] rows = {
                { "Hardware Device ID", Repository.GetHardwareDeviceId() },
                { "License Status", lic.Status },
                { "Plan", lic.Plan },
                { "Trial Started (UTC)", lic.TrialStartedAt },
                { "Valid Until", lic.ExpiresAt },
                { "Activated At", lic.ActivatedAt }
            };
            // Rows are spaced 32 pixels apart from Y 24, so the sixth row sits at Y 184, above the
            // key field at 240.
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                card.Controls.Add(new Label { Text = rows[i, 0], Location = new Point(24, 24 + i * 32), AutoSize = true, Font = new Font("Segoe UI", 9.5f), ForeColor = Color.FromArgb(100, 116, 139) });
                // Null values show as a dash. UseMnemonic is off so an ampersand in a value is
                // shown as typed.
                card.Controls.Add(new Label { Text = rows[i, 1] ?? "—", Location = new Point(220, 24 + i * 32), AutoSize = true, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), UseMnemonic = false });
            }

            Label lblKey = new Label { Text = "License Key", Location = new Point(24, 240), AutoSize = true, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            TextBox txtKey = new TextBox { Location = new Point(220, 237), Size = new Size(340, 26), Font = new Font("Segoe UI", 10f) };
            Button btnActivate = CreatePrimaryButton("✅ Activate", () =>
            {
                string msg;
                // ValidateAndRedeemKey returns success and fills msg either way; the icon switches
                // between information and warning on that result.
                bool ok = Repository.ValidateAndRedeemKey(txtKey.Text, out msg);
                MessageBox.Show(msg, "License Activation", MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                // Showing the licensing tab again matters because the labels above copied the
                // license fields only once, when the view was built.
                ShowTab("licensing");
            });
            btnActivate.Location = new Point(575, 232);
            card.Controls.AddRange(new Control[] { lblKey, txtKey, btnActivate });

            SetupView(header, card);
        }

        #endregion
    }
} // End of namespace
