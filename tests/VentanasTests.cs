/*
 * Drives the app through JSON messages passed to InicioTests.Escribir after
 * InicioTests.AbrirPrincipal opens the main window, then inspects the resulting forms on the UI
 * thread through Ui.Run, Ui.Esperar and Ui.Abierta. The first test checks that each net_ key opens
 * a form whose WebView2 shows the message's Url, and that repeating a key brings back the same
 * form instead of adding another. The second puts a temporary certificate in the current user's
 * store, checks CertiPc lists it and checks that closing CertiPc returns focus to the main window.
 * The certificate is removed in finally even when an assertion fails.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace FincasBox.Tests
{
    /// <summary>The windows the portal's messages open: the six browsers and CertiPc.</summary>
    public class VentanasTests
    {
        [Fact]
        public void Cada_mensaje_abre_su_ventana_en_su_direccion_y_otra_vez_la_trae_delante()
        {
            var principal = InicioTests.AbrirPrincipal();
            foreach (string clave in new[] { "tickets", "mail", "web", "editor", "agenda", "manual" })
            {
                // Each form's name is the key with its first letter capitalised, so "tickets"
                // gives "Tickets", which matches the names closed at the end.
                string nombre = char.ToUpper(clave[0]) + clave.Substring(1);
                InicioTests.Escribir("{\"key\":\"net_" + clave + "\",\"Url\":\"http://127.0.0.1:8765/" + clave + "\"}");
                Assert.Equal("http://127.0.0.1:8765/" + clave, Ui.Run(() => Application.OpenForms[nombre].Controls.OfType<WebView2>().Single().Source.AbsoluteUri));
            }
            var tickets = Ui.Abierta<Tickets>();
            Ui.Run(() => principal.Focus());
            // Focus must leave Tickets first, or the later wait for ContainsFocus would pass even
            // if the second message did nothing.
            Ui.Esperar(() => !tickets.ContainsFocus);
            InicioTests.Escribir("{\"key\":\"net_tickets\",\"Url\":\"http://127.0.0.1:8765/otra\"}");
            Ui.Esperar(() => tickets.ContainsFocus);
            Assert.Single(Ui.Run(() => Application.OpenForms.OfType<Tickets>().ToList()));
            foreach (string nombre in new[] { "Tickets", "Mail", "Web", "Editor", "Agenda", "Manual" })
                Ui.Run(() => Application.OpenForms[nombre].Close());
        }

        [Fact]
        public void CertiPc_lista_los_certificados_y_al_cerrar_vuelve_a_la_ventana_que_la_abrio()
        {
            var principal = InicioTests.AbrirPrincipal();
            // Mono has no CertificateRequest: openssl makes the self-signed certificate.
            string cer = Path.Combine(Path.GetTempPath(), "certipc.cer");
            var openssl = Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -subj /CN=Prueba_CertiPc -days 30 -outform DER -out " + cer) { UseShellExecute = false, RedirectStandardError = true });
            // Reading stderr to the end before waiting keeps the redirected pipe from filling and
            // blocking openssl.
            openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
            var cert = new X509Certificate2(cer);
            var store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            try
            {
                InicioTests.Escribir("{\"key\":\"net_certibox\"}");
                var certipc = Ui.Abierta<CertiPc>();
                // The row is found by serial number in the second column, so other certificates in
                // the store don't change the result.
                var fila = Ui.Run(() => certipc.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
                    .Where(i => i.SubItems[1].Text == cert.SerialNumber).Select(i => i.Text + "|" + i.SubItems[2].Text).Single());
                Assert.Equal("CN=Prueba_CertiPc|" + cert.NotAfter.ToShortDateString(), fila);

                Ui.Run(() => certipc.Focus());
                Ui.Esperar(() => !principal.ContainsFocus);
                Ui.Run(() => certipc.Close());
                Ui.Esperar(() => principal.ContainsFocus);
                Assert.Equal("FincasBox", Program.form_prev_certipc);
            }
            finally
            {
                store.Remove(cert);
                store.Close();
            }
        }
    }
}
