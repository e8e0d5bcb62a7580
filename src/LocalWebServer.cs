/*
 * Serves a read-only HTML page of the store's counts and per-item stock over HTTP on localhost.
 * StartIfAvailable opens one HttpListener, keeps it in the static field and starts a background
 * thread that runs Serve, which answers requests one at a time. Each GET of the root builds a
 * fresh page from Repository.DB under a lock on that database object, and any other path or method
 * gets a 404. The class has no stop call, so the listener runs until the process ends.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace TALDARIO.PostalInventory.Native
{
    // The built-in dashboard server: a page of the store's figures on http://localhost:<port>/
    // while the program runs.
    public static class LocalWebServer
    {
        /// <summary>
        /// Assigned only after Start succeeds, so a failed start leaves it null and a later call
        /// can try again.
        /// </summary>
        private static HttpListener listener;

        public static void StartIfAvailable(int port)
        {
            // A second call after a successful start returns at once, so one port and one serving
            // thread are kept.
            if (listener != null) return;
            try
            {
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://localhost:" + port + "/");
                l.Start();
                listener = l;
            }
            catch (Exception)
            {
                // The port is taken or HttpListener is not supported here: the program goes on
                // without its dashboard.
                return;
            }

            // A background thread, so its blocking wait in GetContext does not keep the process
            // alive once the other threads end.
            Thread t = new Thread(Serve) { IsBackground = true, Name = "Dashboard" };
            t.Start();
        }

        private static void Serve()
        {
            // GetContext blocks until a request arrives, so requests are answered one after
            // another on this thread.
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext ctx = listener.GetContext();
                    byte[] body;
                    if (ctx.Request.HttpMethod == "GET" && ctx.Request.Url.AbsolutePath == "/")
                    {
                        body = Encoding.UTF8.GetBytes(BuildDashboardPage());
                        ctx.Response.ContentType = "text/html; charset=utf-8";
                    }
                    else
                    {
                        ctx.Response.StatusCode = 404;
                        body = Encoding.UTF8.GetBytes("Not found");
                    }
                    // The length is set before the body is written, so the response is sent with a
                    // Content-Length header.
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }
        }

        private static string BuildDashboardPage()
        {
            PostalDatabase db = Repository.DB;
            StringBuilder sb = new StringBuilder();
            // The lock keeps the counts and rows together, but it only excludes other code that
            // locks the same database object.
            lock (db)
            {
                int totalStock = 0;
                // Adds every item's stock whatever its unit; for example, 3 Nos and 10 Reams give
                // 13.
                foreach (ItemMaster itm in db.Items) totalStock += itm.Stock;

                sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Store Dashboard</title>");
                sb.Append("<style>body{font-family:Segoe UI,sans-serif;margin:24px}td,th{border:1px solid #ccc;padding:4px 10px;text-align:left}table{border-collapse:collapse;margin-bottom:18px}</style></head><body>");
                sb.AppendFormat("<h1>{0}</h1><p>{1}</p>", Html(db.Settings.OfficeName), Html(db.Settings.DivisionName));

                sb.Append("<h2>Figures</h2><table>");
                AppendRow(sb, "th", "Categories", db.Categories.Count);
                AppendRow(sb, "th", "Store items", db.Items.Count);
                AppendRow(sb, "th", "Total stock", totalStock);
                AppendRow(sb, "th", "GeM purchases", db.Purchases.Count);
                AppendRow(sb, "th", "Supplies", db.Supplies.Count);
                AppendRow(sb, "th", "Asset history sheets", db.HistorySheets.Count);
                AppendRow(sb, "th", "Attached offices", db.AttachedOffices.Count);
                sb.Append("</table>");

                sb.Append("<h2>Stock</h2><table><tr><th>Item</th><th>Stock</th><th>Reorder Level</th><th>Health</th></tr>");
                // One row per item, in list order. With a reorder level of 5, a stock of 6 is
                // Healthy, 1 to 5 is Low Stock, and 0 or below is Out of Stock.
                foreach (ItemMaster itm in db.Items)
                {
                    // The same three bands as the stock ledger.
                    string health = itm.Stock > itm.ReorderLevel ? "Healthy" : (itm.Stock > 0 ? "Low Stock" : "Out of Stock");
                    AppendRow(sb, "td", itm.Name, itm.Stock + " " + itm.Unit, itm.ReorderLevel, health);
                }
                sb.Append("</table></body></html>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first cell uses the given tag, so a figures row reads as a th label. Every value
        /// goes through Convert.ToString and is HTML-encoded, so a name with &lt; or &amp; shows as
        /// text.
        /// </summary>
        private static void AppendRow(StringBuilder sb, string firstCell, params object[] cells)
        {
            sb.Append("<tr>");
            for (int i = 0; i < cells.Length; i++)
            {
                string tag = i == 0 ? firstCell : "td";
                sb.AppendFormat("<{0}>{1}</{0}>", tag, Html(Convert.ToString(cells[i])));
            }
            sb.Append("</tr>");
        }

        private static string Html(string s)
        {
            // A null value gives an empty cell.
            return WebUtility.HtmlEncode(s ?? "");
        }
    }
}
