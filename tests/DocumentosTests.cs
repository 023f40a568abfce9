/*
 * Checks the document round trip through the real windows. Each test sends the portal's message,
 * answers the file or folder dialog from the Ui.Rutas queue, clicks the window's only button, and
 * reads back the single message box shown. The constructor gives every test a fresh folder, an
 * empty z_documentos table and admin 5.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace FincasBox.Tests
{
    /// <summary>Documents of a community: imported from chosen files, exported to a folder.</summary>
    public class DocumentosTests
    {
        const string ruta = "/tmp/fincasbox/DocumentosTest/";

        public DocumentosTests()
        {
            // The main window must be open before messages can be written to it.
            InicioTests.AbrirPrincipal();
            Ui.Limpiar();
            if (Directory.Exists(ruta)) Directory.Delete(ruta, true);
            Directory.CreateDirectory(ruta + "destino");
            // conectar_documentos creates the table if it is missing, so the DELETE never fails on
            // a new database.
            using (MySqlConnection con = ImportarDocumentos.conectar_documentos())
                new MySqlCommand("DELETE FROM z_documentos", con).ExecuteNonQuery();
            Program.admin_estate_id = "5";
        }

        /// <summary>The portal's message for the community, then the window's button with the dialog answered with rutas.</summary>
        static string Pulsar<T>(string clave, string comunidad, params string[] rutas) where T : Form
        {
            Ui.Limpiar();
            // The message sets Program.documents_community_id before the window's button is
            // clicked.
            InicioTests.Escribir("{\"key\":\"" + clave + "\",\"documents_community_id\":\"" + comunidad + "\"}");
            Ui.Rutas.Enqueue(rutas);
            // Single requires exactly one open window of type T with exactly one Button, so a
            // second window or button would throw.
            Ui.Run(() => Application.OpenForms.OfType<T>().Single().Controls.OfType<Button>().Single().PerformClick());
            return Ui.LeerMensajes().Single();
        }

        static string Fichero(string nombre, byte[] contenido)
        {
            File.WriteAllBytes(ruta + nombre, contenido);
            return ruta + nombre;
        }

        [Fact]
        public void Importar_y_exportar_devuelven_los_documentos_de_la_comunidad()
        {
            // 70000 bytes, with i*7 wrapping through every byte value, is more than a MySQL BLOB's
            // 65535 bytes, so this checks the LONGBLOB column and a full binary round trip.
            byte[] binario = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            byte[] texto = System.Text.Encoding.UTF8.GetBytes("Acta de la junta, año 2024");
            // These two decoys share either the community (7, under admin 6) or the admin (5,
            // community 9), so the export must match both ids to return exactly two files.
            Pulsar<ImportarDocumentos>("importar_documentos", "9", Fichero("otra.txt", new byte[] { 1 }));
            Program.admin_estate_id = "6";
            Pulsar<ImportarDocumentos>("importar_documentos", "7", Fichero("otro admin.txt", new byte[] { 2 }));
            Program.admin_estate_id = "5";

            Assert.Equal("Se han importado 2 documentos.", Pulsar<ImportarDocumentos>("importar_documentos", "7", Fichero("plano.dwg", binario), Fichero("acta junta ñ.txt", texto)));
            // Three import messages leave a single ImportarDocumentos window open.
            Assert.Single(Ui.Run(() => Application.OpenForms.OfType<ImportarDocumentos>().ToList()));
            Assert.Equal("Se han exportado 2 documentos.", Pulsar<ExportarDocumentos>("exportar_documentos", "7", ruta + "destino"));
            // Names with a space and ñ must come back unchanged; they are sorted because the
            // directory order is not fixed.
            Assert.Equal(new[] { "acta junta ñ.txt", "plano.dwg" }, Directory.GetFiles(ruta + "destino").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(binario, File.ReadAllBytes(ruta + "destino/plano.dwg"));
            Assert.Equal(texto, File.ReadAllBytes(ruta + "destino/acta junta ñ.txt"));
        }

        [Fact]
        public void Comunidad_sin_documentos_lo_dice()
        {
            Pulsar<ImportarDocumentos>("importar_documentos", "9", Fichero("otra.txt", new byte[] { 1 }));
            // Community 9 has a document but 8 has none, so the export writes nothing and says so.
            Assert.Equal("La comunidad no tiene documentos.", Pulsar<ExportarDocumentos>("exportar_documentos", "8", ruta + "destino"));
            Assert.Empty(Directory.GetFiles(ruta + "destino"));
        }
    }
}
