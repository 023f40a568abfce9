/*
 * Hosts a WebView2 browser that signs into a web portal and links the page's scripts to the
 * desktop. The constructor builds the controls, and InitAsync then checks for the runtime,
 * installing it if needed. It creates an environment whose user-data folder is new for every run,
 * and then navigates. Messages posted by the page are sent by key to handlers that open or focus
 * other forms, install or remove certificates in the current-user store, or start a helper
 * program. Reaching certain addresses, or closing the form, disposes the browsers, waits for their
 * processes to end, deletes their profile folders and exits. Shared values pass through static
 * fields of Program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.Net;
using RestSharp;
using Syroot.Windows.IO;
using Newtonsoft.Json;

namespace FincasBox
{
    /// <summary>
    /// Main window. The system menu items and the Ctrl shortcuts lead to the same actions: browser2
    /// and toggling the download dialog.
    /// </summary>
    public class FincasBox : Form
    {
        #region "Atributos DLL"
        /// <summary>
        /// Used only in WndProc, to restore this window and bring it to the front when the
        /// registered message arrives.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// With bRevert false this returns a handle to the window menu, which can then be changed.
        /// OnHandleCreated adds its items through this handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        /// <summary>
        /// Windows sends this message when an item of the window menu is chosen. WndProc compares
        /// its WParam with the item ids below.
        /// </summary>
        const int WM_SYSCOMMAND = 0x112;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool AppendMenu(IntPtr hMenu, Int32 uFlags, Int32 uIDNewItem, string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InsertMenu(IntPtr hMenu, Int32 uPosition, Int32 uFlags, Int32 uIDNewItem, string lpNewItem);
        /// <summary>
        /// AppendMenu flags: MF_STRING adds a text item and MF_SEPARATOR adds a divider line.
        /// </summary>
        const int MF_STRING = 0x00000000;
        const int MF_SEPARATOR = 0x00000800;
        /// <summary>
        /// Command ids given to AppendMenu and matched against WParam in WndProc. The two must
        /// differ, or one menu item would run the other's action.
        /// </summary>
        private int SYSMENU_INSTANCIA = 1;
        private int SYSMENU_DESCARGAS = 2;
        #endregion

        #region "Inicializar webview2" 

        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        /// <summary>
        /// Static and assigned in InitializeComponent. Every handler in this class reaches the
        /// browser control through this field.
        /// </summary>
        public static WebView2 webView21;

        /// <summary>
        /// InitializeComponent has to run first, because InitAsync uses webView21. InitAsync is
        /// async void, so the constructor returns before the browser environment is ready.
        /// </summary>
        public FincasBox()
        {
            InitializeComponent();

            InitAsync();

        }

        /// <summary>
        /// Ensures a WebView2 runtime exists, builds a private environment for this run, binds the
        /// control to it and only then loads the login page.
        /// </summary>
        private async void InitAsync()
        {
            //comprobar si existe runtime webview2
            string WebView2_Runtime_version_instalada = null;

            // GetAvailableBrowserVersionString throws WebView2RuntimeNotFoundException when no
            // runtime is installed. The catch leaves the version null, and null is the sign that
            // the runtime is absent.
            try
            {
                WebView2_Runtime_version_instalada = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (WebView2RuntimeNotFoundException)
            {
            }

            if (WebView2_Runtime_version_instalada == null)
            {
                // Runs the setup program kept next to the executable with /install. It blocks the
                // UI thread until setup ends, and the runtime is then checked again.
                Process.Start(Application.StartupPath + "\\MicrosoftEdgeWebview2Setup.exe", " /install").WaitForExit();

                try
                {
                    WebView2_Runtime_version_instalada = CoreWebView2Environment.GetAvailableBrowserVersionString();
                }
                catch (WebView2RuntimeNotFoundException)
                {
                }

                if (WebView2_Runtime_version_instalada == null)
                {
                    // Reached only when the runtime is still absent after the installer has run.
                    MessageBox.Show("WebView2 no instalado en este Pc, no se puede iniciar FincasBox.");
                    Application.Exit();
                }
            }
            Console.WriteLine("WebView2 Runtime está ya instalado en este equipo con la versión: " + WebView2_Runtime_version_instalada);

            // Every run gets a new GUID-named folder under profiles_temp, so cookies and storage
            // from earlier sessions are never reused. The exit paths delete this folder.
            string folder21 = Guid.NewGuid().ToString();
            Program.userDataFolder1 = Path.Combine(Application.StartupPath + "\\profiles_temp\\",  folder21);

            string webView2_exe = null;
            // The fourth argument, false, turns off single sign-on with the OS primary account.
            // The extra argument set next makes the browser connect directly, without a proxy.
            var options = new CoreWebView2EnvironmentOptions(null, null, null, false);
            options.AdditionalBrowserArguments = "--no-proxy-server";
            // A null browser folder makes the environment use the installed runtime found above.
            var env = await CoreWebView2Environment.CreateAsync(webView2_exe, Program.userDataFolder1, options);
            try
            {
                // Binding the control to this environment raises
                // CoreWebView2InitializationCompleted, so the settings and the download hook are
                // in place before the navigation below.
                await webView21.EnsureCoreWebView2Async(env);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Application.Exit();
                return;
            }

            Console.WriteLine("userDataFolder1: " + Program.userDataFolder1);
            // Kept in Program so that NavigationStarting can show it in the window title.
            Program.WebView2_Runtime_version = webView21.CoreWebView2.Environment.BrowserVersionString;
            Console.WriteLine("WebView2 Runtime version que se vá a instalar: " + Program.WebView2_Runtime_version);

            // Navegar una vez iniciado con su entorno: asignar Source antes lo iniciaría con el de por defecto.
            string postString = "?" + Program.postString;
            // Program.postString is sent as the query string. For example, "a=1&b=2" makes the
            // address end in "LoginGet?a=1&b=2".
            webView21.Source = new System.Uri("https://portal.example/net/LoginGet" + postString, System.UriKind.Absolute);
        }

        /// <summary>
        /// Runs once the control has a CoreWebView2. It routes downloads through
        /// CoreWebView2_DownloadStarting and turns off the context menu, zoom, status bar and dev
        /// tools. HiddenPdfToolbarItems None keeps every PDF toolbar button visible.
        /// </summary>
        private void webView21_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            //Descargar 
            #region "Descargar", WebView2
            webView21.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
            #endregion

            #region "Opciones", WebView2
            webView21.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView21.CoreWebView2.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.None;
            webView21.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView21.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView21.CoreWebView2.Settings.AreDevToolsEnabled = false;
            #endregion

        }

        /// <summary>
        /// Lets the user pick where each download is saved. The deferral holds the download while
        /// the dialog is open. The work is posted to the UI synchronization context, so the dialog
        /// is not shown inside the event call itself. Disposing the deferral at the end of the
        /// using block lets the download go on to the chosen path, or stop if it was cancelled.
        /// </summary>
        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs args)
        {
            //Descargar ficheros: pdf, csv, xls...
            CoreWebView2Deferral deferral = args.GetDeferral();
            System.Threading.SynchronizationContext.Current.Post((_) =>
            {
                using (deferral)
                {

                    Stream myStream;
                    // Syroot's KnownFolders gives the user's Downloads folder, which is used as
                    // the dialog's starting directory.
                    String initialpath = KnownFolders.Downloads.Path;
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                    saveFileDialog1.Filter = "All files (*.*)|*.*";
                    saveFileDialog1.FilterIndex = 2;
                    saveFileDialog1.RestoreDirectory = true;
                    saveFileDialog1.InitialDirectory = initialpath;
                    // Offers the file name that WebView2 proposed for the download.
                    string fichero = Path.GetFileName(args.ResultFilePath);
                    saveFileDialog1.FileName = fichero;
                    String dirarchivo = "";
                    DialogResult dr = saveFileDialog1.ShowDialog();
                    if (dr == DialogResult.OK)
                    {
                        try
                        {
                            // Opening the chosen file checks that it can be written. If another
                            // program holds it locked, OpenFile throws and the catch cancels the
                            // download. The stream is closed at once so that WebView2 can write
                            // the file itself.
                            if ((myStream = saveFileDialog1.OpenFile()) != null)
                            {
                                dirarchivo = Path.GetFullPath(saveFileDialog1.FileName);
                                // Sends the download to the full path the user chose rather than
                                // the proposed one.
                                args.ResultFilePath = dirarchivo;
                                myStream.Close();
                            }
                        }
                        catch
                        {
                            MessageBox.Show("No se puede realizar la descarga, el fichero " + dirarchivo + " ya ha sido descargado anteriormente y está siendo bloqueado por otro programa, cierre el programa que está utilizando este fichero o guárdelo con otro nombre, e intente de nuevo la descarga.");
                            // Only Cancel is set here, so the download is stopped but the default
                            // download UI is not suppressed.
                            args.Cancel = true;
                        }
                    }
                    else
                    {
                        // When the dialog is dismissed, the download is stopped. Handled true also
                        // keeps the default download dialog from showing.
                        args.Cancel = true;
                        args.Handled = true;
                    }
                }
            }, null);
        }

        #endregion

        #region "Metodos de Form"

        /// <summary>
        /// Adds a separator and two items to the window menu once the window handle exists. base
        /// must run first, or Handle would not yet be valid. The ids given here are the ones
        /// WndProc looks for.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            var hMenu = GetSystemMenu(this.Handle, false);

            AppendMenu(hMenu, MF_SEPARATOR, 0, string.Empty);
            AppendMenu(hMenu, MF_STRING, SYSMENU_INSTANCIA, "&FincasBox2 (Ctrl+2)");
            AppendMenu(hMenu, MF_STRING, SYSMENU_DESCARGAS, "&Descargas (Ctrl+J)");

        }


        /// <summary>
        /// ModifierKeys must equal Control exactly, so Ctrl+Shift+2 or Ctrl+Alt+J do nothing.
        /// Ctrl+2 opens or focuses the second browser. Ctrl+J toggles WebView2's built-in download
        /// list.
        /// </summary>
        private void webView21_KeyDown(object sender, KeyEventArgs e)
        {
            if (ModifierKeys == Keys.Control)
            {
                //Ctrl+2
                if (e.KeyCode == Keys.D2)
                {
                    browser2();
                }

                //Ctrl+J
                if (e.KeyCode == Keys.J)
                {
                    if (webView21.CoreWebView2.IsDefaultDownloadDialogOpen)
                    {
                        webView21.CoreWebView2.CloseDefaultDownloadDialog();
                    }
                    else
                    {
                        webView21.CoreWebView2.OpenDefaultDownloadDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one FincasBox2 window by finding an open form by Name. An existing one is
        /// focused and shown; otherwise a new one is created.
        /// </summary>
        private void browser2()
        {
            var openforms = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "FincasBox2").SingleOrDefault();

            if (openforms != null)
            {
                Form oForm = Application.OpenForms["FincasBox2"];
                if (oForm != null)
                {
                    oForm.Focus();
                    oForm.Show();
                }
            }
            else
            {
                FincasBox2 formFincasBox2 = new FincasBox2();
                formFincasBox2.Show();
            }

        }

        /// <summary>
        /// The id returned by Program.RegisterWindowMessage for "WM_MI_MENSAJE" marks a request to
        /// show this window and bring it forward; that message is not passed to base. All other
        /// messages go to base.WndProc first and are then checked for this form's window menu
        /// commands.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            int tmsg = Program.RegisterWindowMessage("WM_MI_MENSAJE");
            if (m.Msg == tmsg)
            {
                // Passes 1 as the show command, then makes the window the foreground window.
                ShowWindow(Handle, 1);
                SetForegroundWindow(Handle);
                FincasBox f = Application.OpenForms["FincasBox"] as FincasBox;
                if (f != null)
                {
                    f.Focus();
                }
            }
            else
                base.WndProc(ref m);


            // A window menu choice arrives as WM_SYSCOMMAND with WParam equal to the id given to
            // AppendMenu. Here it runs the same action as Ctrl+2.
            if (m.Msg == WM_SYSCOMMAND && (int)m.WParam == SYSMENU_INSTANCIA)
            {
                browser2();
            }

            // Same toggle as Ctrl+J: it closes the download list if it is open and opens it
            // otherwise.
            if (m.Msg == WM_SYSCOMMAND && (int)m.WParam == SYSMENU_DESCARGAS)
            {
                if (webView21.CoreWebView2.IsDefaultDownloadDialogOpen)
                {
                    webView21.CoreWebView2.CloseDefaultDownloadDialog();
                }
                else
                {
                    webView21.CoreWebView2.OpenDefaultDownloadDialog();
                }
            }

        }

        /// <summary>
        /// Runs only when Program.ukcbox_exe is absent. It downloads the installer from
        /// Program.url_install_ukcbox, runs it, blocks until it exits, and then deletes the
        /// installer file.
        /// </summary>
        private void installUkcbox()
        {
            if (!System.IO.File.Exists(Program.ukcbox_exe))
            {
                WebClient webClient = new WebClient();
                //Remote Url and Local File name
                webClient.DownloadFile(Program.url_install_ukcbox, Program.ukcbox_instalador);

                if (System.IO.File.Exists(Program.ukcbox_instalador))
                {
                    Process.Start(Program.ukcbox_instalador).WaitForExit();
                    System.IO.File.Delete(Program.ukcbox_instalador);
                }
            }
        }

        /// <summary>
        /// Wraps a value in double quotes by Windows command-line rules, so each value arrives as
        /// one argument. Backslashes before a quote are doubled and the quote is escaped. Trailing
        /// backslashes are doubled so they cannot escape the closing quote. null becomes "". For
        /// example, a"b becomes "a\"b" and C:\d\ becomes "C:\d\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? "", @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }


        #endregion

        #region Recibir_InfoDesdeWebview2

        /// <summary>
        /// Shape of the JSON the page posts. Json.NET fills the fields by name. key picks the
        /// action, and each action reads only the fields it needs; any absent field stays null.
        /// </summary>
        public struct JsonObject
        {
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

        /// <summary>
        /// Handles page messages only when Program.EsDelPortal accepts their source.
        /// WebMessageAsJson must hold an object carrying key, and a key not listed below is
        /// ignored.
        /// </summary>
        private void WebView21_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (!Program.EsDelPortal(e.Source)) return;
            JsonObject JSON = JsonConvert.DeserializeObject<JsonObject>(e.WebMessageAsJson);

            Debug.WriteLine(JSON.key);

            string sn = "";
            string cn = "";
            string url = "";
            string admin_estate_id = "";
            string file = "";
            string pass_file = "";
            string id = "";
            string alert = "";

            switch (JSON.key)
            {
                // Opens the link with the system's default handler, but only for absolute http or
                // https addresses; anything else is dropped.
                case "btnUrl":
                    Uri enlace;
                    if (Uri.TryCreate(JSON.Url, UriKind.Absolute, out enlace) &&
                        (enlace.Scheme == Uri.UriSchemeHttp || enlace.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(enlace.AbsoluteUri);
                    }
                    break;

                // Records this form as the one CertiPc came from. It then focuses and restores an
                // open CertiPc, or creates a centered one and sets it topmost after showing it.
                case "net_certibox":
                    Program.form_prev_certipc = "FincasBox";
                    var openforms = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "CertiPc").SingleOrDefault();
                    if (openforms != null)
                    {
                        CertiPc oForm = Application.OpenForms["CertiPc"] as CertiPc;
                        if (oForm != null)
                        {
                            oForm.Focus();
                            oForm.WindowState = FormWindowState.Normal;
                        }
                    }
                    else
                    {
                        var CertiPc = new CertiPc();
                        CertiPc.StartPosition = FormStartPosition.CenterScreen;
                        CertiPc.Show();
                        CertiPc.TopMost = true;
                    }
                    break;

                // Stores the message's URL in Program first, then focuses and maximizes an open
                // Tickets form, or creates one. Mail, Web, Editor, Agenda and Manual below follow
                // the same steps with their own Program field.
                case "net_tickets":
                    Program.url_tickets = JSON.Url;
                    var openforms3 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Tickets").SingleOrDefault();
                    if (openforms3 != null)
                    {
                        Tickets oForm3 = Application.OpenForms["Tickets"] as Tickets;
                        if (oForm3 != null)
                        {
                            oForm3.Focus();
                            oForm3.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        var frmTickets = new Tickets();
                        frmTickets.StartPosition = FormStartPosition.CenterScreen;
                        frmTickets.Show();
                        frmTickets.Focus();
                    }
                    break;


                case "net_mail":

                    Program.url_mail = JSON.Url;
                    var openforms8 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Mail").SingleOrDefault();
                    if (openforms8 != null)
                    {
                        Mail oForm8 = Application.OpenForms["Mail"] as Mail;
                        if (oForm8 != null)
                        {
                            oForm8.Focus();
                            oForm8.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        var frmMail = new Mail();
                        frmMail.StartPosition = FormStartPosition.CenterScreen;
                        frmMail.Show();
                        frmMail.Focus();
                    }
                    break;

                case "net_web":

                    Program.url_web = JSON.Url;
                    var openforms7 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Web").SingleOrDefault();
                    if (openforms7 != null)
                    {
                        Web oForm7 = Application.OpenForms["Web"] as Web;
                        if (oForm7 != null)
                        {
                            oForm7.Focus();
                            oForm7.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        var frmWeb = new Web();
                        frmWeb.StartPosition = FormStartPosition.CenterScreen;
                        frmWeb.Show();
                        frmWeb.Focus();
                    }
                    break;

                // The certificate is looked up, or installed when not found, in both branches.
                // alert "si" only decides whether the resulting text is shown.
                case "net_find_certificado":
                    sn = JSON.Sn;
                    admin_estate_id = JSON.Admin_estate_id;
                    file = JSON.File;
                    pass_file = JSON.Pass_file;
                    id = JSON.Id;
                    alert = JSON.Alert;
                    if (alert == "si")
                    {
                        MessageBox.Show(FindCertificadoBySerialNumber(sn, admin_estate_id, file, pass_file, id));
                    }
                    else
                    {
                        FindCertificadoBySerialNumber(sn, admin_estate_id, file, pass_file, id);
                    }

                    break;

                // Removes the certificate and always shows the result text.
                case "net_delete_certificado":
                    sn = JSON.Sn;
                    admin_estate_id = JSON.Admin_estate_id;
                    file = JSON.File;
                    pass_file = JSON.Pass_file;
                    id = JSON.Id;
                    MessageBox.Show(DeleteCertificadoBySerialNumber(sn, admin_estate_id, file, pass_file, id));
                    break;

                case "net_editor":
                    Program.url_editor = JSON.Url;
                    var openforms4 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Editor").SingleOrDefault();
                    if (openforms4 != null)
                    {
                        Editor oForm4 = Application.OpenForms["Editor"] as Editor;
                        if (oForm4 != null)
                        {
                            oForm4.Focus();
                            oForm4.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        Editor frmEditor = new Editor();
                        frmEditor.StartPosition = FormStartPosition.CenterScreen;
                        frmEditor.Show();
                        frmEditor.Focus();
                    }
                    break;

                // Installs the helper if needed and then starts it hidden, without waiting. It
                // gets five quoted arguments in this order: admin_estate_id, file, pass_file, url,
                // cn. UseShellExecute false is needed for CreateNoWindow to apply.
                case "net_ukcbox":
                    installUkcbox();
                    file = JSON.File;
                    pass_file = JSON.Pass_file;
                    url = JSON.Url;
                    cn = JSON.Cn;
                    admin_estate_id = JSON.Admin_estate_id;

                    ProcessStartInfo proc21 = new ProcessStartInfo();
                    proc21.UseShellExecute = false;
                    proc21.Arguments = QuoteArgument(admin_estate_id) + " " + QuoteArgument(file) + " " + QuoteArgument(pass_file) + " " + QuoteArgument(url) + " " + QuoteArgument(cn);
                    proc21.CreateNoWindow = true;
                    proc21.WindowStyle = ProcessWindowStyle.Hidden;
                    proc21.FileName = Program.ukcbox_exe;
                    Process.Start(proc21);
                    break;

                case "net_agenda":
                    Program.url_agenda = JSON.Url;
                    var openforms6 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Agenda").SingleOrDefault();
                    if (openforms6 != null)
                    {
                        Agenda oForm6 = Application.OpenForms["Agenda"] as Agenda;
                        if (oForm6 != null)
                        {
                            oForm6.Focus();
                            oForm6.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        var frmAgenda = new Agenda();
                        frmAgenda.StartPosition = FormStartPosition.CenterScreen;
                        frmAgenda.Show();
                        frmAgenda.Focus();
                    }
                    break;


                case "net_manual":
                    Program.url_manual = JSON.Url;
                    var openforms2 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "Manual").SingleOrDefault();
                    if (openforms2 != null)
                    {
                        Manual oForm = Application.OpenForms["Manual"] as Manual;
                        if (oForm != null)
                        {
                            oForm.Focus();
                            oForm.WindowState = FormWindowState.Maximized;
                        }
                    }
                    else
                    {
                        var frmManual = new Manual();
                        frmManual.StartPosition = FormStartPosition.CenterScreen;
                        frmManual.Show();
                        frmManual.Focus();
                    }
                    break;

                // Program.import tells the new Importar window what to import. Unlike the other
                // cases, each message opens a new window.
                case "importar_comunidades":
                    Program.import = "comunidades";
                    Importar import = new Importar();
                    import.Show();
                    break;

                case "importar_proveedores":
                    Program.import = "proveedores";
                    Importar import2 = new Importar();
                    import2.Show();
                    break;

                // The community id is stored before an existing ImportarDocumentos is focused or a
                // new one is shown.
                case "importar_documentos":


                    Program.documents_community_id = JSON.documents_community_id;
                    var openforms9 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "ImportarDocumentos").SingleOrDefault();
                    if (openforms9 != null)
                    {
                        ImportarDocumentos oForm9 = Application.OpenForms["ImportarDocumentos"] as ImportarDocumentos;
                        if (oForm9 != null)
                        {
                            oForm9.Focus();
                        }
                    }
                    else
                    {
                        ImportarDocumentos frmimportdoc = new ImportarDocumentos();
                        frmimportdoc.Show();
                    }
                    break;

                case "exportar_documentos":

                    Program.documents_community_id = JSON.documents_community_id;
                    var openforms10 = Application.OpenForms.OfType<Form>().Where(pre => pre.Name == "ExportarDocumentos").SingleOrDefault();
                    if (openforms10 != null)
                    {
                        ExportarDocumentos oForm10 = Application.OpenForms["ExportarDocumentos"] as ExportarDocumentos;
                        if (oForm10 != null)
                        {
                            oForm10.Focus();
                        }
                    }
                    else
                    {
                        ExportarDocumentos expdocs = new ExportarDocumentos();
                        expdocs.Show();
                    }

                    break;

                // Shows the app version and the current ids held in Program.
                case "net_variables":

                    MessageBox.Show("VARIABLES NET" + Environment.NewLine + 
                                    Environment.NewLine + 
                                    "version: " + Program.version + Environment.NewLine + 
                                    "admin_estate_id: " + Program.admin_estate_id + Environment.NewLine +
                                    "admin_estate_user_id: " + Program.admin_estate_user_id + Environment.NewLine +
                                    "user_id: " + Program.user_id + Environment.NewLine);
                    break;

            }
        }


        #endregion

        #region "Navegar"

            /// <summary>
            /// On every navigation it first refreshes the title with the app and runtime versions.
            /// It then compares the full address with fixed addresses by exact string match, so a
            /// different trailing slash or an added query string does not match. The access-denied
            /// page is redirected to logout, which raises this handler again and so reaches the
            /// cleanup. The other matches clean up and exit at once.
            /// </summary>
            private void webView21_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {

            //Customizar title window form con version app y runtime webview2
            FincasBox oForm1 = Application.OpenForms["FincasBox"] as FincasBox;
            if (oForm1 != null)
            {
                oForm1.Focus();
                oForm1.Text = "FincasBox (" + Program.version + "). Runtime(" + Program.WebView2_Runtime_version + ")";
            }



            var url = e.Uri.ToString();

            if (url == "https://portal.example/usermgmt/Users/accessDenied")
            {
                Debug.WriteLine("Error de permisos.");
                webView21.Source = new System.Uri("https://portal.example/logout/", System.UriKind.Absolute);
            }

            if (url == "https://community.example/")
            {
                Debug.WriteLine("estoy en community.example");
                salir_borrar_profile();
            }

            if (url == "https://portal.example/logout/")
            {
                Debug.WriteLine("estoy en logout");
                salir_borrar_profile();
            }

            if (url == "https://landing.example/login/")
            {
                Debug.WriteLine("estoy en login");
                salir_borrar_profile();
            }
            if (url == "https://landing.example/acceso_administradores/" )
            {
               
                salir_borrar_profile();
            }
            if (url == "https://landing.example/")
            {
                Debug.WriteLine("estoy en landing.example");
                salir_borrar_profile();
            }

            if (url == "https://homepage.example/")
            {
                Debug.WriteLine("estoy en homepage.example");
                salir_borrar_profile();
            }
        }

        /// <summary>
        /// Closes the second browser first when Program.userDataFolder2 is set, then shuts down
        /// this browser, deletes its profile folder and exits. Any failure still ends in
        /// Application.Exit.
        /// </summary>
        private void salir_borrar_profile()
        {
            if(Program.userDataFolder2 != "")
            {
                salir_borrar_profile2();
            }
       
            Debug.WriteLine("estoy en salir_borrar_profile");
            try
            {
                // The process id and folder are read before Dispose, because CoreWebView2 can no
                // longer be used after it.
                uint procesoId = webView21.CoreWebView2.BrowserProcessId;
                string carpetaUserdata = webView21.CoreWebView2.Environment.UserDataFolder;
                int millisegundos = 10;
                this.Cursor = Cursors.WaitCursor;
                webView21.Dispose();
                try
                {
                    // Polls every 10 ms while the browser process is alive. The folder stays
                    // locked until the process ends. GetProcessById throws once the process is
                    // gone, and the empty catch then ends the wait. Counting from 10 to 15000
                    // allows 1499 sleeps, about 15 seconds, and the UI thread is blocked
                    // throughout.
                    while (Process.GetProcessById(Convert.ToInt32(procesoId)) != null && millisegundos < 15000)
                    {
                        System.Threading.Thread.Sleep(10);
                        millisegundos += 10;
                    }
                }
                catch
                {

                }
                Directory.Delete(carpetaUserdata, true);
                Application.Exit();
            }
            catch
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Same shutdown for FincasBox2.webView22, without exiting. Program.cierreDirectoFincasBox2
        /// is set to "si" only after the folder is deleted. Failures are swallowed so that the main
        /// cleanup still runs.
        /// </summary>
        private void salir_borrar_profile2()
        {
            Debug.WriteLine("estoy en salir_borrar_profile2");
            try
            {
                uint procesoId2 = FincasBox2.webView22.CoreWebView2.BrowserProcessId;
                string carpetaUserdata2 = FincasBox2.webView22.CoreWebView2.Environment.UserDataFolder;
                int millisegundos2 = 10;
                this.Cursor = Cursors.WaitCursor;
                FincasBox2.webView22.Dispose();

                try
                {
                    while (Process.GetProcessById(Convert.ToInt32(procesoId2)) != null && millisegundos2 < 15000)
                    {
                        System.Threading.Thread.Sleep(10);
                        millisegundos2 += 10;
                    }
                }
                catch
                {

                }

                Directory.Delete(carpetaUserdata2, true);
                Program.cierreDirectoFincasBox2 = "si";
            }
            catch (Exception)
            {
            }
        }

        private void webView21_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }
        #endregion

        private void FincasBox_Load(object sender, EventArgs e)
        {
            Console.WriteLine("LOADDDDDD" + Environment.NewLine);
        }


        /// <summary>
        /// A user close asks for confirmation, but the close is cancelled either way. On Yes with
        /// Program.internet set, it clicks #btnCerrarNet in the page through jQuery, so the page's
        /// logout navigation triggers the cleanup; offline, it cleans up directly. Closes for any
        /// other reason, apart from Application.Exit or Windows shutdown, are also cancelled.
        /// </summary>
        private void FincasBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                DialogResult result = MessageBox.Show("¿Está seguro de salir?", "Cerrar FincasBox", MessageBoxButtons.YesNo);

                if (result == DialogResult.Yes)
                {
                    e.Cancel = true;
                        
                    //run script localstorage borrar
                    if (Program.internet == true) {
                        webView21.CoreWebView2.ExecuteScriptAsync("$('#btnCerrarNet').click()");
                    }
                    else
                    {
                        salir_borrar_profile();
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else if (e.CloseReason != CloseReason.ApplicationExitCall && e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Any close that got past FormClosing runs the same cleanup.
        /// </summary>
        private void FincasBox_FormClosed(object sender, FormClosedEventArgs e)
        {
            Debug.WriteLine("estoy en closed");
            salir_borrar_profile();
        }

        /// <summary>
        /// Looks in the current user's personal store for a certificate that is valid now and has
        /// the given serial number. If none is found, collection[0] throws and the catch installs
        /// the certificate from a downloaded PFX file. Either way it returns a message for the
        /// user.
        /// </summary>
        public string FindCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
        {
            X509CertificateCollection collection = null;

            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);

            X509Certificate2Collection fcollection = store.Certificates;
            X509Certificate2Collection scollection = fcollection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

            try
            {
                // The serial number is matched as the hex string stored in the certificate.
                collection = scollection.Find(X509FindType.FindBySerialNumber, sn, false);
                string cert = collection[0].ToString();
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " ya está instalado en este equipo." + Environment.NewLine + Environment.NewLine + cert;
            }
            catch (Exception)
            {

                store.Close();

                // Paths are built by plain concatenation, so Program.carpeta_certificados has to
                // end with a directory separator.
                string local_carpeta_cert_pfx = Program.carpeta_certificados;

                if (!Directory.Exists(local_carpeta_cert_pfx))
                {
                    Directory.CreateDirectory(local_carpeta_cert_pfx);
                }

                WebClient webClient = new WebClient();
                //Remote Url and Local File name
                webClient.DownloadFile(Program.url_tmp_cer + admin_estate_id + "_" + file, local_carpeta_cert_pfx + file);


                // PersistKeySet keeps the private key after this object is gone, so the
                // certificate stays usable from the store. Exportable lets that key be exported
                // later.
                X509Certificate2 certificado2 = new X509Certificate2(local_carpeta_cert_pfx + file, pass_file, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                X509Store store2 = new X509Store(StoreLocation.CurrentUser);
                store2.Open(OpenFlags.ReadWrite);
                store2.Add(certificado2);
                store2.Close();
                // The downloaded PFX is deleted once its contents are in the store.
                System.IO.File.Delete(local_carpeta_cert_pfx + file);

                return "Certificado " + id + " con Sn: " + sn + " se há instalado correctamente en este equipo";
            }
        }

        /// <summary>
        /// Removes the first certificate that is valid now and matches the serial number from the
        /// current user's personal store. Expired matches are not found. Any exception, including
        /// no match, returns the "not installed" message.
        /// </summary>
        public string DeleteCertificadoBySerialNumber(string sn, string admin_estate_id, string file, string pass_file, string id)
        {
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed | OpenFlags.IncludeArchived);
            X509Certificate2Collection fcollection = store.Certificates;
            X509Certificate2Collection scollection = fcollection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

            try
            {
                X509Certificate2Collection collection = scollection.Find(X509FindType.FindBySerialNumber, sn, false);
                store.Remove(collection[0]);
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " se ha desinstalado de este equipo.";
            }
            catch (Exception)
            {
                store.Close();
                return "Certificado " + id + " con Sn: " + sn + " no está instalado en este equipo";
            }
        }

        #region "Diseño"

        /// <summary>
        /// Designer container. Dispose frees it only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the static webView21, docks it over the whole form and hooks up all its
        /// handlers. It also sets the icon from resources and starts the window maximized.
        /// BeginInit and EndInit bracket the control's setup.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FincasBox));
            webView21 = new WebView2();
            ((System.ComponentModel.ISupportInitialize)(webView21)).BeginInit();
            this.SuspendLayout();
            // 
            // webView21
            // 
            webView21.AllowExternalDrop = true;
            webView21.CreationProperties = null;
            webView21.DefaultBackgroundColor = System.Drawing.Color.White;
            webView21.Dock = DockStyle.Fill;
            webView21.Location = new System.Drawing.Point(0, 0);
            webView21.Name = "webView21";
            webView21.Size = new System.Drawing.Size(800, 450);
            webView21.TabIndex = 0;
            webView21.ZoomFactor = 1D;
            webView21.CoreWebView2InitializationCompleted += new EventHandler<CoreWebView2InitializationCompletedEventArgs>(this.webView21_CoreWebView2InitializationCompleted);
            webView21.NavigationStarting += new EventHandler<CoreWebView2NavigationStartingEventArgs>(this.webView21_NavigationStarting);
            webView21.WebMessageReceived += new EventHandler<CoreWebView2WebMessageReceivedEventArgs>(this.WebView21_WebMessageReceived);
            webView21.SourceChanged += new EventHandler<CoreWebView2SourceChangedEventArgs>(this.webView21_SourceChanged);
            webView21.KeyDown += new KeyEventHandler(this.webView21_KeyDown);
            // 
            // FincasBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(webView21);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FincasBox";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(this.FincasBox_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.FincasBox_FormClosed);
            this.Load += new EventHandler(this.FincasBox_Load);
            ((System.ComponentModel.ISupportInitialize)(webView21)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
