/*
 * Runs each legacy-data import end to end and checks what reaches MySQL. A test first builds a
 * source: a Firebird database made by Fb, or an Access file copied into the test folder. Importa
 * then sets Program's static task fields, builds an Importar window, starts the static Importar.bw
 * worker and waits for it to finish. Lista reads the results from the database behind
 * Program.sqlFincas, where each source table appears as z_<software>_<table> with an added
 * admin_estate_id column. The constructor drops old z_ tables and repoints Program.ruta_software
 * and admin_estate_id before every test, so all tests share those statics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;
using Xunit;

namespace FincasBox.Tests
{
    /// <summary>
    /// FincasPlus, NetFincas, Aplifisa and CfinH imports, run on Importar's worker
    /// as the Importar window runs them, from Firebird databases made here and the Access file
    /// fruit.mdb of the npm package mdb@0.1.0 (.ci/run fetches it to /tmp/fincasbox/fruit.mdb).
    /// </summary>
    public class ImportsTests
    {
        /// <summary>
        /// Counts instances, so each test gets its own folder next to the process id; for example,
        /// process 4321's third test uses /tmp/fincasbox/ImportsTest/4321_3.
        /// </summary>
        static int n;
        /// <summary>A new folder per test: the imports pool their Firebird connections.</summary>
        static string ruta;
        /// <summary>
        /// The first test creates every one of these tables and expects each one copied to
        /// z_fincasplus_&lt;name&gt;.
        /// </summary>
        static readonly string[] tablasFincasPlus = { "FINCAS", "SUBCOMUN", "PISOS", "PARTICIP", "GRUPOS", "CLIENTES", "PROVDRES",
            "COBRO_BASE", "COBRO_BASE_MVTO", "PAGOS", "CONTA_DIARIO", "CONTA_CUENTAS" };

        /// <summary>
        /// Direct libc calls: symlink can create link names that contain literal backslashes, and
        /// chmod sets a numeric mode. Their return codes are ignored.
        /// </summary>
        [DllImport("libc")] static extern int symlink(string destino, string enlace);
        [DllImport("libc")] static extern int chmod(string ruta, int modo);

        public ImportsTests()
        {
            Ui.Limpiar();
            // The increment comes before the concatenation, so the first folder ends in _1, not
            // _0.
            ruta = "/tmp/fincasbox/ImportsTest/" + Process.GetCurrentProcess().Id + "_" + ++n;
            Directory.CreateDirectory(ruta);
            // The Firebird server (user firebird) creates the databases in it.
            chmod(ruta, Convert.ToInt32("777", 8));
            // Drops every table the four imports left in the current database, so SHOW TABLES
            // checks see only this test's tables. The names come back wrapped in backticks because
            // some contain spaces or slashes (for example "Fruit Salad" and "Muffin/Bread").
            foreach (string t in Lista("SELECT CONCAT('`', table_name, '`') FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name REGEXP '^z_(fincasplus|netfincas|aplifisa|cfinh)_'"))
                Lista("DROP TABLE " + t);
            // The imports look for their source files under ruta_software. Every imported row is
            // expected to carry admin_estate_id 5.
            Program.ruta_software = ruta;
            Program.admin_estate_id = "5";
        }

        [Fact]
        public void FincasPlus_importa_datos_gestion_y_contabilidad()
        {
            // Each table gets the same two columns and one row (1, 'Uno'), so each copy must read
            // back as exactly "1|Uno|5".
            var sql = new List<string>();
            foreach (string t in tablasFincasPlus)
                sql.AddRange(new[] { "CREATE TABLE " + t + " (CODIGO INTEGER, NOMBRE VARCHAR(30))", "INSERT INTO " + t + " VALUES (1, 'Uno')" });
            Fb("DATOS.IDS", sql.ToArray());
            Assert.StartsWith("Importación de Datos Completada", Importa("FincasPlus", "ImportarDatos", "comunidades"));
            Assert.StartsWith("Importación de Datos Completada", Importa("FincasPlus", "ImportarDatos", "proveedores"));
            Assert.StartsWith("Importación de Gestión Completada", Importa("FincasPlus", "ImportarGestion", ""));
            Assert.StartsWith("Importación de Contabilidad Completada", Importa("FincasPlus", "ImportarContabilidad", ""));
            // CONCAT_WS joins the columns with '|'. A single row per table also shows that the
            // four runs added no duplicates.
            Assert.All(tablasFincasPlus, t => Assert.Equal(new[] { "1|Uno|5" }, Lista("SELECT CONCAT_WS('|', CODIGO, NOMBRE, admin_estate_id) FROM z_fincasplus_" + t)));
        }

        [Fact]
        public void FincasPlus_reimportar_reconstruye_la_tabla()
        {
            Fb("DATOS.IDS", "CREATE TABLE PROVDRES (CODIGO INTEGER, NOMBRE VARCHAR(30))", "INSERT INTO PROVDRES VALUES (1, 'Uno')");
            Importa("FincasPlus", "ImportarDatos", "proveedores");
            // A null file name reuses the last database. The added column and row appear only if
            // the second import rebuilds the table rather than appending to it.
            Fb(null, "ALTER TABLE PROVDRES ADD NOTAS VARCHAR(10)", "INSERT INTO PROVDRES VALUES (2, 'Dos', 'x')");
            // Counts the other attachments to the database before the second import, for
            // comparison afterwards.
            object conexiones = Conexiones();
            Assert.StartsWith("Importación de Datos Completada", Importa("FincasPlus", "ImportarDatos", "proveedores"));
            // CONCAT_WS skips NULLs, so row 1, whose new NOTAS column is NULL, gives "1|Uno" with
            // no trailing separator.
            Assert.Equal(new[] { "1|Uno", "2|Dos|x" }, Lista("SELECT CONCAT_WS('|', CODIGO, NOMBRE, NOTAS) FROM z_fincasplus_PROVDRES ORDER BY 1"));
            // The first import's connection went back to its pool and served this one.
            Assert.Equal(conexiones, Conexiones());
        }

        [Fact]
        public void NetFincas_importa_cada_tabla_del_catalogo_y_al_repetir_la_reconstruye()
        {
            // The source mixes quoted mixed-case names, a name with a space, DATE and NUMERIC
            // columns, and a view.
            Fb("Dat.IB", "CREATE TABLE RECIBOS (NUM INTEGER, \"Fecha Cobro\" DATE, IMPORTE NUMERIC(9,2))", "INSERT INTO RECIBOS VALUES (7, '2024-03-01', 120.5)",
                "CREATE TABLE \"Notas\" (TEXTO VARCHAR(20))", "INSERT INTO \"Notas\" VALUES ('hola')", "CREATE VIEW VISTA AS SELECT NUM FROM RECIBOS");
            // The first run's result is ignored. The second run must replace the tables, not fail
            // on them or duplicate their rows.
            Importa("NetFincas", "ImportarDatos", "comunidades");
            Assert.StartsWith("Importación de Datos Completada", Importa("NetFincas", "ImportarDatos", "comunidades"));
            // Only two tables appear, so the view VISTA is not copied, and the table names keep
            // their case.
            Assert.Equal(new[] { "z_netfincas_Notas", "z_netfincas_RECIBOS" }, Lista("SHOW TABLES LIKE 'z\\_netfincas\\_%'"));
            Assert.Equal(new[] { "7|2024-03-01 00:00:00|120.5|5" }, Lista("SELECT CONCAT_WS('|', NUM, `Fecha Cobro`, IMPORTE, admin_estate_id) FROM z_netfincas_RECIBOS"));
            Assert.Equal(new[] { "hola|5" }, Lista("SELECT CONCAT_WS('|', TEXTO, admin_estate_id) FROM z_netfincas_Notas"));
        }

        [Fact]
        public void Aplifisa_importa_cada_tabla_del_catalogo()
        {
            // APUNTES stays empty, yet it must still be created in MySQL.
            Fb("fincasbd", "CREATE TABLE CUENTAS (CODIGO VARCHAR(10))", "INSERT INTO CUENTAS VALUES ('4300001')", "INSERT INTO CUENTAS VALUES ('5720001')",
                "CREATE TABLE APUNTES (ID INTEGER)");
            Assert.StartsWith("Importación de Contabilidad Completada", Importa("Aplifisa", "ImportarContabilidad", ""));
            Assert.Equal(new[] { "z_aplifisa_APUNTES", "z_aplifisa_CUENTAS" }, Lista("SHOW TABLES LIKE 'z\\_aplifisa\\_%'"));
            Assert.Equal(new[] { "4300001|5", "5720001|5" }, Lista("SELECT CONCAT_WS('|', CODIGO, admin_estate_id) FROM z_aplifisa_CUENTAS ORDER BY 1"));
        }

        [Fact]
        public void CfinH_importa_cada_tabla_del_fichero_access()
        {
            // The Access file gets the name the import expects, with the same backslash-named link
            // that Fb makes for Firebird files.
            File.Copy("/tmp/fincasbox/fruit.mdb", ruta + "/VFIN1.MDB");
            symlink(ruta + "/VFIN1.MDB", ruta + "\\\\VFIN1.MDB");
            Assert.StartsWith("Importación de Gestión Completada", Importa("CfinH", "ImportarGestion", ""));
            Assert.Equal(new[] { "z_cfinh_Dried", "z_cfinh_Fruit", "z_cfinh_Fruit Salad", "z_cfinh_Muffin/Bread", "z_cfinh_Veggie Salad" }, Lista("SHOW TABLES LIKE 'z\\_cfinh\\_%'"));
            // All 37 rows of Fruit must arrive, not just the first.
            Assert.Equal(new[] { "37" }, Lista("SELECT COUNT(*) FROM `z_cfinh_Fruit`"));
            Assert.Equal(new[] { "Apple|2|12|2|5" }, Lista("SELECT CONCAT_WS('|', Fruit, Fiber, Sugar, `Vit A`, admin_estate_id) FROM `z_cfinh_Fruit` WHERE Fruit = 'Apple'"));
        }

        [Fact]
        public void Cancelar_antes_salta_las_tablas_que_quedan()
        {
            Fb("fincasbd", "CREATE TABLE CUENTAS (CODIGO VARCHAR(10))");
            // A fresh worker with cancellation already requested. ImportarDatos runs directly on
            // the test thread, so no table must be created if the import checks for cancellation
            // before each table.
            Importar.bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            Importar.bw.CancelAsync();
            Aplifisa.ImportarDatos();
            Assert.Empty(Lista("SHOW TABLES LIKE 'z\\_aplifisa\\_%'"));
        }

        /// <summary>Runs one import on a new Importar window's worker; gives the status text and any error.</summary>
        internal static string Importa(string software, string tarea, string import)
        {
            // These statics tell Importar what to run. BackGroundWorkerFunction holds the name of
            // the import method the worker calls.
            Program.software = software;
            Program.import = import;
            Program.BackGroundWorkerFunction = tarea;
            // A new 3×2 array of "no" on every call, so nothing an earlier import left in it
            // carries over.
            Program.TareasPendientes = new string[3, 2] { { "no", "no" }, { "no", "no" }, { "no", "no" } };
            Importar ventana = Ui.Run(() => new Importar());
            Exception error = null;
            bool fin = false;
            // The handler is attached before RunWorkerAsync, so a fast completion cannot be
            // missed. It records e.Error so the caller sees a failure rather than a timeout.
            Importar.bw.RunWorkerCompleted += (s, e) => { error = e.Error; fin = true; };
            Ui.Run(() => Importar.bw.RunWorkerAsync());
            // Waits up to 60 000 ms for RunWorkerCompleted.
            Ui.Esperar(() => fin, 60000);
            // lblStatus is found by name through all nested controls and read on the UI thread.
            string estado = Ui.Run(() => ventana.Controls.Find("lblStatus", true)[0].Text);
            Ui.Run(() => ventana.Dispose());
            // A null error adds nothing, so a success gives only the status text. On a failure the
            // exception text follows the status and shows in any failed StartsWith.
            return estado + error;
        }

        static string fbActual;

        /// <summary>
        /// Makes the Firebird database ruta/fichero (null: the last one made) and runs the statements in
        /// it. The program names it ruta\\fichero, so a link by that literal name stands beside ruta.
        /// </summary>
        internal static void Fb(string fichero, params string[] sql)
        {
            if (fichero != null)
            {
                // Pooling=false closes this helper's own connections, so they never count in
                // Conexiones.
                fbActual = "User=SYSDBA;Password=masterkey;DataSource=localhost;Port=3050;Charset=NONE;Pooling=false;Database=" + ruta + "/" + fichero;
                // Page size 4096, forced writes on, and any existing file is overwritten.
                FbConnection.CreateDatabase(fbActual, 4096, true, true);
                symlink(ruta + "/" + fichero, ruta + "\\\\" + fichero);
            }
            using (var c = new FbConnection(fbActual))
            {
                c.Open();
                // Runs each statement as its own command, in the order given.
                foreach (string s in sql) new FbCommand(s, c).ExecuteNonQuery();
            }
        }

        /// <summary>The connections open on the last Firebird database made, but this one.</summary>
        static object Conexiones()
        {
            using (var c = new FbConnection(fbActual))
            {
                c.Open();
                // MON$SYSTEM_FLAG = 0 leaves out the server's own attachments, and
                // CURRENT_CONNECTION leaves out this query's. The boxed count is compared with
                // Assert.Equal(object, object).
                return new FbCommand("SELECT COUNT(*) FROM MON$ATTACHMENTS WHERE MON$SYSTEM_FLAG = 0 AND MON$ATTACHMENT_ID <> CURRENT_CONNECTION", c).ExecuteScalar();
            }
        }

        /// <summary>The first column of each row the statement returns.</summary>
        internal static List<string> Lista(string sql)
        {
            var filas = new List<string>();
            using (var c = new MySqlConnection(Program.sqlFincas))
            {
                c.Open();
                using (var r = new MySqlCommand(sql, c).ExecuteReader())
                    while (r.Read()) filas.Add(Convert.ToString(r[0], System.Globalization.CultureInfo.InvariantCulture));
            }
            // Statements that return no rows, such as DROP TABLE, give an empty list.
            return filas;
        }
    }
}
