/*
 * Builds the main window: a dark sidebar of view buttons on the left, a content panel filling the
 * rest, and a sync status line along the bottom. Every view change goes through ShowTab, which
 * disposes the previous view's controls, highlights the matching sidebar button and calls one
 * Render method. Views are made from the shared header and grid-card helpers and joined by
 * SetupView. The status line is fed by Repository.OnSyncStatusChanged, marshalled onto the UI
 * thread and unhooked when the window closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TALDARIO.PostalInventory.Native
{
    // MainForm's own part: the window, its sidebar and status line, the view switch and the
    // layout helpers that every view calls.
    public partial class MainForm : Form
    {
        private Panel pnlContent;
        private Panel pnlSidebar;
        private Label lblSyncStatus;
        /// <summary>
        /// The selection getters test these grids for null, so a grid that has not been built reads
        /// as no selection.
        /// </summary>
        private DataGridView gridCategories;
        private DataGridView gridItems;
        private DataGridView gridPurchases;
        private DataGridView gridStock;
        private DataGridView gridSupplies;
        private DataGridView gridOffices;
        private DataGridView gridHistory;

        public MainForm()
        {
            Text = Repository.DB.Settings.OfficeName + " • Divisional Store Inventory";
            Size = new Size(1280, 800);
            MinimumSize = new Size(1024, 640);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9f);
            BackColor = Color.FromArgb(248, 250, 252);

            pnlContent = new Panel { Dock = DockStyle.Fill, Padding = new Padding(20), BackColor = Color.FromArgb(248, 250, 252) };

            pnlSidebar = new Panel { Dock = DockStyle.Left, Width = 230, BackColor = Color.FromArgb(15, 23, 42) };
            Label lblApp = new Label { Text = "STORE INVENTORY", Location = new Point(18, 18), AutoSize = true, ForeColor = Color.White, Font = new Font("Segoe UI", 12f, FontStyle.Bold) };
            Label lblOffice = new Label { Text = Repository.DB.Settings.OfficeName, Location = new Point(18, 44), Size = new Size(200, 36), ForeColor = Color.FromArgb(148, 163, 184), Font = new Font("Segoe UI", 8.5f), UseMnemonic = false };
            pnlSidebar.Controls.AddRange(new Control[] { lblApp, lblOffice });

            // Each row pairs a ShowTab key with its button text. The row index sets the button top
            // at 96 + 44 per row; for example, the fourth row is at 228.
            string[,] tabs = {
                { "categories", "📁 Category Master" },
                { "items", "📦 Store Item Master" },
                { "purchases", "🛒 GeM Purchases" },
                { "stock", "📑 Stock Ledger" },
                { "supply", "🚚 Supplies & Dispatches" },
                { "offices", "🏛️ Branch Offices" },
                { "history", "🗂️ Asset History Sheets" },
                { "licensing", "🔑 License & Activation" }
            };
            for (int i = 0; i < tabs.GetLength(0); i++)
            {
                // Copied into a local inside the loop, so each click handler captures its own key
                // rather than the shared loop index.
                string key = tabs[i, 0];
                Button b = new Button
                {
                    Text = tabs[i, 1], Tag = key, Location = new Point(0, 96 + i * 44), Size = new Size(230, 42),
                    FlatStyle = FlatStyle.Flat, ForeColor = Color.FromArgb(226, 232, 240), TextAlign = ContentAlignment.MiddleLeft,
                    Padding = new Padding(16, 0, 0, 0), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Cursor = Cursors.Hand, UseMnemonic = false
                };
                b.FlatAppearance.BorderSize = 0;
                b.Click += (s, e) => ShowTab(key);
                pnlSidebar.Controls.Add(b);
            }

            lblSyncStatus = new Label
            {
                Dock = DockStyle.Bottom, Height = 26, Padding = new Padding(12, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft,
                BackColor = Color.White, ForeColor = Color.FromArgb(71, 85, 105), UseMnemonic = false,
                Text = "⚪ Waiting for the first sync with the Web Admin Portal..."
            };

            // Docking is applied from the last added control back. The status line takes the full
            // bottom edge first, the sidebar takes the left of what remains, and the Fill panel
            // gets the rest.
            Controls.Add(pnlContent);
            Controls.Add(pnlSidebar);
            Controls.Add(lblSyncStatus);

            // The sync reports from a pool thread, so the label is changed on the UI thread.
            Action<bool, string> onSync = (online, message) => RunOnUiThread(() => lblSyncStatus.Text = message);
            Repository.OnSyncStatusChanged += onSync;
            // Unhooking on close stops the repository's event from keeping a closed form and
            // calling into it.
            FormClosed += (s, e) => Repository.OnSyncStatusChanged -= onSync;

            ShowTab("categories");
        }

        private void ShowTab(string key)
        {
            // The array copy is needed because disposing a child removes it from the collection
            // being walked. Disposing, rather than only removing, frees each old control's handles
            // and fonts.
            foreach (Control old in pnlContent.Controls.Cast<Control>().ToArray()) old.Dispose();
            pnlContent.Controls.Clear();

            foreach (Control c in pnlSidebar.Controls)
            {
                // The Tag holds the key, so only the chosen view's button turns red. Labels in the
                // sidebar are skipped.
                if (c is Button) c.BackColor = key.Equals(c.Tag) ? Color.FromArgb(215, 25, 32) : Color.FromArgb(15, 23, 42);
            }

            // An unknown key leaves the content panel empty.
            switch (key)
            {
                case "categories": RenderCategoriesView(); break;
                case "items": RenderItemsView(); break;
                case "purchases": RenderPurchasesView(); break;
                case "stock": RenderStockLedgerView(); break;
                case "supply": RenderSupplyView(); break;
                case "offices": RenderAttachedOfficesView(); break;
                case "history": RenderHistoryView(); break;
                case "licensing": RenderLicensingView(); break;
            }
        }

        // The sync answers on a pool thread; its report is shown on the UI thread while the
        // window is still open.
        private void RunOnUiThread(Action action)
        {
            // BeginInvoke queues the action without waiting, so the reporting thread is not held.
            // A report that arrives before the handle exists or after disposal is dropped.
            if (IsHandleCreated && !IsDisposed) BeginInvoke(action);
        }

        private Panel CreateViewHeader(string title, string subtitle, params Button[] buttons)
        {
            // 112 high leaves room for the title at 0, the subtitle at 36 and a row of buttons at
            // 64.
            Panel header = new Panel { Dock = DockStyle.Top, Height = 112 };
            Label lblTitle = new Label { Text = title, Location = new Point(0, 0), AutoSize = true, Font = new Font("Segoe UI", 15f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), UseMnemonic = false };
            Label lblSub = new Label { Text = subtitle, Location = new Point(2, 36), AutoSize = true, Font = new Font("Segoe UI", 9f), ForeColor = Color.FromArgb(100, 116, 139), UseMnemonic = false };
            header.Controls.AddRange(new Control[] { lblTitle, lblSub });

            // Each button is placed once it has been added, when its auto size is known.
            int x = 2;
            foreach (Button b in buttons)
            {
                header.Controls.Add(b);
                b.Location = new Point(x, 64);
                x = b.Right + 10;
            }
            return header;
        }

        private void SetupView(Panel header, Panel gridCard)
        {
            // The card is added first so the later, top-docked header is laid out above it.
            pnlContent.Controls.Add(gridCard);
            pnlContent.Controls.Add(header);
        }

        private Panel CreateGridCard(DataGridView grid)
        {
            // The single-pixel padding keeps the grid inside the border line.
            Panel card = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(1), BorderStyle = BorderStyle.FixedSingle };
            card.Controls.Add(grid);
            return card;
        }

        private Control CreateKpiCard(string title, string value, string caption, Color accent)
        {
            // Fills its cell, so its size comes from the container that holds it. The bar gives a
            // 4-pixel accent edge at the left.
            Panel card = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(248, 250, 252), Margin = new Padding(4) };
            Panel bar = new Panel { Dock = DockStyle.Left, Width = 4, BackColor = accent };
            Label lblTitle = new Label { Text = title, Location = new Point(12, 2), AutoSize = true, Font = new Font("Segoe UI", 7.5f, FontStyle.Bold), ForeColor = Color.FromArgb(100, 116, 139) };
            Label lblValue = new Label { Text = value, Location = new Point(12, 15), AutoSize = true, Font = new Font("Segoe UI", 13f, FontStyle.Bold), ForeColor = accent };
            Label lblCaption = new Label { Text = caption, Location = new Point(70, 22), AutoSize = true, Font = new Font("Segoe UI", 7.5f), ForeColor = Color.FromArgb(100, 116, 139), UseMnemonic = false };
            card.Controls.AddRange(new Control[] { bar, lblTitle, lblValue, lblCaption });
            return card;
        }

        private Form CreateModalForm(string title, int width, int height)
        {
            // The caller owns the returned form and must dispose it; the dialogs do so with using
            // around ShowDialog.
            return new Form
            {
                Text = title, Size = new Size(width, height), FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false,
                ShowInTaskbar = false, BackColor = Color.White, Font = new Font("Segoe UI", 9f)
            };
        }

        private Category GetSelectedCategory()
        {
            // Null when the grid is not built, no row is selected, or the row's Tag is not a
            // Category.
            return (gridCategories != null && gridCategories.SelectedRows.Count > 0) ? gridCategories.SelectedRows[0].Tag as Category : null;
        }

        private ItemMaster GetSelectedItem()
        {
            // Same rule for items: the selected row's Tag, or null.
            return (gridItems != null && gridItems.SelectedRows.Count > 0) ? gridItems.SelectedRows[0].Tag as ItemMaster : null;
        }
    }
}
