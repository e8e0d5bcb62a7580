using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace TALDARIO.PostalInventory.Native
{
    // The asset history and licensing views, and the print of the offices directory.
    public partial class MainForm : Form
    {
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
                int idx = gridHistory.Rows.Add(h.SerialNumber, h.ItemName, h.Make + " " + h.Model, h.PurchaseDate, h.SupplyDate ?? "", h.SuppliedOffice, h.Status);
                gridHistory.Rows[idx].Tag = h;
            }

            gridHistory.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0) ShowAssetHistorySheet(gridHistory.Rows[e.RowIndex].Tag as ProductHistorySheet);
            };

            SetupView(header, CreateGridCard(gridHistory));
        }

        private void RenderLicensingView()
        {
            Button btnSync = CreateSecondaryButton("🔄 Sync Now", () => Repository.TriggerManualSync((ok, message) => RunOnUiThread(() =>
                MessageBox.Show(this, message, "Web Admin Portal Sync", MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning))));
            Panel header = CreateViewHeader("🔑 License & Activation", "Device binding, trial period and commercial license key of this installation.", btnSync);

            LicenseInfo lic = Repository.DB.License;
            Panel card = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            string[,] rows = {
                { "Hardware Device ID", Repository.GetHardwareDeviceId() },
                { "License Status", lic.Status },
                { "Plan", lic.Plan },
                { "Trial Started (UTC)", lic.TrialStartedAt },
                { "Valid Until", lic.ExpiresAt },
                { "Activated At", lic.ActivatedAt }
            };
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                card.Controls.Add(new Label { Text = rows[i, 0], Location = new Point(24, 24 + i * 32), AutoSize = true, Font = new Font("Segoe UI", 9.5f), ForeColor = Color.FromArgb(100, 116, 139) });
                card.Controls.Add(new Label { Text = rows[i, 1] ?? "—", Location = new Point(220, 24 + i * 32), AutoSize = true, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), UseMnemonic = false });
            }

            Label lblKey = new Label { Text = "License Key", Location = new Point(24, 240), AutoSize = true, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            TextBox txtKey = new TextBox { Location = new Point(220, 237), Size = new Size(340, 26), Font = new Font("Segoe UI", 10f) };
            Button btnActivate = CreatePrimaryButton("✅ Activate", () =>
            {
                string msg;
                bool ok = Repository.ValidateAndRedeemKey(txtKey.Text, out msg);
                MessageBox.Show(msg, "License Activation", MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                ShowTab("licensing");
            });
            btnActivate.Location = new Point(575, 232);
            card.Controls.AddRange(new Control[] { lblKey, txtKey, btnActivate });

            SetupView(header, card);
        }

        private void PrintOfficesDirectory()
        {
            PrintDocument pd = new PrintDocument();
            int next = 0;
            pd.BeginPrint += (s, ev) => next = 0;
            pd.PrintPage += (object s, PrintPageEventArgs ev) => {
                Graphics g = ev.Graphics;
                int x = ev.MarginBounds.Left;
                int y = ev.MarginBounds.Top;
                int width = ev.MarginBounds.Width;
                Font headFont = new Font("Segoe UI", 8.5f, FontStyle.Bold);
                Font cellFont = new Font("Segoe UI", 7.5f);
                // Column starts as shares of the printable width. Each cell wraps within its
                // column on up to two lines.
                float[] cols = { 0f, .24f, .31f, .39f, .60f, .73f, .92f, 1f };
                Action<string[], Font> drawRow = (cells, font) =>
                {
                    for (int i = 0; i < cells.Length; i++)
                    {
                        g.DrawString(cells[i] ?? "", font, Brushes.Black, new RectangleF(x + cols[i] * width, y, (cols[i + 1] - cols[i]) * width - 4, 28));
                    }
                    y += 28;
                };

                g.DrawString("BRANCH OFFICES & ATTACHED UNITS DIRECTORY", new Font("Segoe UI", 12, FontStyle.Bold), Brushes.Black, x, y);
                y += 24;
                g.DrawString(Repository.DB.Settings.OfficeName + " • " + Repository.DB.Settings.DivisionName, new Font("Segoe UI", 9), Brushes.Gray, x, y);
                y += 26;
                g.DrawLine(Pens.Black, x, y, x + width, y);
                y += 10;
                drawRow(new[] { "Office Name", "Type", "PIN", "In-Charge", "Mobile", "Email", "Status" }, headFont);

                while (next < Repository.DB.AttachedOffices.Count && y + 28 <= ev.MarginBounds.Bottom)
                {
                    AttachedOffice off = Repository.DB.AttachedOffices[next++];
                    string inCharge = off.OfficerInCharge + (string.IsNullOrEmpty(off.Designation) ? "" : " (" + off.Designation + ")");
                    drawRow(new[] { off.Name, off.Type, off.Pincode, inCharge, off.ContactPhone, off.ContactEmail, off.Active ? "Active" : "Closed" }, cellFont);
                }
                ev.HasMorePages = next < Repository.DB.AttachedOffices.Count;
            };

            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                preview.Document = pd;
                preview.Width = 900;
                preview.Height = 700;
                preview.ShowDialog(this);
            }
        }
    }
}
