using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using TALDARIO.PostalInventory.Native;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the program as Program.Main does, on a data file of the test's own in the program's
// local data folder, which Mono takes from XDG_DATA_HOME (here a folder beside the test
// assembly), and answers its modal windows.
internal static class App
{
    public static readonly string SeedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "postal_store.json");
    public static readonly string DataFile = DataFolder();

    private static string DataFolder()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALDARIO", "PostalInventory");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, "postal_store.json");
    }

    // The program's own default data, with ServerUrl at serverUrl (else a closed local port).
    public static void Seed(Action<PostalDatabase> edit = null, string serverUrl = null)
    {
        var db = (PostalDatabase)typeof(Repository).GetMethod("CreateDefaultDatabase", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        db.Settings.ServerUrl = serverUrl ?? "http://localhost:" + FreePort();
        if (edit != null) edit(db);
        File.WriteAllText(DataFile, new JavaScriptSerializer().Serialize(db));
        Repository.Initialize();
    }

    public static PostalDatabase OnDisk()
    {
        return new JavaScriptSerializer().Deserialize<PostalDatabase>(File.ReadAllText(DataFile));
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // Runs body on a UI thread of its own with the main window shown, as Application.Run would.
    public static void Run(Action<MainForm> body)
    {
        Exception error = null;
        var t = new Thread(() =>
        {
            var form = new MainForm();
            try { form.Show(); Application.DoEvents(); body(form); }
            catch (Exception e) { error = e; }
            finally { form.Close(); form.Dispose(); }
        });
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        if (!t.Join(TimeSpan.FromSeconds(90))) throw new TimeoutException("The UI did not finish.");
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    public static IEnumerable<Control> All(Control root)
    {
        foreach (Control c in root.Controls)
        {
            yield return c;
            foreach (Control k in All(c)) yield return k;
        }
    }

    public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
    {
        return All(root).OfType<T>().FirstOrDefault(c => match == null || match(c));
    }

    public static void Click(Control root, string text)
    {
        Button b = Find<Button>(root, x => x.Text.Contains(text));
        Assert.True(b != null, "no button " + text);
        b.PerformClick();
        Application.DoEvents();
    }

    public static DataGridView Grid(Control root)
    {
        return Find<DataGridView>(root);
    }

    public static List<string> Column(Control root, int col)
    {
        return Grid(root).Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[col].Value)).ToList();
    }

    public static void Select(Control root, Func<DataGridViewRow, bool> match)
    {
        DataGridView g = Grid(root);
        DataGridViewRow row = g.Rows.Cast<DataGridViewRow>().First(match);
        g.ClearSelection();
        g.CurrentCell = row.Cells[0];
        row.Selected = true;
    }

    // The input placed beside a dialog's label.
    public static Control Field(Form dlg, string label)
    {
        var controls = dlg.Controls.Cast<Control>().ToList();
        return controls[controls.FindIndex(c => c is Label && c.Text.StartsWith(label)) + 1];
    }

    public static void Set(Form dlg, string label, object value)
    {
        Control c = Field(dlg, label);
        if (c is ComboBox)
        {
            var cb = (ComboBox)c;
            cb.SelectedIndex = Enumerable.Range(0, cb.Items.Count).First(i => cb.GetItemText(cb.Items[i]).StartsWith((string)value));
        }
        else if (c is NumericUpDown) ((NumericUpDown)c).Value = Convert.ToDecimal(value);
        else if (c is CheckBox) ((CheckBox)c).Checked = (bool)value;
        else c.Text = (string)value;
    }

    public static string MessageText(Form box)
    {
        return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
    }

    // Answers a message box with the button whose text is given.
    public static Action<Form> Answer(string button, List<string> said = null)
    {
        return box =>
        {
            if (said != null) said.Add(MessageText(box));
            Find<Button>(box, b => b.Text.Replace("&", "") == button).PerformClick();
        };
    }

    // Renders the document of a print preview and keeps its page count, and the lowest row of
    // ink on its last page where lowest is given, then closes it.
    public static Action<Form> CountPages(List<int> pages, List<int> lowest = null)
    {
        return preview =>
        {
            var controller = new PreviewPrintController();
            PrintDocument doc = ((PrintPreviewDialog)preview).Document;
            doc.PrintController = controller;
            doc.Print();
            PreviewPageInfo[] info = controller.GetPreviewPageInfo();
            pages.Add(info.Length);
            if (lowest != null)
            {
                var page = (System.Drawing.Bitmap)info.Last().Image;
                lowest.Add(Enumerable.Range(0, page.Height).Reverse().First(y => Enumerable.Range(0, page.Width)
                    .Select(x => page.GetPixel(x, y)).Any(p => p.A > 0 && p.GetBrightness() < 0.5f)));
            }
            preview.Close();
        };
    }

    public static bool WaitFor(Func<bool> done, int tries = 200, bool required = true)
    {
        for (int i = 0; i < tries && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        Assert.True(done() || !required, "timed out");
        return done();
    }
}

// Answers the modal windows that open next, one handler each, in the order given. A window that
// opens with no handler left is closed and fails the test.
internal sealed class Modals : IDisposable
{
    private readonly Queue<Action<Form>> answers;
    private readonly HashSet<Form> seen = new HashSet<Form>();
    private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
    private readonly List<string> errors = new List<string>();

    public Modals(params Action<Form>[] handlers)
    {
        answers = new Queue<Action<Form>>(handlers);
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (f is MainForm || !f.Visible || !seen.Add(f)) continue;
                if (answers.Count == 0) { errors.Add("unexpected window: " + f.Text); f.Close(); continue; }
                Action<Form> answer = answers.Dequeue();
                f.BeginInvoke(new Action(() =>
                {
                    try { answer(f); }
                    catch (Exception ex) { errors.Add(f.Text + ": " + ex); f.Close(); }
                }));
            }
        };
        timer.Start();
    }

    public void Dispose()
    {
        timer.Dispose();
        Assert.Empty(errors);
        Assert.True(answers.Count == 0, answers.Count + " expected window(s) never opened");
    }
}

// A web admin portal of the test's own on localhost: keeps each request's path and body and
// answers with the JSON given.
internal sealed class FakePortal : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    public readonly List<KeyValuePair<string, string>> Requests = new List<KeyValuePair<string, string>>();
    public readonly string Url;

    public FakePortal(string answer)
    {
        Url = "http://localhost:" + App.FreePort();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (Requests) Requests.Add(new KeyValuePair<string, string>(ctx.Request.Url.AbsolutePath, body));
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public List<string> Bodies(string path)
    {
        lock (Requests) return Requests.Where(r => r.Key == path).Select(r => r.Value).ToList();
    }

    public void Dispose()
    {
        listener.Close();
    }
}
