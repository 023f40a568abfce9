/*
 * Tests the portal messages that act on this machine: installing and removing a certificate by its
 * serial number, and starting UkcBox with the portal's values as its arguments. Messages are
 * written with single quotes and turned into JSON by Mensaje, then submitted to either browser
 * window. Results are read from Ui.LeerMensajes or from the files the program leaves. Openssl
 * creates the test certificate and its PKCS#12 file in the folder the local portal serves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FincasBox.Tests
{
    /// <summary>The portal's messages that reach this PC: certificates by serial, and UkcBox.</summary>
    public class ServiciosTests
    {
        static string Openssl(string argumentos)
        {
            // Runs in the portal's folder, so relative output names land there. All of standard
            // output is read before WaitForExit, so a full pipe cannot block openssl.
            var p = Process.Start(new ProcessStartInfo("openssl", argumentos) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = "/tmp/fincasbox/portal" });
            string salida = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return salida;
        }

        static void Mensaje(Microsoft.Web.WebView2.WinForms.WebView2 navegador, string json)
        {
            // Every single quote becomes a double quote, so values sent this way cannot contain an
            // apostrophe.
            Ui.Run(() => navegador.Submit(json.Replace('\'', '"')));
        }

        [Fact]
        public void Certificado_se_instala_desde_el_portal_y_se_desinstala()
        {
            InicioTests.AbrirPrincipal();
            Openssl("req -x509 -newkey rsa:2048 -nodes -subj /CN=Comunidad_Prueba -days 30 -keyout prueba.key -out prueba.crt");
            // openssl prints "serial=<hex>", and the part after '=' is the serial the messages
            // carry.
            string sn = Openssl("x509 -in prueba.crt -noout -serial").Trim().Split('=')[1];
            // The portal keeps it as <admin_estate_id>_<file>.
            Openssl("pkcs12 -export -in prueba.crt -inkey prueba.key -out 9_prueba.pfx -passout pass:clave -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            // The message is left open after "net_", so adding the action name and "'}" completes
            // it.
            string peticion = "{'Sn':'" + sn + "','Admin_estate_id':'9','File':'prueba.pfx','Pass_file':'clave','Id':'5','Alert':'si','key':'net_";
            var principal = FincasBox.webView21;
            Ui.Limpiar();
            Mensaje(principal, peticion + "find_certificado'}");
            // Each action is sent twice: the second find must report the certificate as already
            // installed, and the second delete as not installed.
            Mensaje(principal, peticion + "find_certificado'}");
            Mensaje(principal, peticion + "delete_certificado'}");
            Mensaje(principal, peticion + "delete_certificado'}");
            var m = Ui.LeerMensajes();
            Assert.Equal("Certificado 5 con Sn: " + sn + " se há instalado correctamente en este equipo", m[0]);
            Assert.StartsWith("Certificado 5 con Sn: " + sn + " ya está instalado en este equipo.", m[1]);
            Assert.Contains("CN=Comunidad_Prueba", m[1]);
            Assert.Equal("Certificado 5 con Sn: " + sn + " se ha desinstalado de este equipo.", m[2]);
            Assert.Equal("Certificado 5 con Sn: " + sn + " no está instalado en este equipo", m[3]);
            // Uninstalling also deletes the copied .pfx from the certificate folder.
            Assert.False(File.Exists(Program.carpeta_certificados + "prueba.pfx"));

            // FincasBox2 keeps the file inside its folder: a name that leaves it is refused.
            InicioTests.AbrirSegunda();
            Ui.Limpiar();
            Mensaje(FincasBox2.webView22, peticion + "find_certificado'}");
            Assert.EndsWith("se há instalado correctamente en este equipo", Ui.LeerMensajes().Single());
            // A name containing "../" makes Submit throw ArgumentException, and no message is
            // expected from it.
            var e = Assert.Throws<ArgumentException>(() => Mensaje(FincasBox2.webView22, peticion.Replace("prueba.pfx", "../prueba.pfx").Replace(sn, "01") + "find_certificado'}"));
            Assert.Contains("Nombre de fichero no válido", e.Message);
            // Removes the certificate so a later run can install it again.
            Mensaje(FincasBox2.webView22, peticion + "delete_certificado'}");
            Ui.CerrarTodo<FincasBox2>();
        }

        [Fact]
        public void UkcBox_se_instala_y_recibe_los_argumentos_enteros()
        {
            InicioTests.AbrirPrincipal();
            string registro = Path.Combine(Path.GetDirectoryName(Program.ukcbox_exe), "UkcBox.args.txt");
            // Mono parses a command line as a shell does: a backslash stays whole only inside
            // quotes, which FincasBox2 adds to values with spaces.
            string[] valores = { "9", "mi fichero \"firmado\".pdf", "clave 1\\", "http://127.0.0.1:8765/a b", "C:\\Mis Certs\\" };
            // The same values as a JSON message: \" and \\\\ in the C# literal become \" and \\ in
            // the JSON.
            string json = "{\"key\":\"net_ukcbox\",\"Admin_estate_id\":\"9\",\"File\":\"mi fichero \\\"firmado\\\".pdf\",\"Pass_file\":\"clave 1\\\\\",\"Url\":\"http://127.0.0.1:8765/a b\",\"Cn\":\"C:\\\\Mis Certs\\\\\"}";
            // Missing: the installer comes from the portal first.
            File.Delete(Program.ukcbox_exe);
            // Removes the old args file, so the wait below passes only on a new run.
            File.Delete(registro);
            Ui.Run(() => FincasBox.webView21.Submit(json));
            Ui.Esperar(() => File.Exists(registro));
            Assert.Equal(valores, File.ReadAllLines(registro));
            // The downloaded installer is removed after it has run.
            Assert.False(File.Exists(Program.ukcbox_instalador));

            InicioTests.AbrirSegunda();
            File.Delete(registro);
            Ui.Run(() => FincasBox2.webView22.Submit(json));
            // Waits for all five lines, since the file may exist before UkcBox finishes writing
            // it.
            Ui.Esperar(() => File.Exists(registro) && File.ReadAllLines(registro).Length == 5);
            Assert.Equal(valores, File.ReadAllLines(registro));
            Ui.CerrarTodo<FincasBox2>();
        }
    }
}
