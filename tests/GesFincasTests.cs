/*
 * Runs the GesFincas importers against tables this class writes itself. Each test builds Visual
 * FoxPro .dbf/.fpt files under ruta with Dbf, then starts an import through ImportsTests.Importa,
 * whose status text must begin with the completed or cancelled wording. It then checks the
 * messages shown and the z_gesfincas_* MySQL tables. The constructor resets every folder and drops
 * those tables, so tests do not depend on each other's leftovers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using Xunit;

namespace FincasBox.Tests
{
    /// <summary>
    /// GesFincas imports from .dbf tables written here, run on Importar's worker as the
    /// Importar window runs them.
    /// </summary>
    public class GesFincasTests
    {
        const string ruta = "/tmp/fincasbox/GesFincasTest";
        /// <summary>
        /// Every file the comunidades import copies; the .dbf entries also each give one
        /// z_gesfincas_ table.
        /// </summary>
        static readonly string[] ficheros = ("fincasw.dbc fincasw.dct fincasw.dcx comuni.dbf comuni.fpt bloques.dbf pisos.dbf pisos.fpt personas.dbf "
            + "ctasnif.dbf relconta.dbf relcont2.dbf cuotas.dbf cuotasdu.dbf derramas.dbf devuelto.dbf grupos.dbf").Split(' ');

        public GesFincasTests()
        {
            Ui.Limpiar();
            // The import's own copy and data folders are removed too, so file-existence asserts
            // only see files from the current test.
            foreach (string d in new[] { ruta, Program.carpeta_importados_gesfincas, Program.carpeta_datos_gesfincas })
                if (Directory.Exists(d)) Directory.Delete(d, true);
            Directory.CreateDirectory(ruta);
            // The backslashes make MySQL's LIKE match the underscores literally, so only tables
            // that really start with z_gesfincas_ are dropped.
            foreach (string t in ImportsTests.Lista("SELECT table_name FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name LIKE 'z\\_gesfincas\\_%'"))
                ImportsTests.Lista("DROP TABLE " + t);
            Program.ruta_software = ruta;
            Program.admin_estate_id = "5";
        }

        [Fact]
        public void Datos_comunidades_copia_los_ficheros_e_importa_cada_tabla()
        {
            Datos();
            Assert.StartsWith("Importación de Datos Completada", ImportsTests.Importa("GesFincas", "ImportarDatos", "comunidades"));
            Assert.Empty(Ui.LeerMensajes());
            // Every listed file, including the empty fincasw ones and the .fpt memos, must be
            // copied into carpeta_importados_gesfincas.
            Assert.All(ficheros, f => Assert.True(File.Exists(Program.carpeta_importados_gesfincas + f), f));
            Assert.All(ficheros.Where(f => f.EndsWith(".dbf")), f => Assert.Single(ImportsTests.Lista("SELECT * FROM z_gesfincas_" + f.Replace(".dbf", ""))));
            // The memo text "nota" is read from comuni.fpt, and admin_estate_id is added to each
            // row from Program.admin_estate_id.
            Assert.Equal(new[] { "1|Ñandú|nota|5" }, ImportsTests.Lista("SELECT CONCAT_WS('|', numcomu, nombre, obs, admin_estate_id) FROM z_gesfincas_comuni"));
            // ctasnif's name holds "ctas", so it keeps only the 430/410 accounts.
            Assert.Equal(new[] { "4300001" }, ImportsTests.Lista("SELECT codcuenta FROM z_gesfincas_ctasnif"));
        }

        [Fact]
        public void Datos_sin_derramas_ni_devuelto_avisa_y_los_salta()
        {
            Datos();
            File.Delete(ruta + "/derramas.dbf");
            File.Delete(ruta + "/devuelto.dbf");
            Assert.StartsWith("Importación de Datos Completada", ImportsTests.Importa("GesFincas", "ImportarDatos", "comunidades"));
            // Both missing files are reported with the folder and a backslash, but with different
            // wording; the import still completes.
            Assert.Equal(new[] { "No exite fichero: " + ruta + "\\derramas.dbf", "Error: no exite fichero: " + ruta + "\\devuelto.dbf" }, Ui.LeerMensajes());
            // Neither derramas nor devuelto gets a table, while grupos, listed after them, is
            // still imported.
            Assert.Empty(ImportsTests.Lista("SHOW TABLES LIKE 'z\\_gesfincas\\_de%'"));
            Assert.Single(ImportsTests.Lista("SELECT * FROM z_gesfincas_grupos"));
        }

        [Fact]
        public void Datos_sin_otro_fichero_avisa_y_cancela()
        {
            Datos();
            // A missing memo file is not skipped like derramas: it cancels the whole import before
            // anything is copied or created.
            File.Delete(ruta + "/pisos.fpt");
            Assert.StartsWith("Cancelada Importación de Datos", ImportsTests.Importa("GesFincas", "ImportarDatos", "comunidades"));
            Assert.Equal(new[] { "Error: no exite fichero: " + ruta + "\\pisos.fpt" }, Ui.LeerMensajes());
            Assert.Empty(Directory.GetFiles(Program.carpeta_importados_gesfincas));
            Assert.Empty(ImportsTests.Lista("SHOW TABLES LIKE 'z\\_gesfincas\\_%'"));
        }

        [Fact]
        public void Datos_proveedores_importa_persocon_de_la_carpeta_de_datos()
        {
            Directory.CreateDirectory(Program.carpeta_datos_gesfincas);
            // persocon is read from carpeta_datos_gesfincas, not from ruta, and its NOTAS memo
            // comes from the .fpt written alongside it.
            Dbf(Program.carpeta_datos_gesfincas + "persocon.dbf", "CODIGO N5,NOMBRE C30,NOTAS M4", new object[] { 7, "Fontanería Pérez", "urgente" });
            Assert.StartsWith("Importación de Datos Completada", ImportsTests.Importa("GesFincas", "ImportarDatos", "proveedores"));
            Assert.Equal(new[] { "7|Fontanería Pérez|urgente|5" }, ImportsTests.Lista("SELECT CONCAT_WS('|', codigo, nombre, notas, admin_estate_id) FROM z_gesfincas_persocon"));
        }

        [Fact]
        public void Gestion_importa_factura_cobropar_y_factprov()
        {
            foreach (string t in new[] { "factura", "cobropar", "factprov" })
                Dbf(ruta + "/" + t + ".dbf", "NUMERO N6,FECHA D8,IMPORTE N10", new object[] { 1, new DateTime(2024, 3, 1), 120.5m });
            Assert.StartsWith("Importación de Gestión Completada", ImportsTests.Importa("GesFincas", "ImportarGestion", ""));
            foreach (string t in new[] { "factura", "cobropar", "factprov" })
                Assert.Equal(new[] { "1|2024-03-01 00:00:00|120.5" }, ImportsTests.Lista("SELECT CONCAT_WS('|', numero, fecha, importe) FROM z_gesfincas_" + t));
        }

        [Fact]
        public void Contabilidad_importa_430_y_410_del_ejercicio_de_relcont2_y_del_anterior()
        {
            // Communities 1, 2 and 3 use accounting units 7, 42 and 8.
            Dbf(ruta + "/comuni.dbf", "NUMCOMU N4,UNICONT N3", new object[] { 1, 7 }, new object[] { 2, 42 }, new object[] { 3, 8 });
            // Unit 7: the last row ending after 1901 is exercise 2 (the blank date of 3 does not count).
            // Unit 8 has none after 1901: its community is passed over.
            Dbf(ruta + "/relcont2.dbf", "NCONTABILI N3,NUMFISI N2,FINEJER D8", new object[] { 7, 1, new DateTime(2022, 12, 31) },
                new object[] { 7, 2, new DateTime(2023, 12, 31) }, new object[] { 7, 3, "" }, new object[] { 42, 9, new DateTime(2023, 6, 30) },
                new object[] { 8, 4, "" });
            // Folders are named by unit in three digits plus CONT, and files by ej plus the
            // exercise in two digits; e.Remove(7) keeps just the folder, for example 007CONT.
            foreach (string e in new[] { "007CONT/ej02", "007CONT/ej01", "042CONT/ej09" })
            {
                Directory.CreateDirectory(ruta + "/" + e.Remove(7));
                Dbf(ruta + "/" + e + "ctas.dbf", "CODCUENTA C10", new object[] { "4300001" }, new object[] { "4100002" }, new object[] { "5720000" });
                // Apuntes with and without fecultmod share one table.
                Dbf(ruta + "/" + e + "apun.dbf", "CODCUENTA C10,IMPORTE N8" + (e.StartsWith("042") ? ",FECULTMOD D8" : ""),
                    new object[] { "4300001", 15, new DateTime(2024, 1, 6) }, new object[] { "6000000", 1, new DateTime(2024, 1, 6) });
            }
            Assert.StartsWith("Importación de Contabilidad Completada", ImportsTests.Importa("GesFincas", "ImportarContabilidad", ""));
            Assert.Empty(Ui.LeerMensajes());
            // Only the 4300001 and 4100002 accounts are kept; community 1 gets exercises 01 and
            // 02, and community 2 only 09, the one exercise its unit has in relcont2.
            Assert.Equal(new[] { "1|01|4100002", "1|01|4300001", "1|02|4100002", "1|02|4300001", "2|09|4100002", "2|09|4300001" },
                ImportsTests.Lista("SELECT CONCAT_WS('|', com_gesfincas_id, ejer_gesfincas, codcuenta) FROM z_gesfincas_ejexxctas ORDER BY 1"));
            // Only the 430 entry is kept. Where the table had no FECULTMOD, the column holds a
            // single space, so CONCAT_WS still shows its separator.
            Assert.Equal(new[] { "1|01|4300001|15| ", "1|02|4300001|15| ", "2|09|4300001|15|2024-01-06 00:00:00" },
                ImportsTests.Lista("SELECT CONCAT_WS('|', com_gesfincas_id, ejer_gesfincas, codcuenta, importe, fecultmod) FROM z_gesfincas_ejexxapun ORDER BY 1"));
        }

        [Fact]
        public void Contabilidad_sin_fichero_del_ejercicio_avisa_y_cancela()
        {
            Dbf(ruta + "/comuni.dbf", "NUMCOMU N4,UNICONT N3", new object[] { 1, 7 });
            Dbf(ruta + "/relcont2.dbf", "NCONTABILI N3,NUMFISI N2,FINEJER D8", new object[] { 7, 2, new DateTime(2023, 12, 31) });
            Directory.CreateDirectory(ruta + "/007CONT");
            // Only the apun file exists, so ej02ctas.dbf is missing; the expected path carries two
            // backslashes before each part.
            Dbf(ruta + "/007CONT/ej02apun.dbf", "CODCUENTA C10", new object[] { "4300001" });
            Assert.StartsWith("Cancelada Importación de Contabilidad", ImportsTests.Importa("GesFincas", "ImportarContabilidad", ""));
            Assert.Equal(new[] { "No existe fichero: " + ruta + "\\\\007CONT\\\\ej02ctas.dbf" }, Ui.LeerMensajes());
            Assert.Empty(ImportsTests.Lista("SHOW TABLES LIKE 'z\\_gesfincas\\_%'"));
        }

        /// <summary>The data files of comunidades, one row each (ctasnif two accounts).</summary>
        static void Datos()
        {
            // The fincasw files only need to exist, so they are written empty.
            foreach (string f in ficheros.Where(f => f.StartsWith("fincasw"))) File.WriteAllText(ruta + "/" + f, "");
            foreach (string f in ficheros.Where(f => f.EndsWith(".dbf")))
                if (f == "ctasnif.dbf") Dbf(ruta + "/" + f, "CODCUENTA C10", new object[] { "4300001" }, new object[] { "5720001" });
                else Dbf(ruta + "/" + f, "NUMCOMU N4,NOMBRE C20" + (f == "comuni.dbf" || f == "pisos.dbf" ? ",OBS M4" : ""), new object[] { 1, "Ñandú", "nota" });
        }

        /// <summary>
        /// Writes a Visual FoxPro table: fields as "NAME C10" (C, N, D, or M with its text in the .fpt,
        /// 64-byte blocks); a value per field.
        /// </summary>
        static void Dbf(string fichero, string campos, params object[][] filas)
        {
            // Each field spec is a name, a space, a type letter and a width, for example "NOMBRE
            // C30".
            string[] c = campos.Split(',');
            Encoding ansi = Encoding.GetEncoding(1252);
            // The first byte marks the table type; the three last-update date bytes are left zero.
            var d = new List<byte> { 0x30, 0, 0, 0 };
            // The memo file starts with a 512-byte header whose byte 7 holds the block size of 64.
            // Memo texts must stay under 65536 bytes, because only two length bytes are written.
            var m = new List<byte>(new byte[512]) { [7] = 64 };
            d.AddRange(BitConverter.GetBytes(filas.Length));
            // Header length is 32 bytes of prefix, 32 per field and the terminator byte: three
            // fields give 33 + 96 = 129.
            d.AddRange(BitConverter.GetBytes((short)(33 + 32 * c.Length)));
            // Record length is one delete-flag byte plus every width, skipping the space and type
            // letter; "CODIGO N5,NOMBRE C30,NOTAS M4" gives 1 + 5 + 30 + 4 = 40.
            d.AddRange(BitConverter.GetBytes((short)(1 + c.Sum(f => int.Parse(f.Substring(f.IndexOf(' ') + 2))))));
            // Twenty reserved bytes bring the fixed prefix to 32 (4 + 4 + 2 + 2 + 20).
            d.AddRange(new byte[20]);
            foreach (string f in c)
            {
                var h = new byte[32];
                Encoding.ASCII.GetBytes(f.Split(' ')[0]).CopyTo(h, 0);
                // Each 32-byte field descriptor holds the name at offset 0, the type letter at 11
                // and the width at 16.
                h[11] = (byte)f.Split(' ')[1][0];
                h[16] = byte.Parse(f.Split(' ')[1].Substring(1));
                d.AddRange(h);
            }
            // 13 ends the field descriptors, right before the first record.
            d.Add(13);
            foreach (object[] fila in filas)
            {
                // A space as delete flag marks the row as not deleted.
                d.Add(32);
                for (int i = 0; i < c.Length; i++)
                {
                    char tipo = c[i].Split(' ')[1][0];
                    int largo = int.Parse(c[i].Split(' ')[1].Substring(1));
                    // Dates become yyyyMMdd to fill a D8 field; an empty string gives a blank date
                    // of eight spaces.
                    string v = fila[i] is DateTime ? ((DateTime)fila[i]).ToString("yyyyMMdd") : Convert.ToString(fila[i], CultureInfo.InvariantCulture);
                    // Numbers are right-aligned and text, including dates, left-aligned to the
                    // field width.
                    if (tipo != 'M') { d.AddRange(ansi.GetBytes(tipo == 'N' ? v.PadLeft(largo) : v.PadRight(largo))); continue; }
                    byte[] b = ansi.GetBytes(v);
                    // The record stores the memo's block number as four little-endian bytes, which
                    // is why memo fields are declared M4; the first memo lands at 512 / 64 = 8.
                    d.AddRange(BitConverter.GetBytes(m.Count / 64));
                    // The block header holds a type of 1 and the text length, both big-endian,
                    // with only the low two length bytes set.
                    m.AddRange(new byte[] { 0, 0, 0, 1, 0, 0, (byte)(b.Length >> 8), (byte)b.Length });
                    m.AddRange(b);
                    // Pads to the next 64-byte boundary: at a count of 524 it adds 63 - 587 % 64 =
                    // 52, reaching 576; at an exact multiple it adds 0.
                    m.AddRange(new byte[63 - (m.Count + 63) % 64]);
                }
            }
            File.WriteAllBytes(fichero, d.ToArray());
            // The .fpt is only written when some field is a memo.
            if (campos.Contains(" M")) File.WriteAllBytes(Path.ChangeExtension(fichero, "fpt"), m.ToArray());
        }
    }
}
