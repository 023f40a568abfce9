/*
 * Hosts a web portal in a maximized WinForms window through a WebView2 control that runs on a
 * fresh per-session profile folder under the startup directory. Pages post JSON messages, and
 * WebView22_WebMessageReceived dispatches them by key: it opens or focuses sibling forms, starts a
 * helper executable, opens links in the shell, or installs and removes user certificates.
 * Navigating to certain exit addresses, or confirming a close while offline, runs
 * salir_borrar_profile, which disposes the control, waits for the browser process and deletes the
 * profile. The static webView22 and several Program fields hold the shared state, and
 * Program.cierreDirectoFincasBox2 decides whether a close is vetoed.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Syroot.Windows.IO;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FincasBox
{
    /// <summary>
    /// Main browser window. The constructor creates the control, InitAsync binds it to its own
    /// environment, and the event handlers wired in InitializeComponent do the rest of the work.
    /// </summary>
    public class FincasBox2 : Form
    {
        /// <summary>
        /// Windows message sent when a system-menu item is chosen; WndProc compares incoming
        /// messages with it.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// AppendMenu flag for a plain text item.
        /// </summary>
        private const int MF_STRING = 0x00000000;
        /// <summary>
        /// AppendMenu flag for a separator line; its item id is ignored, so 0 is passed.
        /// </summary>
        private const int MF_SEPARATOR = 0x00000800;
        /// <summary>
        /// Static, so every handler and any other code reaches the same control, and each
        /// FincasBox2 built reassigns it in InitializeComponent.
        /// </summary>
        public static Microsoft.Web.WebView2.WinForms.WebView2 webView22;
        /// <summary>
        /// Command id of the custom system-menu item that brings the FincasBox form forward;
        /// WndProc matches it against WParam.
        /// </summary>
        private int SYSMENU_INSTANCIA = 1;
        /// <summary>
        /// Command id of the custom system-menu item that toggles the download list.
        /// </summary>
        private int SYSMENU_DESCARGAS = 2;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Shape of the JSON that pages post. Newtonsoft matches property names without regard to
        /// case, and any property the page leaves out stays null.
        /// </summary>
        public struct JsonObject {
		    public string key;
		    public string Value;
            public string Sn;
            public string Cn;
            public string Admin_estate_id;
            public string File;
            public string Pass_file;
            public string Id;
            public string Alert;
            public string Url;
            public string documents_community_id;
	    }
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);
        [DllImport("user32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool InsertMenu(IntPtr hMenu, int uPosition, int uFlags, int uIDNewItem, string lpNewItem);
        /// <summary>
        /// InitializeComponent must run first because it creates webView22. InitAsync is async
        /// void, so the constructor returns before WebView2 is ready, and exceptions inside it are
        /// raised on the UI synchronization context.
        /// </summary>
        public FincasBox2() {
			InitializeComponent();
            InitAsync();
		}
        // Función asíncrona para inicializar WebView2 y crear userDataFolder
        async void InitAsync()
        {
            // Stays null when no WebView2 runtime is installed.
            string WebView2_Runtime_version_instalada = null;
            try
            {
                // Throws WebView2RuntimeNotFoundException when no runtime exists, which the empty
                // catch turns into the null above.
                WebView2_Runtime_version_instalada = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (WebView2RuntimeNotFoundException)
            {
            }
            // The comparison only chooses which line is written to the console; execution
            // continues the same way on both branches.
            if (WebView2_Runtime_version_instalada != null && CoreWebView2Environment.CompareBrowserVersions(WebView2_Runtime_version_instalada, "105.0.1343.53.x86") >= 0)
            {
                Console.WriteLine("Minimum version found");
            }
            else
            {
                Console.WriteLine("Minimum version not found.");
            }
            Console.WriteLine("WebView2 Runtime está ya instalado en este equipo con la versión: " + WebView2_Runtime_version_instalada);
            // A new GUID per window gives each session an empty profile folder, which
            // salir_borrar_profile later deletes as a whole.
            string folder22 = Guid.NewGuid().ToString();
            // Example: a startup path of C:\App gives C:\App\profiles_temp\<guid>.
            Program.userDataFolder2 = Path.Combine(Application.StartupPath + "\\profiles_temp\\", folder22);
            // "no" makes FincasBox2_FormClosing ask before closing; salir_borrar_profile switches
            // it to "si".
            Program.cierreDirectoFincasBox2 = "no";
            string webView2_exe = null;
            // A null browser folder makes CreateAsync use the installed runtime, while the user
            // data folder is the session folder built above.
            var env = await CoreWebView2Environment.CreateAsync(webView2_exe, Program.userDataFolder2);
            // CoreWebView2InitializationCompleted fires during this await, so the download handler
            // and settings are in place before the first navigation.
            await webView22.EnsureCoreWebView2Async(env);
            Console.WriteLine("userDataFolder2: " + Program.userDataFolder2);
            Program.WebView2_Runtime_version = webView22.CoreWebView2.Environment.BrowserVersionString;
            Console.WriteLine("WebView2 Runtime version que se vá a instalar: " + Program.WebView2_Runtime_version);
            // Navegar una vez iniciado con su entorno: asignar Source antes lo iniciaría con el de por defecto.
            string postString = "?" + Program.postString;
            webView22.Source = new Uri("https://portal.example/net/LoginGet" + postString);
        }
        protected override void OnHandleCreated(EventArgs e)
        {
            // Mostramos las opciones a la ventana
            base.OnHandleCreated(e);
            // bRevert false returns the window's own menu so items can be added. This needs a
            // window handle, which is why it runs in OnHandleCreated after the base call.
            var hSysMenu = GetSystemMenu(Handle, false);
            AppendMenu(hSysMenu, MF_SEPARATOR, 0, string.Empty);
            // The ampersand marks the menu accelerator letter; the "(Ctrl+1)" text is only a
            // label, and the shortcut itself is handled in webView22_KeyDown.
            AppendMenu(hSysMenu, MF_STRING, SYSMENU_INSTANCIA, "&FincasBox (Ctrl+1)");
            AppendMenu(hSysMenu, MF_STRING, SYSMENU_DESCARGAS, "&Descargas (Ctrl+J)");
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Default processing runs first for every message; the checks below only add behaviour
            // for the two custom ids.
            base.WndProc(ref m);
            // Test if the System Menu item was selected.
            if ((m.Msg == FincasBox2.WM_SYSCOMMAND) &&((int)(m.WParam) == SYSMENU_INSTANCIA))
            {
                // Looks up the open form by its Name. Unlike the Ctrl+1 path, nothing is created
                // when it is not open.
                Form f = Application.OpenForms["FincasBox"];
                    if(f != null){
                        f.Focus();
                        f.Show();
                }
				
            }

            if ((m.Msg == FincasBox2.WM_SYSCOMMAND) && ((int)(m.WParam) == SYSMENU_DESCARGAS))
            {
                // Toggles WebView2's built-in download list: it closes when open and opens
                // otherwise.
                if (webView22.CoreWebView2.IsDefaultDownloadDialogOpen)
                {
                    webView22.CoreWebView2.CloseDefaultDownloadDialog();
                }
                else
                {
                    webView22.CoreWebView2.OpenDefaultDownloadDialog();
                }
            }
        }

        private void webView22_KeyDown(object sender, KeyEventArgs e)
        {
            // Equality means Ctrl must be the only modifier held, so Ctrl+Shift+1 does not match.
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.KeyCode == Keys.D1)
                {
                    // SingleOrDefault throws if two open forms share the name "FincasBox".
                    Form formFincasBox = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "FincasBox").SingleOrDefault();
                    if (formFincasBox != null)
                    {
                        Form f = Application.OpenForms["FincasBox"];
                        if (f != null)
                        {
                            f.Focus();
                            f.Show();
                        }
                    }
                    else
                    {
                        // With no FincasBox open, Ctrl+1 creates and shows a new one.
                        FincasBox newW = new FincasBox();
                        newW.Show();
                    }
                }
                if (e.KeyCode == Keys.J)
                {
                    if (webView22.CoreWebView2.IsDefaultDownloadDialogOpen)
                    {
                        webView22.CoreWebView2.CloseDefaultDownloadDialog();
                    }
                    else
                    {
                        webView22.CoreWebView2.OpenDefaultDownloadDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when Program.ukcbox_exe is missing. It downloads the installer synchronously,
        /// runs it, waits for it to exit and then deletes it, so the UI thread stays blocked for
        /// the whole install. A failed download throws to the caller.
        /// </summary>
        private void installUkcbox()
        {
            if (!File.Exists(Program.ukcbox_exe))
            {
                WebClient wc = new WebClient();
                wc.DownloadFile(Program.url_install_ukcbox2, Program.ukcbox_instalador2);
                if (System.IO.File.Exists(Program.ukcbox_instalador2))
                {
                    Process p_install_ukcbox = Process.Start(Program.ukcbox_instalador2);
                    p_install_ukcbox.WaitForExit(); //esperamos a que termine
                    System.IO.File.Delete(Program.ukcbox_instalador2);
                }
            }
        }

        /// <summary>
        /// Quotes one value for the Windows command-line parser so the child process receives it as
        /// a single argument. Example: say "hi" becomes "say \"hi\"", and C:\my dir\ becomes "C:\my
        /// dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // A null or empty value becomes "" so the argument still takes its position in the
                // list.
                return "\"\"";
            }
            if (value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                // With no whitespace or quote present, the value passes unchanged. Backslashes are
                // only special before a quote, so they stay literal.
                return value;
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                // Backslashes are counted rather than written, because how many are emitted
                // depends on the character that follows them.
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // A run before a quote is doubled and one more escapes the quote. Example:
                    // a\"b gives one pending backslash, so three backslashes and a quote are
                    // written.
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    // Before any other character the run is written as it was.
                    sb.Append('\\', backslashes);
                    sb.Append(c);
                }
                backslashes = 0;
            }
            // A trailing run is doubled so the closing quote added next is not escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

		private void WebView22_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e){
            
            // Returns early unless Program.EsDelPortal accepts the sender, so messages from other
            // origins do nothing.
            if (!Program.EsDelPortal(e.Source)) return;
			// Expects the page to post an object. Fields it does not send come back null.
			FincasBox2.JsonObject JSON = JsonConvert.DeserializeObject<FincasBox2.JsonObject>(e.WebMessageAsJson);
			Debug.WriteLine(JSON.key);
            string sn = "";  string cn = ""; string admin_estate_id = "";
            string file = ""; string pass_file = ""; string id = ""; string alert = "";
            string url;
			// Keys with no matching case, and a null key, fall through with no action.
			switch(JSON.key)
			{
                case "btnUrl":
                    Uri targetUri;
                    // Only absolute http or https addresses are handed on. Anything else,
                    // including relative or unparsable text, is dropped.
                    if (Uri.TryCreate(JSON.Url, UriKind.Absolute, out targetUri) && (targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(JSON.Url);
                    }
                    break;
                case "btnpdf":
                        break;
                case "net_ukcbox":
                        // Makes sure the helper executable exists first. This can block while it
                        // downloads and installs.
                        installUkcbox();
                    file = JSON.File;
                    pass_file = JSON.Pass_file;
                    url = JSON.Url;
                    cn = JSON.Cn;
                    admin_estate_id = JSON.Admin_estate_id;
                    ProcessStartInfo start = new ProcessStartInfo();
                    // With shell execution off, FileName is started directly and CreateNoWindow
                    // takes effect.
                    start.UseShellExecute = false;
                    // Fixed order: admin_estate_id, file, pass_file, url, cn. Each one is quoted
                    // so that spaces or quotes in the values cannot shift the positions.
                    start.Arguments = QuoteArgument(admin_estate_id) + " " + QuoteArgument(file) + " " + QuoteArgument(pass_file) + " " + QuoteArgument(url) + " " + QuoteArgument(cn);   //estas se envian como parametros args[0], args[1]...
                    start.CreateNoWindow = true;
                    start.WindowStyle = ProcessWindowStyle.Hidden;
                    start.FileName = Program.ukcbox_exe;
                    // The process is not waited on, so the handler returns at once.
                    Process.Start(start);
                    break;
                case "net_agenda":
                        // Stored in Program before the form is looked up. An Agenda window that is
                        // already open is only focused and maximized here, not navigated.
                        Program.url_agenda = JSON.Url;
                        Form NewFormAgenda1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Agenda").SingleOrDefault();
                        if (NewFormAgenda1 != null)
                        {
                            // The as-cast yields null if the form named Agenda is of another type,
                            // and in that case nothing happens.
                            Agenda f = (Application.OpenForms["Agenda"]) as Agenda;
                            if (f != null)
                            {
                                f.Focus();
                                f.WindowState = FormWindowState.Maximized;
                            }
                        }
                        else
                        {
                            // Same open-or-focus pattern used below for Manual, Editor, Tickets,
                            // Mail and Web: create a centered form only when none with that Name
                            // is open.
                            Agenda NewFormAgenda2 = new Agenda();
                            NewFormAgenda2.StartPosition = FormStartPosition.CenterScreen;
                            NewFormAgenda2.Show();
                            NewFormAgenda2.Focus();
                        }
                        break;
                case "net_manual":
                        // Same pattern as net_agenda, applied to Manual.
                        Program.url_manual = JSON.Url;
                        Form NewFormManual1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Manual").SingleOrDefault();
                        if (NewFormManual1 != null)
                        {
                            Manual f = (Application.OpenForms["Manual"]) as Manual;
                            if (f != null)
                            {
                                f.Focus();
                                f.WindowState = FormWindowState.Maximized;
                            }
                        }
                        else
                        {
                            Manual NewFormManual2 = new Manual();
                            NewFormManual2.StartPosition = FormStartPosition.CenterScreen;
                            NewFormManual2.Show();
                            NewFormManual2.Focus();
                        }
                        break;
                case "net_editor":
                        // Same pattern as net_agenda, applied to Editor.
                        Program.url_editor = JSON.Url;
                        Form NewFormEditor1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Editor").SingleOrDefault();
                        if (NewFormEditor1 != null)
                        {
                            Editor f = (Application.OpenForms["Editor"]) as Editor;
                            if (f != null)
                            {
                                f.Focus();
                                f.WindowState = FormWindowState.Maximized;
                            }
                        }
                        else
                        {
                            Editor NewFormEditor2 = new Editor();
                            NewFormEditor2.StartPosition = FormStartPosition.CenterScreen;
                            NewFormEditor2.Show();
                            NewFormEditor2.Focus();
                        }
                        break;
                case "net_tickets":
                        // Same pattern as net_agenda, applied to Tickets.
                        Program.url_tickets = JSON.Url;
                        Form NewFormTickets1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Tickets").SingleOrDefault();
                        if (NewFormTickets1 != null)
                        {
                            Tickets f = (Application.OpenForms["Tickets"]) as Tickets;
                            if (f != null)
                            {
                                f.Focus();
                                f.WindowState = FormWindowState.Maximized;
                            }
                        }
                        else
                        {
                            Tickets NewFormTickets2 = new Tickets();
                            NewFormTickets2.StartPosition = FormStartPosition.CenterScreen;
                            NewFormTickets2.Show();
                            NewFormTickets2.Focus();
                        }
                        break;
                case "btndownload":
                        // The value is only written to the console.
                        string value = JSON.Value;
                        Console.WriteLine(value);
                        break;
                case "importar_comunidades":
                        // Program.import is set before the form is built. Every such message opens
                        // another Importar window, because no existing one is looked up.
                        Program.import = "comunidades";
                        Importar newW = new Importar();
                        newW.Show();
                        break;
                case "importar_proveedores":
                        Program.import = "proveedores";
                        Importar newW2 = new Importar();
                        newW2.Show();
                        break;
                case "net_find_certificado":
                        sn = JSON.Sn;
                        admin_estate_id = JSON.Admin_estate_id;
                        file = JSON.File;
                        pass_file = JSON.Pass_file;
                        id = JSON.Id;
                        alert = JSON.Alert;
                        // When alert is "si" the result is shown. Otherwise the certificate is
                        // still found or installed and the message is discarded.
                        if(alert == "si"){
                            MessageBox.Show(FindCertificadoBySerialNumber(sn, admin_estate_id, file, pass_file, id));
                        }else{
                            FindCertificadoBySerialNumber(sn, admin_estate_id, file, pass_file, id);
                        }
                        break;
                case "net_delete_certificado":
                        sn = JSON.Sn;
                        admin_estate_id = JSON.Admin_estate_id;
                        file = JSON.File;
                        pass_file = JSON.Pass_file;
                        id = JSON.Id;
                        // The result of the removal is always shown.
                        MessageBox.Show(DeleteCertificadoBySerialNumber(sn, admin_estate_id, file, pass_file, id));
                        break;
                case "importar_documentos":
                        // The community id is shared through Program. An open ImportarDocumentos
                        // is only focused, with no change to its window state.
                        Program.documents_community_id = JSON.documents_community_id;

                    Form NewFormImportarDocumentos1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "ImportarDocumentos").SingleOrDefault();
                    if (NewFormImportarDocumentos1 != null)
                    {
                        ImportarDocumentos f = (Application.OpenForms["ImportarDocumentos"]) as ImportarDocumentos;
                        if (f != null)
                        {
                            f.Focus();
                        }
                    }
                    else
                    {
                        ImportarDocumentos NewFormImportarDocumentos2 = new ImportarDocumentos();
                        NewFormImportarDocumentos2.Show();
                    }

                    break;
                case "exportar_documentos":
                        // Same as importar_documentos, applied to ExportarDocumentos.
                        Program.documents_community_id = JSON.documents_community_id;

                    Form NewFormExportarDocumentos1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "ExportarDocumentos").SingleOrDefault();
                    if (NewFormExportarDocumentos1 != null)
                    {
                        ExportarDocumentos f = (Application.OpenForms["ExportarDocumentos"]) as ExportarDocumentos;
                        if (f != null)
                        {
                            f.Focus();
                        }
                    }
                    else
                    {
                        ExportarDocumentos NewFormExportarDocumentos2 = new ExportarDocumentos();
                        NewFormExportarDocumentos2.Show();
                    }
                    break;
                case "net_certibox":
                    // Records this form's name in Program before CertiPc is opened or focused.
                    Program.form_prev_certipc = "FincasBox2";
                    Form NewFormCertipc1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "CertiPc").SingleOrDefault();
                    if (NewFormCertipc1 != null)
                    {
                        CertiPc f = (Application.OpenForms["CertiPc"]) as CertiPc;
                        if (f != null)
                        {
                            f.Focus();
                            // Restored to Normal rather than maximized. A newly created CertiPc is
                            // made TopMost instead.
                            f.WindowState = FormWindowState.Normal;
                        }
                    }
                    else
                    {
                        CertiPc NewFormCertipc2 = new CertiPc();
                        NewFormCertipc2.StartPosition = FormStartPosition.CenterScreen;
                        NewFormCertipc2.Show();
                        NewFormCertipc2.TopMost = true;
                    }
                    break;
                case "net_mail":
                        Program.url_mail = JSON.Url;
                        Form NewFormMail1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Mail").SingleOrDefault();
                        if (NewFormMail1 != null)
                        {
                            Mail f = (Application.OpenForms["Mail"]) as Mail;
                            if (f != null)
                            {
                                f.Focus();
                                f.WindowState = FormWindowState.Maximized;
                            }
                        }
                        else
                        {
                            Mail NewFormMail2 = new Mail();
                            NewFormMail2.StartPosition = FormStartPosition.CenterScreen;
                            NewFormMail2.Show();
                            NewFormMail2.Focus();
                        }
                        break;
                case "net_web":
                    Program.url_web = JSON.Url;
                    Form NewFormWeb1 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Web").SingleOrDefault();
                    if (NewFormWeb1 != null)
                    {
                        Web f = (Application.OpenForms["Web"]) as Web;
                        if (f != null)
                        {
                            f.Focus();
                            f.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Web NewFormWeb2 = new Web();
                        NewFormWeb2.StartPosition = FormStartPosition.CenterScreen;
                        NewFormWeb2.Show();
                        NewFormWeb2.Focus();
                    }
                    break;
                case "net_variables":
                    // Shows the session values held in Program, each on its own line.
                    MessageBox.Show("VARIABLES NET" + Environment.NewLine +
                     Environment.NewLine + "version: " + Program.version +
                     Environment.NewLine + "admin_estate_id: " + Program.admin_estate_id +
                    Environment.NewLine + "admin_estate_user_id: " + Program.admin_estate_user_id +
                    Environment.NewLine + "user_id: " + Program.user_id +
                    Environment.NewLine);
                    break;
            }
		}

        private void webView22_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)  {
			
            // The lookup by the Name "FincasBox2" set in InitializeComponent finds the first such
            // form. The title is rewritten on every navigation with the program and runtime
            // versions.
            FincasBox2 f = Application.OpenForms["FincasBox2"] as FincasBox2;
            if(f != null){
            f.Focus();
                f.Text = "FincasBox2 (" + Program.version + "). Runtime(" + Program.WebView2_Runtime_version + ")";
            }

            // The matches below compare the whole string exactly, so a different case, a missing
            // trailing slash or an added query string does not match.
            string uri = e.Uri.ToString();
            if(uri == "https://portal.example/usermgmt/Users/accessDenied"){
                // The denied page is not cancelled. Navigating to the logout address triggers this
                // handler again, and the logout match below then ends the session.
                webView22.Source = new Uri("https://portal.example/logout/");
            }
            if(uri == "https://net.community.example/"){
                // Each of these addresses ends the session and closes the window.
                salir_borrar_profile();
            }
            if (uri == "https://portal.example/logout/"){
                salir_borrar_profile();
            }

            if (uri == "https://site-es.example/login/"){
                salir_borrar_profile();
            }

            if (uri == "https://site-es.example/acceso_administradores/"){
                salir_borrar_profile();
            }

            if (uri == "https://site-es.example/"){
                salir_borrar_profile();
            }

            if (uri == "https://site.example/"){
                salir_borrar_profile();
            }
        }
        private void salir_borrar_profile(){
            try
            {
                Debug.WriteLine("estoy en salir_borrar_profile");

                // Both values are read before Dispose, because CoreWebView2 is no longer usable
                // afterwards.
                uint browserProcessId = webView22.CoreWebView2.BrowserProcessId;
                string userDataFolder = webView22.CoreWebView2.Environment.UserDataFolder;
                int millisegundos = 10;
                this.Cursor = Cursors.WaitCursor;
                // Disposing the control shuts down its browser process, which holds locks on files
                // in the profile folder.
                webView22.Dispose();

                // Polls every 10 ms until the process is gone or about 15 s have passed.
                // GetProcessById throws once the process has exited, which ends the loop through
                // the catch. The UI thread is blocked while it waits.
                while (true)
                {
                    try
                    {
                        if (Process.GetProcessById(Convert.ToInt32(browserProcessId)) == null || millisegundos >= 15000) { break; };
                    }
                    catch
                    {
                        break;
                    }
                    Thread.Sleep(10); millisegundos+=10;
                }
                // A recursive delete. If files are still locked it throws, and the outer catch
                // still closes the window.
                Directory.Delete(userDataFolder, true);
                
                // "si" lets FincasBox2_FormClosing allow the Close below without asking.
                Program.cierreDirectoFincasBox2 = "si"; 
                Program.userDataFolder2 = "";
                Close();
            }
            catch(Exception ex){
                // On any failure the window is still closed, and userDataFolder2 keeps its path.
                Program.cierreDirectoFincasBox2 = "si";
                Close();
            }

        }
		
		private void webView22_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }

        private void webView22_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            


            // Attached here because CoreWebView2 only exists once initialization has completed.
            webView22.CoreWebView2.DownloadStarting += new EventHandler<CoreWebView2DownloadStartingEventArgs>(CoreWebView2_DownloadStarting);

            webView22.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            // None hides no items, so the full PDF toolbar is shown.
            webView22.CoreWebView2.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.None;
            webView22.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView22.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView22.CoreWebView2.Settings.AreDevToolsEnabled = false;
        }

        /// <summary>
        /// Takes a deferral so WebView2 pauses the download, then posts the work to the UI context
        /// so the modal save dialog runs after this handler returns. Disposing the deferral at the
        /// end of the using block lets the download continue with whatever was decided.
        /// </summary>
        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs args)
        {
            // Para poder cancelar o cambiar por defecto la localización del fichero.
            CoreWebView2Deferral deferral = args.GetDeferral();
            // The event is raised on the UI thread, so Current is the WinForms context that owns
            // this form.
            SynchronizationContext.Current.Post((_) =>
            {
                using (deferral)
                {
                    Stream stream = null;
                    // Obtengo la carpeta de Descargas del sistema
                    string sFolderDownloads = KnownFolders.Downloads.Path;

                    SaveFileDialog saveFileDialog = new SaveFileDialog();

                    saveFileDialog.Filter = "All files (*.*)|*.*";
                    saveFileDialog.FilterIndex = 2;
                    saveFileDialog.RestoreDirectory = true;
                    saveFileDialog.InitialDirectory = sFolderDownloads;
                    
                    // Offers the name WebView2 proposed as the default.
                    string filename1 = Path.GetFileName(args.ResultFilePath);

                    saveFileDialog.FileName = filename1;
                    String ruta = "";
                    DialogResult result = saveFileDialog.ShowDialog();
                    // Process save file dialog box results   
                    
                    if (result == DialogResult.OK)
                    {
                        // Save document 
                        try
                        {
                            // Opening the chosen file creates it, or empties an existing one,
                            // which shows whether it can be written; it is closed at once so
                            // WebView2 can write the download there.
                            if ((stream = saveFileDialog.OpenFile()) != null)
                            {
                                ruta = Path.GetFullPath(saveFileDialog.FileName);
                                // Redirects the download to the chosen path.
                                args.ResultFilePath = ruta;
                                stream.Close();
                            }
                        }
                        catch
                        {
                            MessageBox.Show("No se puede realizar la descarga, el fichero " + ruta + " ya ha sido descargado anteriormente y está siendo bloqueado por otro programa," +
                               " cierre el programa que está utilizando este fichero o guárdelo con otro nombre, e intente de nuevo la descarga.");
                            // A file that cannot be opened cancels the download.
                            args.Cancel = true;

                        }
                    }
                    else
                    {
                        args.Cancel = true;
                        // Handled with Cancel suppresses the default download UI for this
                        // download.
                        args.Handled = true;
                    }
                }
            }, null);
        }

		/// <summary>
		/// Searches the current user's personal store for a certificate valid now with the serial
		/// sn. When none is found, indexing the empty result throws and the catch downloads and
		/// installs one. Errors raised inside the catch reach the caller.
		/// </summary>
		public string FindCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
		{
            X509CertificateCollection coleccion = null;

            X509Store store = new X509Store(StoreLocation.CurrentUser);
            // OpenExistingOnly opens the store for reading without creating it.
            store.Open(OpenFlags.OpenExistingOnly);

            X509Certificate2Collection certificados = store.Certificates;

            // The false means the chain is not validated; only the validity dates are checked
            // against the current time.
            X509Certificate2Collection certificados2 = certificados.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

            try
            {
                coleccion = certificados2.Find(X509FindType.FindBySerialNumber, sn, false);
                // Throws ArgumentOutOfRangeException when nothing matched, which is the
                // not-installed path.
                string certificado = coleccion[0].ToString();
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " ya está instalado en este equipo." +
                    Environment.NewLine + Environment.NewLine + certificado;
            }
            catch (Exception e1)
            {
                store.Close();
                string folder = Program.carpeta_certificados;
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // Keeps the download inside the certificates folder and throws on names that would
                // leave it.
                string rutaFichero = RutaDentroDeCarpeta(folder, file);

                WebClient wc = new WebClient();
                // Example: admin_estate_id 12 and file a.pfx fetch Program.url_tmp_cer2 followed
                // by 12_a.pfx.
                wc.DownloadFile(Program.url_tmp_cer2 + admin_estate_id + "_" + file, rutaFichero);

                // Loads the file with pass_file as its password. PersistKeySet keeps the private
                // key after this object is gone, so the stored certificate stays usable, and
                // Exportable allows the key to be exported later.
                X509Certificate2 cert = new X509Certificate2(rutaFichero, pass_file, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                X509Store store2 = new X509Store(StoreLocation.CurrentUser);
                store2.Open(OpenFlags.ReadWrite);
                store2.Add(cert);
                store2.Close();
                // Runs only after a successful import, so a wrong password leaves the file in
                // place.
                File.Delete(rutaFichero);
                return "Certificado " + id + " con Sn: " + sn + " se há instalado correctamente en este equipo";
            }
           
		}

        /// <summary>
        /// Resolves nombre under carpeta and throws unless the result lies strictly inside it.
        /// Example: carpeta C:\certs with ..\x.pfx resolves to C:\x.pfx, which fails the prefix
        /// check. An empty or null name resolves to the folder itself, which fails the length
        /// check.
        /// </summary>
        private static string RutaDentroDeCarpeta(string carpeta, string nombre)
        {
            string baseFull = Path.GetFullPath(carpeta);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling folder such as C:\certs2 from passing as
                // C:\certs.
                baseFull += Path.DirectorySeparatorChar;
            }
            // A rooted nombre makes Combine return it alone, and the prefix check below catches
            // it.
            string destino = Path.GetFullPath(Path.Combine(baseFull, nombre ?? ""));
            if (!destino.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) || destino.Length == baseFull.Length)
            {
                throw new ArgumentException("Nombre de fichero no válido: " + nombre);
            }
            return destino;
        }

        /// <summary>
        /// Removes the first certificate valid now whose serial matches sn from the current user's
        /// personal store. An empty match makes the indexing throw, which is reported as not
        /// installed.
        /// </summary>
        public string DeleteCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
        {
            
            X509Store store2 = new X509Store(StoreLocation.CurrentUser);
            store2.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed | OpenFlags.IncludeArchived);

            X509Certificate2Collection certificados2 = store2.Certificates;

            X509Certificate2Collection certificados3 = certificados2.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

            try
            {
                X509Certificate2Collection certificado_a_borrar = certificados3.Find(X509FindType.FindBySerialNumber, sn, false);
                // Only the first match is removed.
                store2.Remove(certificado_a_borrar[0]);
                store2.Close();
                return "Certificado " + id + " con Sn: " + sn + " se ha desinstalado de este equipo.";
            }
            catch (Exception e2)
            {
                store2.Close();
                return "Certificado " + id + " con Sn: " + sn + " no está instalado en este equipo";
            }

        }

        private void FincasBox2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only checked while the value is "no"; once salir_borrar_profile sets "si", every
            // close proceeds.
            if(Program.cierreDirectoFincasBox2 == "no")
            { 
                if (e.CloseReason == CloseReason.UserClosing)
                {
                DialogResult result = MessageBox.Show("¿Está seguro de salir?", "Cerrar BoxFirma2", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        // Even after Yes, this close is cancelled. With internet the script clicks
                        // the page's #btnCerrarNet element through jQuery. Otherwise
                        // salir_borrar_profile cleans up and closes again.
                        e.Cancel = true;
                        if (Program.internet == true)
                        {
                            webView22.CoreWebView2.ExecuteScriptAsync("$('#btnCerrarNet').click()");
                        }
                        else
                        {
                            salir_borrar_profile();
                        }
                    }
                    else
                    {
                        // No keeps the window open.
                        e.Cancel = true;
                    }
                }
                else if (e.CloseReason != CloseReason.ApplicationExitCall && e.CloseReason != CloseReason.WindowsShutDown)
                {
                    // Any other close reason, except an application exit call or a Windows
                    // shutdown, is vetoed.
                    e.Cancel = true;
                }
            }


        }

		private void FincasBox2_FormClosed(object sender, FormClosedEventArgs e)
        {
            Debug.WriteLine("estoy en closed");
            // Disposing a control that is already disposed has no further effect. Sleep then holds
            // the UI thread for one second.
            webView22.Dispose();
            Thread.Sleep(1000);
            
        }

        protected override void Dispose(bool disposing)
        {
            // Releases designer components; the base call disposes child controls, webView22 among
            // them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the static webView22 and wires every handler. The Name "FincasBox2" is what the
        /// OpenForms lookups use, and a null CreationProperties leaves the environment to
        /// InitAsync.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FincasBox2));
            webView22 = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(webView22)).BeginInit();
            this.SuspendLayout();
            // 
            // webView22
            // 
            webView22.AllowExternalDrop = true;
            webView22.CreationProperties = null;
            webView22.DefaultBackgroundColor = System.Drawing.Color.White;
            webView22.Dock = System.Windows.Forms.DockStyle.Fill;
            webView22.Location = new System.Drawing.Point(0, 0);
            webView22.Name = "webView22";
            webView22.Size = new System.Drawing.Size(800, 450);
            webView22.TabIndex = 0;
            webView22.ZoomFactor = 1D;
            webView22.CoreWebView2InitializationCompleted += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs>(this.webView22_CoreWebView2InitializationCompleted);
            webView22.NavigationStarting += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.webView22_NavigationStarting);
            webView22.WebMessageReceived += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs>(this.WebView22_WebMessageReceived);
            webView22.SourceChanged += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs>(this.webView22_SourceChanged);
            webView22.KeyDown += new System.Windows.Forms.KeyEventHandler(this.webView22_KeyDown);
            // 
            // FincasBox2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(webView22);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FincasBox2";
            this.Text = "FincasBox2";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FincasBox2_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FincasBox2_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(webView22)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
