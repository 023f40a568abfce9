/*
 * Exercises the program's start and its browser windows. AbrirPrincipal logs in as the program
 * does at start, but reuses a main window that is already open, so most tests share one FincasBox.
 * AbrirSegunda opens FincasBox2 with a real Ctrl+2. Page messages and navigation are simulated
 * with Submit on the static webView21 and webView22. Text shown to the user is read with
 * Ui.LeerMensajes, and dialog answers are supplied through Ui.Respuesta and Ui.Rutas. Teclas sends
 * keys as X events through xdotool, so it focuses the browser's text box first.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace FincasBox.Tests
{
    /// <summary>The start (Login → FincasBox), the main window's own messages, keys and ways out.</summary>
    public class InicioTests
    {
        /// <summary>Logs in as the program starts, and gives the main window.</summary>
        internal static FincasBox AbrirPrincipal()
        {
            // Reuses a main window left open by an earlier test. The login path runs only when
            // none is open.
            var abierta = Ui.Abierta<FincasBox>();
            if (abierta != null) return abierta;
            Ui.Limpiar();
            Ui.Run(() => new Login().Show());
            // The browser starts after the window shows, as WebView2's environment comes later.
            Ui.Esperar(() => Application.OpenForms.OfType<FincasBox>().Any(f => f.Visible) && FincasBox.webView21.Source != null);
            return Ui.Abierta<FincasBox>();
        }

        /// <summary>Ctrl+2 in the main window, and the second window once it is on the portal.</summary>
        internal static FincasBox2 AbrirSegunda()
        {
            Teclas(FincasBox.webView21, "ctrl+2");
            // Waits until a second window exists and its browser has an address.
            Ui.Esperar(() => Application.OpenForms.OfType<FincasBox2>().Any() && FincasBox2.webView22.Source != null);
            return Ui.Abierta<FincasBox2>();
        }

        /// <summary>
        /// Submits text to the main browser. The tests pass both JSON page messages and plain
        /// addresses to navigate to.
        /// </summary>
        internal static void Escribir(string texto)
        {
            Ui.Run(() => FincasBox.webView21.Submit(texto));
        }

        /// <summary>
        /// Runs one statement against the user database behind Program.sqlComunbox. The login tests
        /// use it to break and then restore the demo user.
        /// </summary>
        static void Usuarios(string sql)
        {
            using (var con = new MySqlConnection(Program.sqlComunbox))
            {
                con.Open();
                new MySqlCommand(sql, con).ExecuteNonQuery();
            }
        }

        [Fact]
        public void Login_correcto_abre_la_ventana_principal_en_el_portal()
        {
            // Closes any main window first, so AbrirPrincipal really logs in instead of reusing a
            // window.
            Ui.CerrarTodo<FincasBox>();
            var principal = AbrirPrincipal();
            Assert.Contains("LOGIN CORRECTO", Ui.LeerMensajes());
            // 11 is the user_group_id of the demo user row, which is seeded with that value below.
            Assert.Equal("11", Program.group);
            Assert.Equal("https://portal.example/net/LoginGet?" + Program.postString, Ui.Run(() => FincasBox.webView21.Source.OriginalString));
            Assert.Equal("FincasBox (61.103). Runtime(" + Program.WebView2_Runtime_version + ")", Ui.Run(() => principal.Text));
            Assert.True(Directory.Exists(Program.userDataFolder1));
        }

        [Fact]
        public void Login_fallido_muestra_su_mensaje_y_no_abre_la_ventana()
        {
            Ui.CerrarTodo<FincasBox>();
            string conexion = Program.sqlComunbox;
            // Each case pairs a statement that breaks the login with the start of the expected
            // message. The empty statement instead makes the server unreachable.
            var casos = new[]
            {
                new[] { "UPDATE users SET pass = 'otra' WHERE username = 'admin_demo'", "Contraseña Incorrecta" },
                new[] { "UPDATE users SET user_group_id = 5 WHERE username = 'admin_demo'", "Acceso no permitido a este grupo de usuarios" },
                new[] { "DELETE FROM users WHERE username = 'admin_demo'", "Usuario No Existe" },
                new[] { "", "Error Conexión Servidor" },
            };
            try
            {
                foreach (var caso in casos)
                {
                    if (caso[0] != "") Usuarios(caso[0]);
                    Program.sqlComunbox = caso[0] == "" ? conexion.Replace("server=127.0.0.1", "server=127.0.0.1;port=1") : conexion;
                    // Cleared so a group from an earlier login cannot make a failed login look
                    // successful.
                    Program.group = "";
                    Ui.Limpiar();
                    var login = Ui.Run(() => { var l = new Login(); l.Show(); return l; });
                    // On failure the Login window disposes itself, so the test waits for that
                    // rather than for a main window.
                    Ui.Esperar(() => login.IsDisposed);
                    // Single() also checks that each failure shows exactly one message.
                    Assert.StartsWith(caso[1], Ui.LeerMensajes().Single());
                    Assert.Null(Ui.Abierta<FincasBox>());
                    Program.sqlComunbox = conexion;
                    // Restores a single demo user in group 11, so each case starts from a login
                    // that would otherwise succeed.
                    Usuarios("DELETE FROM users; INSERT INTO users (username, pass, user_group_id) VALUES ('admin_demo', '<password>', 11)");
                }
            }
            finally
            {
                // Runs even when an assertion fails inside the loop, so later tests can still log
                // in.
                Program.sqlComunbox = conexion;
                Usuarios("DELETE FROM users; INSERT INTO users (username, pass, user_group_id) VALUES ('admin_demo', '<password>', 11)");
            }
        }

        [Fact]
        public void Variables_y_enlaces()
        {
            AbrirPrincipal();
            Ui.Limpiar();
            // Set just before the request, so the reply must show the current value, not the one
            // read at login.
            Program.admin_estate_id = "77";
            Escribir("{\"key\":\"net_variables\"}");
            // Both checks read the same single message, so LeerMensajes does not consume what it
            // returns.
            Assert.Contains("version: 61.103", Ui.LeerMensajes().Single());
            Assert.Contains("admin_estate_id: 77", Ui.LeerMensajes().Single());

            // A page outside the portal is not heard.
            Escribir("https://example.org/");
            Escribir("{\"key\":\"net_variables\"}");
            // After leaving the portal, the same request adds no reply, so the count stays at one.
            Assert.Single(Ui.LeerMensajes());
            // Returns to the portal so later tests find the window where AbrirPrincipal leaves it.
            Escribir("https://portal.example/net/LoginGet?" + Program.postString);

            // Only http(s) goes to the system's browser. Mono 6.8 cannot open one (its shell
            // execute fails even with xdg-open present), so reaching Process.Start is what shows.
            Escribir("{\"key\":\"btnUrl\",\"Url\":\"file:///etc/passwd\"}");
            // The file: address raised nothing, while the https one reaches Process.Start and
            // throws.
            var e = Assert.Throws<System.ComponentModel.Win32Exception>(() => Escribir("{\"key\":\"btnUrl\",\"Url\":\"https://example.org/a?b=1\"}"));
            Assert.Contains("Process.Start", e.StackTrace);
        }

        /// <summary>Keys as a person types them in the browser's box (X events, read by ModifierKeys).</summary>
        internal static void Teclas(Microsoft.Web.WebView2.WinForms.WebView2 navegador, string teclas)
        {
            // Brings the form to the front and focuses the one TextBox inside the WebView2,
            // because xdotool types into whatever has focus.
            Ui.Run(() => { navegador.FindForm().Activate(); navegador.Controls.OfType<TextBox>().Single().Focus(); });
            // Waits 100 ms between keys, and blocks until xdotool exits.
            System.Diagnostics.Process.Start("xdotool", "key --delay 100 " + teclas).WaitForExit();
            // Gives the window half a second to handle the X events before the caller checks the
            // result.
            System.Threading.Thread.Sleep(500);
        }

        [Fact]
        public void Ctrl2_abre_FincasBox2_que_atiende_los_mismos_mensajes()
        {
            var principal = AbrirPrincipal();
            // Closes any second window left by another test, so the count below starts from zero.
            Ui.CerrarTodo<FincasBox2>();
            var segunda = AbrirSegunda();
            // A second Ctrl+2 must not open another window, as the Single check that follows
            // proves.
            Teclas(FincasBox.webView21, "ctrl+2");
            Assert.Single(Ui.Run(() => Application.OpenForms.OfType<FincasBox2>().ToList()));
            // On the portal, in its own profile.
            Assert.Equal("https://portal.example/net/LoginGet?" + Program.postString, Ui.Run(() => FincasBox2.webView22.Source.OriginalString));
            Assert.True(Directory.Exists(Program.userDataFolder2));

            Ui.Limpiar();
            Ui.Run(() => FincasBox2.webView22.Submit("{\"key\":\"net_variables\"}"));
            Assert.Contains("version: 61.103", Ui.LeerMensajes().Single());
            // btndownload writes its Value to standard output. Console.Out is swapped to capture
            // it and restored in finally, even if Submit throws.
            var consola = new StringWriter();
            var antes = Console.Out;
            Console.SetOut(consola);
            try { Ui.Run(() => FincasBox2.webView22.Submit("{\"key\":\"btndownload\",\"Value\":\"factura 7.pdf\"}")); }
            finally { Console.SetOut(antes); }
            // Trim removes the line ending that WriteLine adds.
            Assert.Equal("factura 7.pdf", consola.ToString().Trim());

            // Ctrl+J shows its download list; Ctrl+1 brings the main window back.
            Teclas(FincasBox2.webView22, "ctrl+j");
            Assert.True(Ui.Run(() => FincasBox2.webView22.CoreWebView2.IsDefaultDownloadDialogOpen));
            // The main window is hidden first, so only Ctrl+1 can make it visible again.
            Ui.Run(() => principal.Hide());
            Teclas(FincasBox2.webView22, "ctrl+1");
            Assert.True(Ui.Run(() => principal.Visible));

            // Closing it: No keeps it, Yes (offline) deletes its profile and closes it.
            Program.internet = false;
            // Two passes: the first closes the window with Close, and the second reopens it and
            // leaves through the logout address. Both must delete that window's profile and leave
            // the main window open.
            for (int i = 0; i < 2; i++)
            {
                // Taken before closing, so the check looks at the folder of the window being
                // closed.
                string perfil2 = Program.userDataFolder2;
                Ui.Limpiar();
                // The answer Ui gives to the exit confirmation. With No, the window must stay
                // visible.
                Ui.Respuesta = DialogResult.No;
                Ui.Run(() => segunda.Close());
                Assert.Equal("¿Está seguro de salir?", Ui.LeerMensajes().Single());
                Assert.True(Ui.Run(() => segunda.Visible));
                Ui.Respuesta = DialogResult.Yes;
                // The second one, opened anew, asks again; its own logout closes it too.
                if (i == 0) Ui.Run(() => segunda.Close());
                else Ui.Run(() => FincasBox2.webView22.Submit("https://portal.example/logout/"));
                Ui.Esperar(() => !Application.OpenForms.OfType<FincasBox2>().Any());
                Assert.False(Directory.Exists(perfil2));
                Assert.NotNull(Ui.Abierta<FincasBox>());
                if (i == 0) segunda = AbrirSegunda();
            }
        }

        [Fact]
        public void Ctrl_J_y_una_descarga_pregunta_donde_guardar()
        {
            AbrirPrincipal();
            // Ctrl+J toggles: the first press opens the download list and the second closes it.
            Teclas(FincasBox.webView21, "ctrl+j");
            Assert.True(Ui.Run(() => FincasBox.webView21.CoreWebView2.IsDefaultDownloadDialogOpen));
            Teclas(FincasBox.webView21, "ctrl+j");
            Assert.False(Ui.Run(() => FincasBox.webView21.CoreWebView2.IsDefaultDownloadDialogOpen));

            string carpeta = Path.Combine(Path.GetTempPath(), "fincasbox", "descargas");
            Directory.CreateDirectory(carpeta);
            // Written into the folder that the address below fetches through the local server on
            // port 8765.
            File.WriteAllText("/tmp/fincasbox/portal/informe.csv", "a;b\n1;2\n");
            string destino = Path.Combine(carpeta, "guardado.csv");
            // Removes an old copy, so the wait below passes only on a new download.
            File.Delete(destino);
            // The path to give the save dialog. It differs from the served file's name, to show
            // that the chosen name is the one used.
            Ui.Rutas.Enqueue(new[] { destino });
            Escribir("http://127.0.0.1:8765/tmp_cer/informe.csv");
            // Waits for a non-zero length too, since the file may exist before its contents are
            // written.
            Ui.Esperar(() => File.Exists(destino) && new FileInfo(destino).Length > 0);
            Assert.Equal("a;b\n1;2\n", File.ReadAllText(destino));

            // Cancel in the dialog: nothing is written.
            File.Delete(Path.Combine(carpeta, "informe.csv"));
            // No path is queued this time. The sleep leaves time for a write, which must reach
            // neither the chosen folder nor the user's Downloads folder.
            Escribir("http://127.0.0.1:8765/tmp_cer/informe.csv");
            System.Threading.Thread.Sleep(1500);
            Assert.False(File.Exists(Path.Combine(carpeta, "informe.csv")));
            Assert.False(File.Exists(Path.Combine(Syroot.Windows.IO.KnownFolders.Downloads.Path, "informe.csv")));
        }

        [Fact]
        public void Salir_borra_el_perfil_y_termina()
        {
            // A logout or landing address.
            AbrirPrincipal();
            string perfil = Program.userDataFolder1;
            // Navigating to this address alone must close the main window and delete its profile.
            Escribir("https://landing.example/");
            Ui.Esperar(() => Ui.Abierta<FincasBox>() == null);
            Assert.False(Directory.Exists(perfil));

            // Closing: No keeps it open, Yes (offline) deletes the profile and ends.
            var principal = AbrirPrincipal();
            // A new login makes a new profile, so its path is read again.
            perfil = Program.userDataFolder1;
            Program.internet = false;
            Ui.Respuesta = DialogResult.No;
            Ui.Run(() => principal.Close());
            // Last(), as the login may have left other messages before the question.
            Assert.Equal("¿Está seguro de salir?", Ui.LeerMensajes().Last());
            Assert.True(Ui.Run(() => principal.Visible));
            Ui.Respuesta = DialogResult.Yes;
            Ui.Run(() => principal.Close());
            Ui.Esperar(() => Ui.Abierta<FincasBox>() == null);
            Assert.False(Directory.Exists(perfil));
        }
    }
}
