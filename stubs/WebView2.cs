// Stand-in for the WebView2 browser control (Microsoft.Web.WebView2.WinForms / .Core) on builds not
// on Windows, where neither the package nor the Edge runtime exists. No browser process and no page:
// the control shows the address it is on, and a box where a person does what the page would do.
// Enter in the box: an address navigates (NavigationStarting, then SourceChanged); a JSON text posts
// a web message (WebMessageReceived) from the page it is on; an address that names a file starts a
// download (DownloadStarting with its deferral, then, unless cancelled, the file is fetched to
// ResultFilePath). As the real control, setting Source before EnsureCoreWebView2Async initializes it
// with the default environment, after which another environment is refused; CreateAsync completes later.
// Only the members that the program calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class WebView2RuntimeNotFoundException : Exception { }

    public enum CoreWebView2PdfToolbarItems { None = 0 }

    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null, string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false)
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
        }
        public string AdditionalBrowserArguments { get; set; }
    }

    public class CoreWebView2Environment
    {
        const string Version = "0.0.0.0 stand-in";

        public string BrowserVersionString { get { return Version; } }
        public string UserDataFolder { get; private set; }

        public static string GetAvailableBrowserVersionString() { return Version; }

        public static int CompareBrowserVersions(string version1, string version2)
        {
            string[] a = version1.Split('.', ' '), b = version2.Split('.', ' ');
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int x, y;
                if (int.TryParse(a[i], out x) && int.TryParse(b[i], out y) && x != y) return x.CompareTo(y);
            }
            return 0;
        }

        // Completes on a later turn of the caller's message loop, as the browser process takes a while.
        public static async Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            await Task.Yield();
            return Default(userDataFolder);
        }

        // What the control uses when started without an environment, or given no folder.
        internal static CoreWebView2Environment Default(string userDataFolder = null)
        {
            return new CoreWebView2Environment { UserDataFolder = userDataFolder ?? Path.Combine(Path.GetTempPath(), "WebView2") };
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; }
        public CoreWebView2PdfToolbarItems HiddenPdfToolbarItems { get; set; }
        public bool IsZoomControlEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
    }

    public class CoreWebView2Deferral : IDisposable
    {
        internal Action completed;
        public void Complete() { Action a = completed; completed = null; if (a != null) a(); }
        public void Dispose() { Complete(); }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get { return true; } }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs { }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public string WebMessageAsJson { get; internal set; }
        public string Source { get; internal set; }
    }

    public class CoreWebView2DownloadStartingEventArgs : EventArgs
    {
        internal CoreWebView2Deferral deferral;
        public string ResultFilePath { get; set; }
        public bool Cancel { get; set; }
        public bool Handled { get; set; }
        public CoreWebView2Deferral GetDeferral() { return deferral; }
    }

    public class CoreWebView2
    {
        internal Microsoft.Web.WebView2.WinForms.WebView2 control;

        public CoreWebView2Environment Environment { get; internal set; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public uint BrowserProcessId { get { return 0; } }
        public bool IsDefaultDownloadDialogOpen { get { return control.downloads.Visible; } }
        public event EventHandler<CoreWebView2DownloadStartingEventArgs> DownloadStarting;

        public void OpenDefaultDownloadDialog() { control.downloads.Visible = true; }
        public void CloseDefaultDownloadDialog() { control.downloads.Visible = false; }

        // No page runs here, so there is no script to run.
        public Task<string> ExecuteScriptAsync(string javaScript) { return Task.FromResult("null"); }

        internal void Download(string uri)
        {
            var args = new CoreWebView2DownloadStartingEventArgs { deferral = new CoreWebView2Deferral() };
            args.ResultFilePath = Path.Combine(Syroot.Windows.IO.KnownFolders.Downloads.Path, Path.GetFileName(new Uri(uri).LocalPath));
            args.deferral.completed = () =>
            {
                if (args.Cancel) return;
                using (WebClient client = new WebClient()) client.DownloadFile(uri, args.ResultFilePath);
                control.downloads.Items.Add(args.ResultFilePath);
            };
            if (DownloadStarting != null) DownloadStarting(this, args);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties { }

    public class WebView2 : Control, ISupportInitialize
    {
        readonly TextBox box = new TextBox { Dock = DockStyle.Top };
        readonly Label page = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, UseMnemonic = false };
        internal readonly ListBox downloads = new ListBox { Dock = DockStyle.Bottom, Visible = false };
        Uri source;

        public WebView2()
        {
            Controls.Add(page);
            Controls.Add(downloads);
            Controls.Add(box);
            box.KeyDown += box_KeyDown;
        }

        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get { return BackColor; } set { BackColor = value; } }
        public double ZoomFactor { get; set; }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public void BeginInit() { }
        public void EndInit() { }

        public Uri Source
        {
            get { return source; }
            set { if (CoreWebView2 == null) { source = value; EnsureCoreWebView2Async(); } else Navigate(value.AbsoluteUri); }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
            {
                if (environment == null) environment = CoreWebView2Environment.Default();
                Directory.CreateDirectory(environment.UserDataFolder);
                CoreWebView2 = new CoreWebView2 { control = this, Environment = environment };
                if (CoreWebView2InitializationCompleted != null) CoreWebView2InitializationCompleted(this, new CoreWebView2InitializationCompletedEventArgs());
                if (source != null) Navigate(source.AbsoluteUri);
            }
            else if (environment != null && environment != CoreWebView2.Environment)
            {
                return Task.FromException(new ArgumentException("WebView2 was already initialized with another environment (Source set first, or an earlier EnsureCoreWebView2Async)."));
            }
            return Task.FromResult(0);
        }

        // What a person does in the page: an address, a JSON message, or a file's address.
        public void Submit(string text)
        {
            text = text.Trim();
            if (text.StartsWith("{"))
            {
                if (WebMessageReceived != null) WebMessageReceived(this, new CoreWebView2WebMessageReceivedEventArgs { WebMessageAsJson = text, Source = source == null ? "about:blank" : source.AbsoluteUri });
            }
            else if (Path.HasExtension(new Uri(text).AbsolutePath) && !Path.GetExtension(new Uri(text).AbsolutePath).StartsWith(".htm"))
            {
                CoreWebView2.Download(text);
            }
            else
            {
                Navigate(text);
            }
        }

        void Navigate(string uri)
        {
            var args = new CoreWebView2NavigationStartingEventArgs { Uri = uri };
            if (NavigationStarting != null) NavigationStarting(this, args);
            if (args.Cancel || IsDisposed) return;
            source = new Uri(uri);
            page.Text = "WebView2 (stand-in)" + System.Environment.NewLine + uri;
            box.Text = uri;
            if (SourceChanged != null) SourceChanged(this, new CoreWebView2SourceChangedEventArgs());
        }

        void box_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                Submit(box.Text);
            }
            else if (e.Control)
            {
                // The browser hands accelerator keys to the host with their modifiers, as WinForms does.
                OnKeyDown(new KeyEventArgs(e.KeyData));
            }
        }
    }
}
