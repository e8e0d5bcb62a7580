/*
 * Builds the printed pages and the pop-up views for the inventory form. There is a one-page supply
 * letter, a one-page asset history sheet, and a stock register and an offices directory that span
 * several pages. Each print is drawn by a PrintPage handler and opened in a modal print preview.
 * The handlers read office, division and signatory text from Repository.DB.Settings when the page
 * is drawn, so the preview uses the settings as they are at that moment. The asset card dialog
 * picks a history record from the grid and can pass that same record to the history sheet print.
 * The remaining helpers export a grid's cell values to CSV, show the licence warning, and build
 * the buttons and read-only grids that other views use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TALDARIO.PostalInventory.Native
{
    // The prints and their previews, the asset card, the CSV export, the licence prompt and the
    // buttons and grids that every view makes.
    public partial class MainForm : Form
    {
        /// <summary>
        /// Lays out one dispatch on a single page. The handler never sets HasMorePages, so only one
        /// page is produced. Drawing moves down a running y offset from the top margin. Each fixed
        /// step after a DrawString leaves room for that line before the next one.
        /// </summary>
        private void PrintSupplyLetter(SupplyDispatch sup)
        {
            var printDoc = new PrintDocument();
            // Paper size is given in hundredths of an inch, so 827 by 1169 is 8.27 by 11.69
            // inches. Margins of 50 are half an inch. If the printer honours these, the margin box
            // is 727 units wide.
            printDoc.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            printDoc.DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);
            // The preview runs this handler when it renders the page, and printing from the
            // preview runs it again. This is why the fonts are created and disposed inside each
            // call rather than once.
            printDoc.PrintPage += (object s, PrintPageEventArgs ev) => {
                Graphics g = ev.Graphics;
                Font titleFont = new Font("Times New Roman", 13, FontStyle.Bold);
                Font normalFont = new Font("Times New Roman", 10.5f, FontStyle.Regular);
                Font boldFont = new Font("Times New Roman", 10.5f, FontStyle.Bold);
                Font cellFont = new Font("Times New Roman", 10, FontStyle.Regular);
                Font gridFont = new Font("Segoe UI", 9, FontStyle.Regular);
                Font gridBold = new Font("Segoe UI", 9, FontStyle.Bold);

                int x = ev.MarginBounds.Left;
                int y = ev.MarginBounds.Top;
                int width = ev.MarginBounds.Width;

                // Centred lines pass the midpoint of the margin box as the anchor with centre
                // alignment. With left 50 and width 727, the text centres on x = 413.
                g.DrawString("GENERAL STORES & SUPPLIES", titleFont, Brushes.Black, x + width / 2, y, new StringFormat { Alignment = StringAlignment.Center });
                y += 24;
                g.DrawString(Repository.DB.Settings.OfficeName, boldFont, Brushes.Black, x + width / 2, y, new StringFormat { Alignment = StringAlignment.Center });
                y += 20;
                g.DrawString(Repository.DB.Settings.DivisionName, normalFont, Brushes.Black, x + width / 2, y, new StringFormat { Alignment = StringAlignment.Center });
                y += 28;
                g.DrawLine(Pens.Black, x, y, x + width, y);
                y += 10;

                g.DrawString("Letter No: " + sup.LetterNumber, boldFont, Brushes.Black, x, y);
                // The date starts at a fixed 260 units left of the right margin edge. The text is
                // not measured, so a long date can reach past that edge.
                g.DrawString("Dated at Divisional Office: " + sup.DispatchDate, boldFont, Brushes.Black, x + width - 260, y);
                y += 36;

                g.DrawString("To,", cellFont, Brushes.Black, x, y);
                y += 18;
                g.DrawString("The Branch Manager / Store In-Charge,", boldFont, Brushes.Black, x, y);
                y += 18;
                g.DrawString(sup.TargetOffice, boldFont, Brushes.Black, x, y);
                y += 30;

                g.DrawString("Sub: Supply of GeM Procured Store Articles / Computer Hardware - regarding.", boldFont, Brushes.Black, x, y);
                y += 24;

                string para = string.Format("The undermentioned store articles and electronic peripherals procured through Government e-Marketplace (GeM) " +
                    "have been allotted and dispatched to your office for official daily operations. Kindly verify the physical serial numbers " +
                    "as tabulated below, take the equipment on charge in your office Stock Register, and acknowledge receipt.", sup.TargetOffice);
                // The paragraph wraps inside a 60-unit-high box as wide as the margins. The
                // following y += 68 is that box height plus an 8-unit gap.
                RectangleF rect = new RectangleF(x, y, width, 60);
                g.DrawString(para, cellFont, Brushes.Black, rect);
                y += 68;

                // Tabular stock manifest listing physical serial numbers
                int tWidth = width;
                // The table uses its own cursor, rowY, so the letter text above keeps y. The grey
                // fill is drawn before the border so the border lines stay visible over it. Column
                // text starts at fixed offsets of 6, 60, 380 and 440.
                int rowY = y;
                g.FillRectangle(Brushes.LightGray, x, rowY, tWidth, 24);
                g.DrawRectangle(Pens.Black, x, rowY, tWidth, 24);
                g.DrawString("Sl No", gridBold, Brushes.Black, x + 6, rowY + 4);
                g.DrawString("Description of Store / IT Equipment", gridBold, Brushes.Black, x + 60, rowY + 4);
                g.DrawString("Qty", gridBold, Brushes.Black, x + 380, rowY + 4);
                g.DrawString("Allotted Serial Numbers", gridBold, Brushes.Black, x + 440, rowY + 4);
                rowY += 24;

                // An empty serial list prints a placeholder instead. Otherwise the serials are
                // joined with commas, so ["A1","A2"] becomes "A1, A2".
                string serials = sup.SerialNumbers.Count > 0 ? string.Join(", ", sup.SerialNumbers.ToArray()) : "Consumable Stock";
                // The data row is 32 units high, or as high as the wrapped serial list needs.
                int rowH = Math.Max(32, (int)Math.Ceiling(g.MeasureString(serials, gridFont, tWidth - 446).Height) + 8);
                // With the 727-unit width, the serial cell is 281 wide. If the wrapped serials
                // measure 45 units high, the row becomes max(32, 45 + 8) = 53. A short list keeps
                // the 32-unit minimum.
                g.DrawRectangle(Pens.Black, x, rowY, tWidth, rowH);
                // The serial number column always reads 1, because the letter lists the one item
                // of this dispatch.
                g.DrawString("1", gridFont, Brushes.Black, x + 16, rowY + 8);
                g.DrawString(sup.ItemName, gridBold, Brushes.Black, x + 60, rowY + 8);
                g.DrawString(sup.Quantity.ToString(), gridBold, Brushes.Black, x + 390, rowY + 8);

                // This cell runs from x+440 to 6 units short of the right border (tWidth - 446)
                // and fills the row below its 4-unit top gap. Long serial lists wrap inside it.
                g.DrawString(serials, gridFont, Brushes.Black, new RectangleF(x + 440, rowY + 4, tWidth - 446, rowH - 6));

                // The data row is followed by a 12-unit gap before the instructions.
                rowY += rowH + 12;
                g.DrawString("Instructions for Receiving Branch In-Charge:", boldFont, Brushes.Black, x, rowY);
                rowY += 18;
                g.DrawString("1. Retain the equipment serial number cards for store inspection.", cellFont, Brushes.Black, x + 10, rowY);
                rowY += 16;
                g.DrawString("2. Ensure warranty stickers and asset identification codes remain intact.", cellFont, Brushes.Black, x + 10, rowY);

                // A 36-unit gap sits before the signature block. Its three lines start 240 units
                // left of the right margin.
                rowY += 36;
                g.DrawString(Repository.DB.Settings.SignatoryName, boldFont, Brushes.Black, x + width - 240, rowY);
                rowY += 18;
                g.DrawString(Repository.DB.Settings.SignatoryDesignation, cellFont, Brushes.Black, x + width - 240, rowY);
                rowY += 16;
                g.DrawString(Repository.DB.Settings.OfficeName, cellFont, Brushes.Black, x + width - 240, rowY);
                titleFont.Dispose(); normalFont.Dispose(); boldFont.Dispose(); cellFont.Dispose(); gridFont.Dispose(); gridBold.Dispose();
            };

            // The using block disposes the preview once it closes. The 900 by 700 size only sets
            // the preview window, not the page.
            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                preview.Document = printDoc;
                preview.Width = 900;
                preview.Height = 700;
                preview.ShowDialog(this);
            }
        }

        /// <summary>
        /// Chooses which record to show. It tries the first selected grid row, then the current
        /// row, and finally the first history sheet. A row whose Tag is not a ProductHistorySheet
        /// gives null from the as-cast and falls through to the next choice. The earlier empty
        /// check is what makes index 0 safe.
        /// </summary>
        private void ViewSelectedAssetCard()
        {
            if (Repository.DB.HistorySheets.Count == 0)
            {
                MessageBox.Show("No electronic assets tracked in the system yet.", "No Assets", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            ProductHistorySheet h = null;
            // When gridHistory is null, only the fallback to the first stored sheet applies.
            if (gridHistory != null && gridHistory.SelectedRows.Count > 0)
            {
                h = gridHistory.SelectedRows[0].Tag as ProductHistorySheet;
            }
            if (h == null && gridHistory != null && gridHistory.CurrentRow != null)
            {
                h = gridHistory.CurrentRow.Tag as ProductHistorySheet;
            }
            if (h == null) h = Repository.DB.HistorySheets[0];

            ShowAssetHistorySheet(h);
        }

        /// <summary>
        /// Builds a modal dialog from controls at fixed pixel positions inside a 640 by 560 form. A
        /// null record returns without opening anything.
        /// </summary>
        private void ShowAssetHistorySheet(ProductHistorySheet h)
        {
            if (h == null) return;

            Form dlg = CreateModalForm("Electronic Asset History Sheet - " + h.SerialNumber, 640, 560);

            // Header Banner
            Panel p = new Panel { Dock = DockStyle.Top, Height = 65, BackColor = Color.FromArgb(215, 25, 32), Padding = new Padding(20, 12, 20, 12) };
            // UseMnemonic = false makes an ampersand in the text show as itself instead of
            // underlining the next character. The header lines rely on this because they contain
            // the serial number.
            Label l1 = new Label { Text = "CENTRAL STORE • ELECTRONIC ASSET HISTORY SHEET", Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), ForeColor = Color.White, Location = new Point(20, 10), AutoSize = true, UseMnemonic = false };
            Label l2 = new Label { Text = "Hardware Serial No: " + h.SerialNumber + "  •  Form MS-14 Asset Audit Record", Font = new Font("Segoe UI", 8.5f), ForeColor = Color.FromArgb(254, 226, 226), Location = new Point(20, 34), AutoSize = true, UseMnemonic = false };
            p.Controls.AddRange(new Control[] { l1, l2 });
            dlg.Controls.Add(p);

            // Item Details
            GroupBox g1 = new GroupBox { Text = "Equipment Particulars & Current Custody", Location = new Point(20, 75), Size = new Size(584, 175), Font = new Font("Segoe UI", 9, FontStyle.Bold) };
            Label lb1 = new Label { Text = "Item Name:\n" + h.ItemName, Location = new Point(16, 24), Size = new Size(270, 36), Font = new Font("Segoe UI", 8.5f, FontStyle.Regular) };
            Label lb2 = new Label { Text = "Make / Model:\n" + h.Make + " " + h.Model, Location = new Point(16, 68), Size = new Size(270, 36), Font = new Font("Segoe UI", 8.5f, FontStyle.Regular) };
            Label lb3 = new Label { Text = "GeM Order No:\n" + h.GemOrderNo, Location = new Point(16, 112), Size = new Size(270, 36), Font = new Font("Segoe UI", 8.5f, FontStyle.Regular) };

            Label lb4 = new Label { Text = "Purchase Date: " + h.PurchaseDate, Location = new Point(300, 24), AutoSize = true, Font = new Font("Segoe UI", 8.5f, FontStyle.Regular) };
            // A null SupplyDate shows as still in store. Any other value, including an empty
            // string, is shown as it is.
            Label lb5 = new Label { Text = "Supply Date:   " + (h.SupplyDate ?? "In Store Balance"), Location = new Point(300, 50), AutoSize = true, Font = new Font("Segoe UI", 8.5f, FontStyle.Regular) };
            Label lb6 = new Label { Text = "Current Office: " + h.SuppliedOffice, Location = new Point(300, 76), AutoSize = true, Font = new Font("Segoe UI", 8.5f, FontStyle.Bold), ForeColor = Color.FromArgb(215, 25, 32) };
            Label lb7 = new Label { Text = "Warranty:      " + h.WarrantyMonths + " Months", Location = new Point(300, 102), AutoSize = true, Font = new Font("Segoe UI", 8.5f, FontStyle.Regular) };
            Label lb8 = new Label { Text = "Status:        " + h.Status, Location = new Point(300, 128), AutoSize = true, Font = new Font("Segoe UI", 8.5f, FontStyle.Regular) };

            g1.Controls.AddRange(new Control[] { lb1, lb2, lb3, lb4, lb5, lb6, lb7, lb8 });
            dlg.Controls.Add(g1);

            // Timeline
            GroupBox g2 = new GroupBox { Text = "Lifecycle Movement & Inspection Trail", Location = new Point(20, 260), Size = new Size(584, 185), Font = new Font("Segoe UI", 9, FontStyle.Bold) };
            // IntegralHeight = false keeps the list exactly 145 units high instead of snapping to
            // a whole number of item rows.
            ListBox lib = new ListBox { Location = new Point(16, 26), Size = new Size(550, 145), Font = new Font("Consolas", 8.5f), IntegralHeight = false };
            // Timeline entries appear in their stored order, each as "[date] event".
            foreach (TimelineEntry te in h.Timeline)
            {
                lib.Items.Add(string.Format("[{0}] {1}", te.Date, te.Event));
            }
            g2.Controls.Add(lib);
            dlg.Controls.Add(g2);

            // Buttons
            Button bPrint = CreatePrimaryButton("🖨️ Print Form MS-14 Sheet", () => { PrintAssetHistorySheet(h); });
            bPrint.Location = new Point(20, 465);
            bPrint.Height = 36;

            Button bClose = CreateSecondaryButton("Close", () => { dlg.Close(); });
            bClose.Location = new Point(500, 465);
            bClose.Height = 36;

            dlg.Controls.AddRange(new Control[] { bPrint, bClose });
            // ShowDialog blocks until the dialog closes, so the buttons and labels are created
            // fresh each time it opens, and the form is disposed once it closes.
            dlg.ShowDialog(this);
            dlg.Dispose();
        }

        /// <summary>
        /// Uses the same A4 page and half-inch margins as the supply letter. It draws nine label
        /// and value rows, with labels at x and values at x + 240, 20 units apart. Then it draws
        /// the timeline as a table with one 24-unit row per entry, all on the single page.
        /// </summary>
        private void PrintAssetHistorySheet(ProductHistorySheet h)
        {
            if (h == null) return;
            var printDoc = new PrintDocument();
            printDoc.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            printDoc.DefaultPageSettings.Margins = new Margins(50, 50, 50, 50);
            printDoc.PrintPage += (object s, PrintPageEventArgs ev) => {
                Graphics g = ev.Graphics;
                Font titleFont = new Font("Times New Roman", 13, FontStyle.Bold);
                Font normalFont = new Font("Times New Roman", 10.5f, FontStyle.Regular);
                Font boldFont = new Font("Times New Roman", 10.5f, FontStyle.Bold);
                Font cellFont = new Font("Times New Roman", 10, FontStyle.Regular);
                Font gridFont = new Font("Segoe UI", 9, FontStyle.Regular);
                Font gridBold = new Font("Segoe UI", 9, FontStyle.Bold);

                int x = ev.MarginBounds.Left;
                int y = ev.MarginBounds.Top;
                int width = ev.MarginBounds.Width;

                g.DrawString("GENERAL STORES & SUPPLIES", titleFont, Brushes.Black, x + width / 2, y, new StringFormat { Alignment = StringAlignment.Center });
                y += 24;
                g.DrawString(Repository.DB.Settings.OfficeName, boldFont, Brushes.Black, x + width / 2, y, new StringFormat { Alignment = StringAlignment.Center });
                y += 20;
                // Unlike the supply letter, this line adds the Circle setting after the division
                // name.
                g.DrawString(Repository.DB.Settings.DivisionName + " • " + Repository.DB.Settings.Circle, normalFont, Brushes.Black, x + width / 2, y, new StringFormat { Alignment = StringAlignment.Center });
                y += 26;
                g.DrawString("ELECTRONIC ASSET HISTORY SHEET (STORE ASSET REGISTER)", boldFont, Brushes.Black, x + width / 2, y, new StringFormat { Alignment = StringAlignment.Center });
                y += 26;
                g.DrawLine(Pens.Black, x, y, x + width, y);
                y += 14;

                g.DrawString("1. Hardware Serial Number:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.SerialNumber, boldFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("2. Description of Equipment:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.ItemName, cellFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("3. Make & Model No:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.Make + " " + h.Model, cellFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("4. GeM Procurement Order No:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.GemOrderNo, cellFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("5. Date of Receipt in Store:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.PurchaseDate, cellFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("6. Date of Issue / Supply:", boldFont, Brushes.Black, x, y);
                // A null supply date prints as still held in store. The on-screen card shows the
                // same case with shorter wording.
                g.DrawString(h.SupplyDate ?? "In Divisional Store Balance", cellFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("7. Current Office Location:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.SuppliedOffice, boldFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("8. Manufacturer Warranty:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.WarrantyMonths + " Months", cellFont, Brushes.Black, x + 240, y);
                y += 20;
                g.DrawString("9. Operational Working Status:", boldFont, Brushes.Black, x, y);
                g.DrawString(h.Status, boldFont, Brushes.Black, x + 240, y);
                y += 30;

                g.DrawString("LIFECYCLE MOVEMENT & INSPECTION AUDIT TRAIL:", boldFont, Brushes.Black, x, y);
                y += 20;
                int rowY = y;
                g.FillRectangle(Brushes.LightGray, x, rowY, width, 24);
                g.DrawRectangle(Pens.Black, x, rowY, width, 24);
                g.DrawString("Sl", gridBold, Brushes.Black, x + 8, rowY + 4);
                g.DrawString("Date", gridBold, Brushes.Black, x + 40, rowY + 4);
                g.DrawString("Transaction / Transfer / Audit Event", gridBold, Brushes.Black, x + 160, rowY + 4);
                rowY += 24;

                // Rows are numbered from 1 in timeline order. With three entries, the table ends
                // 24 + 3 × 24 = 96 units below its top.
                int slNo = 1;
                foreach (TimelineEntry te in h.Timeline)
                {
                    g.DrawRectangle(Pens.Black, x, rowY, width, 24);
                    g.DrawString(slNo.ToString(), gridFont, Brushes.Black, x + 8, rowY + 4);
                    g.DrawString(te.Date, gridFont, Brushes.Black, x + 40, rowY + 4);
                    g.DrawString(te.Event, gridFont, Brushes.Black, x + 160, rowY + 4);
                    rowY += 24;
                    slNo++;
                }

                // A 30-unit gap separates the last timeline row from the instructions.
                rowY += 30;
                g.DrawString("Administrative Instructions:", boldFont, Brushes.Black, x, rowY);
                rowY += 18;
                g.DrawString("1. This Electronic Asset Sheet must be preserved permanently in the Store records.", cellFont, Brushes.Black, x + 10, rowY);
                rowY += 16;
                g.DrawString("2. Any transfer between Central Store and Branch Units must be endorsed on this card.", cellFont, Brushes.Black, x + 10, rowY);

                rowY += 40;
                g.DrawString("Inspected & Verified By", boldFont, Brushes.Black, x, rowY);
                g.DrawString(Repository.DB.Settings.SignatoryName, boldFont, Brushes.Black, x + width - 240, rowY);
                rowY += 18;
                g.DrawString("Branch Manager / Store In-Charge", cellFont, Brushes.Black, x, rowY);
                g.DrawString(Repository.DB.Settings.SignatoryDesignation, cellFont, Brushes.Black, x + width - 240, rowY);
                rowY += 16;
                g.DrawString(Repository.DB.Settings.OfficeName, cellFont, Brushes.Black, x + width - 240, rowY);
                titleFont.Dispose(); normalFont.Dispose(); boldFont.Dispose(); cellFont.Dispose(); gridFont.Dispose(); gridBold.Dispose();
            };

            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                preview.Document = printDoc;
                preview.Width = 900;
                preview.Height = 700;
                preview.ShowDialog(this);
            }
        }

        /// <summary>
        /// Prints every item across as many pages as needed, using the printer's default page
        /// settings. The next counter is shared between the two handlers and marks where the
        /// following page resumes. Each page repeats the title, the date and the column headers.
        /// </summary>
        private void PrintStockRegister()
        {
            PrintDocument pd = new PrintDocument();
            // Each page goes on from the next item; printing again from the preview starts over.
            int next = 0;
            pd.BeginPrint += (s, ev) => next = 0;
            pd.PrintPage += (object s, PrintPageEventArgs ev) => {
                Graphics g = ev.Graphics;
                Font titleFont = new Font("Segoe UI", 12, FontStyle.Bold);
                Font dateFont = new Font("Segoe UI", 9);
                Font headFont = new Font("Segoe UI", 9, FontStyle.Bold);
                Font cellFont = new Font("Segoe UI", 8.5f);
                Font stockFont = new Font("Segoe UI", 8.5f, FontStyle.Bold);
                int x = ev.MarginBounds.Left;
                int y = ev.MarginBounds.Top;
                int width = ev.MarginBounds.Width;

                g.DrawString("DIVISIONAL STOCK & INVENTORY REGISTER", titleFont, Brushes.Black, x, y);
                y += 24;
                // The date is taken from the local clock and is formatted with the current
                // culture's short date pattern.
                g.DrawString(Repository.DB.Settings.DivisionName + " • " + DateTime.Now.ToShortDateString(), dateFont, Brushes.Gray, x, y);
                y += 26;
                g.DrawLine(Pens.Black, x, y, x + width, y);
                y += 10;

                // Headers end 80 units below the top margin, after the 24, 26, 10 and 20-unit
                // steps. With margin bounds from 100 to 1000, the first row sits at 180. Rows of
                // 18 then fit while rowY is at most 982, which gives 45 items per page.
                int rowY = y;
                g.DrawString("Item Name", headFont, Brushes.Black, x, rowY);
                g.DrawString("Category", headFont, Brushes.Black, x + 320, rowY);
                g.DrawString("Stock", headFont, Brushes.Black, x + 460, rowY);
                g.DrawString("Reorder", headFont, Brushes.Black, x + 530, rowY);
                rowY += 20;

                // The items that do not fit above the bottom margin go on the next page.
                while (next < Repository.DB.Items.Count && rowY + 18 <= ev.MarginBounds.Bottom)
                {
                    ItemMaster itm = Repository.DB.Items[next++];
                    // Looks up the category by Id for each item. An item whose category is not
                    // found prints under the name General.
                    Category cat = Repository.DB.Categories.Find(c => c.Id == itm.CategoryId);
                    string catName = cat != null ? cat.Name : "General";
                    g.DrawString(itm.Name, cellFont, Brushes.Black, x, rowY);
                    g.DrawString(catName, cellFont, Brushes.Black, x + 320, rowY);
                    g.DrawString(itm.Stock + " " + itm.Unit, stockFont, Brushes.Black, x + 460, rowY);
                    g.DrawString(itm.ReorderLevel.ToString(), cellFont, Brushes.Black, x + 530, rowY);
                    rowY += 18;
                }
                // Setting HasMorePages to true makes the print system call PrintPage again, and
                // that call resumes from next. The value turns false once every item has been
                // drawn.
                ev.HasMorePages = next < Repository.DB.Items.Count;
                titleFont.Dispose(); dateFont.Dispose(); headFont.Dispose(); cellFont.Dispose(); stockFont.Dispose();
            };

            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                preview.Document = pd;
                preview.ShowDialog(this);
            }
        }

        /// <summary>
        /// Pages through the attached offices the same way the stock register pages through items.
        /// Every row, the header included, is a fixed 28 units high.
        /// </summary>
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
                // drawRow writes to the captured y, so each call moves the page cursor down 28.
                // Column i spans cols[i] to cols[i+1] of the width, less 4 units of gap. With a
                // width of 650, the PIN column is 0.08 × 650 − 4 = 48 units wide. A row can hold
                // at most seven cells, because cols has eight bounds.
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

                // A row is drawn only if its full 28 units fit above the bottom margin. Otherwise
                // it waits for the next page.
                while (next < Repository.DB.AttachedOffices.Count && y + 28 <= ev.MarginBounds.Bottom)
                {
                    AttachedOffice off = Repository.DB.AttachedOffices[next++];
                    // Shows the officer as "name (designation)", or just the name when the
                    // designation is null or empty.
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

        /// <summary>
        /// A null grid, or one with no rows, shows a message and writes nothing.
        /// </summary>
        private void ExportGridToCSV(DataGridView grid, string filename)
        {
            if (grid == null || grid.Rows.Count == 0)
            {
                MessageBox.Show("No data to export.");
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "CSV Spreadsheet (*.csv)|*.csv";
            sfd.FileName = filename;

            // Cancelling the dialog skips the export, and the dialog is still disposed at the end.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                List<string> lines = new List<string>();
                // Headers
                List<string> headers = new List<string>();
                foreach (DataGridViewColumn col in grid.Columns)
                {
                    // Every column is written in collection order, each header text wrapped in
                    // double quotes.
                    headers.Add("\"" + col.HeaderText + "\"");
                }
                lines.Add(string.Join(",", headers.ToArray()));

                // Rows
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // The editing placeholder row has no data and is left out.
                    if (row.IsNewRow) continue;
                    List<string> cells = new List<string>();
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        // Each value is quoted, and any quote inside it is doubled, so He said
                        // "hi" is written as "He said ""hi""". A null value becomes "".
                        cells.Add("\"" + (cell.Value ?? "").ToString().Replace("\"", "\"\"") + "\"");
                    }
                    lines.Add(string.Join(",", cells.ToArray()));
                }

                // WriteAllLines creates the file or overwrites it. An IO exception from the write
                // is not caught in this method.
                File.WriteAllLines(sfd.FileName, lines.ToArray());
                MessageBox.Show("CSV file exported successfully to:\n" + sfd.FileName, "Export Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            sfd.Dispose();
        }

        /// <summary>
        /// The message box is modal. The switch to the licensing view happens only after the user
        /// dismisses it.
        /// </summary>
        private void PromptLicenseExpired()
        {
            MessageBox.Show("Evaluation Period Expired!\n\nYour 48-Hour Free Trial has concluded. Write operations (Add Stock, Issue Supply, Add Items) are locked.\n\nPlease navigate to 'License & Activation' to enter your commercial license key.", "License Required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            ShowTab("licensing");
        }

        /// <summary>
        /// Builds a filled red button with no border that runs the given action when clicked.
        /// AutoSize widens it to fit the text plus 12 units of padding on each side. The caller
        /// sets its location, and may also change its height, as the asset card does.
        /// </summary>
        private Button CreatePrimaryButton(string text, Action onClick)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Height = 34;
            b.BackColor = Color.FromArgb(215, 25, 32);
            b.ForeColor = Color.White;
            b.FlatStyle = FlatStyle.Flat;
            b.FlatAppearance.BorderSize = 0;
            b.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            b.Cursor = Cursors.Hand;
            b.Padding = new Padding(12, 0, 12, 0);
            b.UseMnemonic = false;
            // Wrapping the action in the Click handler lets callers pass an Action that takes no
            // arguments and ignores the sender and event data.
            b.Click += (object s, EventArgs e) => { onClick(); };
            return b;
        }

        /// <summary>
        /// Builds a white button with a light grey flat border and dark text. It has the same size,
        /// font, padding and click forwarding as the primary button.
        /// </summary>
        private Button CreateSecondaryButton(string text, Action onClick)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Height = 34;
            b.BackColor = Color.White;
            b.ForeColor = Color.FromArgb(15, 23, 42);
            b.FlatStyle = FlatStyle.Flat;
            b.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            b.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            b.Cursor = Cursors.Hand;
            b.Padding = new Padding(12, 0, 12, 0);
            b.UseMnemonic = false;
            b.Click += (object s, EventArgs e) => { onClick(); };
            return b;
        }

        /// <summary>
        /// Builds a grid that fills its container, cannot be edited, and has no row headers.
        /// FullRowSelect makes a click on any cell select the whole row, which is what fills
        /// SelectedRows for the asset card lookup. Because users cannot add rows, the grid has no
        /// new-row placeholder.
        /// </summary>
        private DataGridView CreateStyledGrid()
        {
            DataGridView g = new DataGridView();
            g.Dock = DockStyle.Fill;
            g.BackgroundColor = Color.White;
            g.BorderStyle = BorderStyle.None;
            g.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            g.GridColor = Color.FromArgb(241, 245, 249);
            g.RowHeadersVisible = false;
            g.AllowUserToAddRows = false;
            g.AllowUserToDeleteRows = false;
            g.ReadOnly = true;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Fill mode shares the grid width among the columns, so they stretch as the grid
            // resizes.
            g.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            g.RowTemplate.Height = 34;
            g.EnableHeadersVisualStyles = false;
            g.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(241, 245, 249);
            g.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(71, 85, 105);
            g.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9, FontStyle.Bold);
            g.ColumnHeadersHeight = 36;
            // Selected rows use a pale red background with dark red text, matching the red of the
            // buttons and banners.
            g.DefaultCellStyle.SelectionBackColor = Color.FromArgb(254, 226, 226);
            g.DefaultCellStyle.SelectionForeColor = Color.FromArgb(153, 27, 27);
            return g;
        }
    }
}
