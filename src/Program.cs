/*
 * Holds the application's shared state as public static fields and starts it. Session values,
 * portal URLs and App.config settings sit here for other code to read and write, and the database
 * connection strings are concatenated once when the type initializes. Main first records whether
 * DNS resolution works in internet. It then uses a named mutex so that only the first process
 * opens the Login form, while any later process broadcasts a registered window message and exits.
 */
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Threading;
using System.ServiceProcess;
using System.Configuration;
namespace FincasBox
{
    static class Program
    {
        public static string version = "61.103";
        public static string postString = string.Format("user={0}&pass={1}&net={2}", "YOUR_USER", "YOUR_PASSWORD", "yes");
        public static bool internet = false;
        #region Variables_compartidas

        public static string[,] TareasPendientes;
        public static string userLogin = "";
        public static string passLogin = "";
        public static string user_id = "";
        public static string cerrar2 = "no";
        public static string admin_estate_id = "";
        public static string admin_estate_user_id = "";
        public static string form_prev_certipc = "";
        public static string WebView2_Runtime_version = "";

        public static string userDataFolder1 = "";
        public static string userDataFolder2 = "";
        public static string cierreDirectoFincasBox2 = "no";
        public static string url_tickets = "";
        public static string url_mail = "";
        public static string url_agenda = "";
        public static string url_manual = "";
        public static string url_web = "";
        public static string url_editor = "";
        // Orígenes de las páginas del portal, las únicas cuyos mensajes atienden FincasBox y FincasBox2
        public static string[] origenes_portal = { "https://portal.example", "https://app.example" };

        // edición FincasBox
        public static string ruta_software = "";
        public static string import = "";
        public static string software = "";
        public static string BackGroundWorkerFunction = "";
        public static string username = "";
        public static string password = "";
        public static string group = "";
        public static string documents_community_id = "";

        //weltevan y admin_fincas
        public static string bdWeltevan = "weltevan_fincas";
        /// <summary>
        /// A key missing from App.config gives null here. When concatenated into the connection
        /// strings below, null becomes an empty string, so the database part ends up as just
        /// "database=".
        /// </summary>
        public static string bdFincas = ConfigurationManager.AppSettings["bdFincas"];
        public static string bdComunbox = ConfigurationManager.AppSettings["bdComunbox"];


        /// <summary>
        /// Static field initializers run in textual order, so server, database, Uid and pwd must
        /// stay above the three connection strings. Those strings are built once from the values
        /// present at type initialization. Changing server or bdFincas later does not update
        /// sqlFincas.
        /// </summary>
        public static string server = "server=" + ConfigurationManager.AppSettings["servidor"] + "; ";
        public static string database = "database=";
        public static string Uid = "; Uid=YOUR_DB_USER ;";
        public static string pwd = "pwd=YOUR_DB_PASSWORD;";
        /// <summary>
        /// For example, servidor "db1" and bdFincas "fincas" give "server=db1; database=fincas;
        /// Uid=…;pwd=…;", with the Uid and pwd fragments appended exactly as written above.
        /// </summary>
        public static string sqlFincas = server + database + bdFincas + Uid + pwd;
        public static string sqlWeltevan = server + database + bdWeltevan + Uid + pwd;
        public static string sqlComunbox = server + database + bdComunbox + Uid + pwd;

        // Direcciones y carpetas de App.config
        public static string url_importdata = ConfigurationManager.AppSettings["url_importdata"];
        public static string url_tmp_cer = ConfigurationManager.AppSettings["url_tmp_cer"];
        public static string url_install_ukcbox = ConfigurationManager.AppSettings["url_install_ukcbox"];
        public static string carpeta_certificados = ConfigurationManager.AppSettings["carpeta_certificados"];
        public static string ukcbox_exe = ConfigurationManager.AppSettings["ukcbox_exe"];
        public static string ukcbox_instalador = ConfigurationManager.AppSettings["ukcbox_instalador"];
        public static string url_tmp_cer2 = ConfigurationManager.AppSettings["url_tmp_cer2"];
        public static string url_install_ukcbox2 = ConfigurationManager.AppSettings["url_install_ukcbox2"];
        public static string ukcbox_instalador2 = ConfigurationManager.AppSettings["ukcbox_instalador2"];
        public static string carpeta_importados_gesfincas = ConfigurationManager.AppSettings["carpeta_importados_gesfincas"];
        public static string carpeta_datos_gesfincas = ConfigurationManager.AppSettings["carpeta_datos_gesfincas"];
        public static string usuario_login = ConfigurationManager.AppSettings["usuario_login"];
        public static string clave_login = ConfigurationManager.AppSettings["clave_login"];
        #endregion

        /// <summary>
        /// Solo las páginas del portal pueden pedir certificados, UkcBox o ventanas a FincasBox y FincasBox2.
        /// </summary>
        public static bool EsDelPortal(string pagina)
        {
            return Array.IndexOf(origenes_portal, new Uri(pagina).GetLeftPart(UriPartial.Authority)) >= 0;
        }

        #region Abrir FincasBox
        /// <summary>
        /// RegisterWindowMessage returns the same message id in every process for the same string.
        /// This lets an already running instance recognise the message a second instance posts.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);

        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        #endregion
        [STAThread]
        static void Main()
        {
            // The return value is ignored; the result is only read later through the internet
            // field.
            AccesoInternet();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            bool firstTime;
            // initiallyOwned is true, so the first process owns the mutex until ReleaseMutex runs
            // after the Login message loop ends. firstTime is false whenever another process
            // already created "FincasBox".
            Mutex mutex = new Mutex(true, "FincasBox", out firstTime);
            if (firstTime)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Login());
                mutex.ReleaseMutex();
            }
            else
            {
                int msg = RegisterWindowMessage("WM_MI_MENSAJE");
                // 0xffff is HWND_BROADCAST, so the message goes to all top-level windows rather
                // than to one known handle. The second process then returns without showing any
                // form.
                PostMessage((IntPtr)0xffff, msg, IntPtr.Zero, IntPtr.Zero);
            }
        }
        static bool AccesoInternet()
        {
            try
            {
                // Only DNS resolution is tested; a resolved name counts as online even if no
                // connection can be made.
                System.Net.Dns.GetHostEntry("connectivity.example");
                internet = true;
                return true;
            }
            catch (Exception ex)
            {
                // Debug.WriteLine is compiled only into DEBUG builds, so in a release build the
                // failure is silent and only sets the flag to false.
                System.Diagnostics.Debug.WriteLine(ex);
                internet = false;
                return false;
            }
        }
    }
}
