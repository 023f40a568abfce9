/*
 * Copies tables from the Firebird database file DATOS.IDS, found in the folder held in
 * Program.ruta_software, into MySQL tables named with the prefix z_fincasplus_. ImportarDatos,
 * ImportarGestion and ImportarContabilidad each choose a fixed list of tables. They call
 * importar_tabla once per table and report a percentage through the shared Importar.bw background
 * worker after each one. importar_tabla first drops the previous copy through borrar_datos_tabla,
 * which checks for it with existe_tabla. It then loads the whole source table, creates a MySQL
 * table with every column as VARCHAR plus tag columns, and inserts each row with parameters.
 * Importar.bw must be set, with progress reporting enabled, before any of these run.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using MySql.Data.MySqlClient;
using System.ComponentModel;
using Microsoft.Win32;
using System.Media;
using Microsoft.Web.WebView2.WinForms;
using System.Data.Common;
using System.Threading;

namespace FincasBox
{
    /// <summary>
    /// The form itself only sets its size, icon and title; all import work is done by the static
    /// methods, which use no instance state.
    /// </summary>
    public class FincasPlus : Form
    {
        private System.ComponentModel.IContainer components = null;

        public FincasPlus()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Program.import selects the set: "comunidades" copies six tables in a fixed order with
        /// progress rising by 15 per table, and "proveedores" copies only PROVDRES. Any other value
        /// copies nothing and leaves progress at 1.
        /// </summary>
        public static void ImportarDatos()
        {
            string rutaSoft = Program.ruta_software; //ruta de Fincas+
            string nombre = "DATOS.IDS"; //nombre del fichero de Datos de Fincas+
            // The verbatim literal inserts two backslash characters, so a ruta of C:\App gives
            // C:\App\\DATOS.IDS.
            string strFileName = rutaSoft + @"\\" + nombre; //Path de la bbdd DATOS.IDS
            // Reporting 1 before the first copy shows the import has started, since a single table
            // can take long.
            Importar.bw.ReportProgress(1);
            if (Program.import == "comunidades")
            {
                string strTable = "FINCAS";
                // With conta "no" the target name comes from strTable, so the comunidad "0" and
                // the null ejercicio and tablaMysql have no effect here.
                importar_tabla(strFileName, strTable, "no", "0", null, null);
                Importar.bw.ReportProgress(15);
                strTable = "SUBCOMUN";
                importar_tabla(strFileName, strTable, "no", "0", null, null);
                Importar.bw.ReportProgress(30);
                strTable = "PISOS";
                importar_tabla(strFileName, strTable, "no", "0", null, null);
                Importar.bw.ReportProgress(45);
                strTable = "PARTICIP";
                importar_tabla(strFileName, strTable, "no", "0", null, null);
                Importar.bw.ReportProgress(60);
                strTable = "GRUPOS";
                importar_tabla(strFileName, strTable, "no", "0", null, null);
                Importar.bw.ReportProgress(75);
                strTable = "CLIENTES";
                importar_tabla(strFileName, strTable, "no", "0", null, null);
                Importar.bw.ReportProgress(100);
            }
            if (Program.import == "proveedores")
            {
                string strTable = "PROVDRES";
                importar_tabla(strFileName, strTable, "no", "0", null, null);
                Importar.bw.ReportProgress(100);
            }
        }
        /// <summary>
        /// Copies the three billing and payment tables in order, reporting 33, 66 and 100 after
        /// each.
        /// </summary>
        public static void ImportarGestion()
        {
            string rutaSoft = Program.ruta_software; //ruta de Fincas+
            string nombre = "DATOS.IDS"; //nombre del fichero de Datos de Fincas+
            string strFileName = rutaSoft + @"\\" + nombre; //Path de la bbdd DATOS.IDS
            Importar.bw.ReportProgress(1);
            string strTable = "COBRO_BASE";
            importar_tabla(strFileName, strTable, "no", "0", null, null);
            Importar.bw.ReportProgress(33);
            strTable = "COBRO_BASE_MVTO";
            importar_tabla(strFileName, strTable, "no", "0", null, null);
            Importar.bw.ReportProgress(66);
            strTable = "PAGOS";
            importar_tabla(strFileName, strTable, "no", "0", null, null);
            Importar.bw.ReportProgress(100);
        }
        /// <summary>
        /// Copies the journal and accounts tables, reporting 50 and 100. conta is "no", so these
        /// tables get no com_gesfincas_id or ejer_gesfincas columns.
        /// </summary>
        public static void ImportarContabilidad()
        {
            string rutaSoft = Program.ruta_software; //ruta de Fincas+
            string nombre = "DATOS.IDS"; //nombre del fichero de Datos de Fincas+
            string strFileName = rutaSoft + @"\\" + nombre; //Path de la bbdd DATOS.IDS
            Importar.bw.ReportProgress(1);
            string strTable = "CONTA_DIARIO";
            importar_tabla(strFileName, strTable, "no", "0", null, null);
            Importar.bw.ReportProgress(50);
            strTable = "CONTA_CUENTAS";
            importar_tabla(strFileName, strTable, "no", "0", null, null);
            Importar.bw.ReportProgress(100);
        }
        /// <summary>
        /// conta is expected to be "si" or "no". With "si" the MySQL name comes from tablaMysql,
        /// and each row also gets com_gesfincas_id and ejer_gesfincas, filled from comunidad and
        /// ejercicio. With "no" the name comes from strTable and only admin_estate_id is added.
        /// </summary>
        public static void importar_tabla(string strFileName, string strTable, string conta, string comunidad, string ejercicio, string tablaMysql) //strFileName: Ruta de la bbdd en Fincas, strTable: tabla a importar
        {
            // Cancellation is checked only when a table starts, so a table already being copied
            // runs to the end. Each later call in the caller's list then just reports 0, while the
            // caller's own progress reports still follow.
            if (Importar.bw.CancellationPending)
            {
                Importar.bw.ReportProgress(0);
            }
            else
            {
                // The old copy is dropped before the source is read, so the target is rebuilt from
                // the current column list on every run.
                if (conta == "si")
                {
                    borrar_datos_tabla(tablaMysql, conta, comunidad, ejercicio);
                }
                else
                {
                    borrar_datos_tabla(strTable, conta, null, null);
                }

                string query, queryCrear;
                string[] columnNames;

                int numerocolumnas, contar;
                string variableMysqlCrear = "";
                string variableMysql = "";
                string variableInsert = "";
                // Opens the file named by strFileName through a Firebird server on localhost port
                // 3050 with dialect 3. Pooling lets the per-table calls reuse connections.
                string connectionString = @"User=SYSDBA;Password=masterkey;Database=" + strFileName + @";DataSource=localhost;Port=3050;Dialect=3;Charset=NONE;Role=;Connection lifetime=1500;Pooling=true;MinPoolSize=0;MaxPoolSize=50;Packet Size=8192;ServerType=0; ConnectionTimeout=1500";
                using FbConnection cn = new FbConnection(connectionString);
                cn.Open();

                //We create SQL command
                query = "SELECT * FROM " + strTable;
                using FbDataAdapter adpt = new FbDataAdapter(query, cn);
                using FbCommandBuilder builder = new FbCommandBuilder(adpt);

                //Fill dataset
                DataSet ds = new DataSet();
                ds.Locale = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Fill loads every row of the source table into memory at once; the result is
                // ds.Tables[0].
                adpt.Fill(ds);

                // A source with no columns creates and inserts nothing, but the drop above has
                // already happened.
                if (ds.Tables[0].Columns.Count > 0)
                {
                    DataTable table = ds.Tables[0];
                    contar = 0;
                    // The loop count equals table.Columns.Count and sizes columnNames.
                    foreach (DataColumn column in table.Columns)
                    {
                        contar = contar + 1;
                    }
                    numerocolumnas = contar;

                    columnNames = new string[numerocolumnas];
                    MySqlCommand command2;

                    //Construimos queryCrear, variable necesaria para crear la tabla en MySql y query, variable necesaria para insertar los registros en la tabla
                    if (strTable == "PROVDRES" || strTable == "CLIENTES")
                    {
                        contar = 0;
                        foreach (DataColumn column in table.Columns)
                        {
                            columnNames[contar] = column.ColumnName;
                            // Only the last column takes no trailing comma and instead appends the
                            // tag columns, so all three strings close without a dangling
                            // separator.
                            if (numerocolumnas != contar + 1)
                            {
                                variableMysqlCrear = variableMysqlCrear + columnNames[contar] + " VARCHAR(250), ";
                                variableMysql = variableMysql + columnNames[contar] + ", ";
                                variableInsert = variableInsert + "@" + columnNames[contar] + ", ";
                            }
                            else
                            {
                                if (conta == "no")
                                {
                                    variableMysqlCrear = variableMysqlCrear + columnNames[contar] + " VARCHAR(250), admin_estate_id VARCHAR(50) ";
                                    variableMysql = variableMysql + columnNames[contar] + ", admin_estate_id ";
                                    variableInsert = variableInsert + "@" + columnNames[contar] + ", @admin_estate_id ";
                                }
                                else
                                {
                                    // ejer_gesfincas is limited to 10 characters, while the other
                                    // tag columns allow 50.
                                    variableMysqlCrear = variableMysqlCrear + columnNames[contar] + " VARCHAR(250), admin_estate_id VARCHAR(50), com_gesfincas_id VARCHAR(50), ejer_gesfincas VARCHAR(10) ";
                                    variableMysql = variableMysql + columnNames[contar] + ", admin_estate_id, com_gesfincas_id, ejer_gesfincas ";
                                    variableInsert = variableInsert + "@" + columnNames[contar] + ", @admin_estate_id, @com_gesfincas_id, @ejer_gesfincas ";
                                }
                            }
                            contar = contar + 1;
                        }
                    }
                    else
                    {
                        contar = 0;
                        foreach (DataColumn column in table.Columns)
                        {
                            columnNames[contar] = column.ColumnName;
                            if (numerocolumnas != contar + 1)
                            {
                                variableMysqlCrear = variableMysqlCrear + columnNames[contar] + " VARCHAR(50), ";
                                variableMysql = variableMysql + columnNames[contar] + ", ";
                                variableInsert = variableInsert + "@" + columnNames[contar] + ", ";
                            }
                            else
                            {
                                if (conta == "no")
                                {
                                    variableMysqlCrear = variableMysqlCrear + columnNames[contar] + " VARCHAR(50), admin_estate_id VARCHAR(50) "; 
                                    variableMysql = variableMysql + columnNames[contar] + ", admin_estate_id ";
                                    variableInsert = variableInsert + "@" + columnNames[contar] + ", @admin_estate_id ";
                                }
                                else
                                {
                                    variableMysqlCrear = variableMysqlCrear + columnNames[contar] + " VARCHAR(50), admin_estate_id VARCHAR(50), com_gesfincas_id VARCHAR(50), ejer_gesfincas VARCHAR(10) ";
                                    variableMysql = variableMysql + columnNames[contar] + ", admin_estate_id, com_gesfincas_id, ejer_gesfincas ";
                                    variableInsert = variableInsert + "@" + columnNames[contar] + ", @admin_estate_id, @com_gesfincas_id, @ejer_gesfincas ";
                                }
                            }
                            contar = contar + 1;
                        }
                    }

                    using MySqlConnection connection = new MySqlConnection(Program.sqlFincas);
                    connection.Open();

                    if (conta == "si")
                    {
                        // After the drop the table normally does not exist, so this creates it
                        // fresh; IF NOT EXISTS avoids an error if it is still there.
                        queryCrear = "CREATE TABLE IF NOT EXISTS z_fincasplus_" + tablaMysql + "(" + variableMysqlCrear + ")";
                    }
                    else
                    {
                        queryCrear = "CREATE TABLE IF NOT EXISTS z_fincasplus_" + strTable + "(" + variableMysqlCrear + ")";
                    }


                    command2 = connection.CreateCommand();
                    command2.CommandText = queryCrear;

                    //Ejecutamos el comando para crear la tabla
                    command2.ExecuteNonQuery();

                    // Each source row becomes its own INSERT command, executed one at a time. The
                    // SQL text is the same for every row; only the parameter values change.
                    foreach (DataRow row in table.Rows)
                    {
                        using MySqlCommand command = connection.CreateCommand();
                        if (conta == "si")
                        {
                            query = "INSERT INTO z_fincasplus_" + tablaMysql + " (" + variableMysql + ") VALUES (" + variableInsert + ")";
                        }
                        else
                        {
                            query = "INSERT INTO z_fincasplus_" + strTable + " (" + variableMysql + ") VALUES (" + variableInsert + ")";
                        }
                        command.CommandText = query;

                        //Creamos parámetros a insertar si procede
                        contar = 0;
                        // Parameter names are built as "@" plus the column name, matching the
                        // placeholders in variableInsert. Each value is the source row's object
                        // for that column.
                        foreach (DataColumn column in table.Columns)
                        {
                            columnNames[contar] = column.ColumnName;
                            command.Parameters.AddWithValue("@" + columnNames[contar], row[columnNames[contar]]);
                            contar = contar + 1;
                        }

                        // Every row is tagged with the administrator id, so data from different
                        // administrators can share one table.
                        command.Parameters.AddWithValue("@admin_estate_id", Program.admin_estate_id);
                        if (conta == "si")
                        {
                            command.Parameters.AddWithValue("@com_gesfincas_id", comunidad);
                            command.Parameters.AddWithValue("@ejer_gesfincas", ejercicio);
                        }

                        // A timeout of 0 lets a single insert wait without limit.
                        command.CommandTimeout = 0;

                        command.ExecuteNonQuery();
                    }

                }
            }
        }
        /// <summary>
        /// Both branches build the same DROP, so the whole z_fincasplus_ table is removed whatever
        /// comunidad and ejercicio hold. Nothing is done when the table is absent.
        /// </summary>
        private static void borrar_datos_tabla(string tabla, string conta, string comunidad, string ejercicio)
        {
            if (existe_tabla(tabla))
            {
                string query;
                using MySqlConnection connection = new MySqlConnection(Program.sqlFincas);
                connection.Open();
                if (conta == "no")
                {
                    query = "DROP TABLE z_fincasplus_" + tabla;
                }
                else
                {
                    query = "DROP TABLE z_fincasplus_" + tabla;
                }
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = query;
                //Ejecutamos el comando 
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Counts matching rows in information_schema.tables for schema Program.bdFincas and the
        /// prefixed name. It returns true only for a count of exactly 1; a count of 0, any other
        /// count, or no row gives false.
        /// </summary>
        private static bool existe_tabla(String Table)
        {
            string query = "SELECT COUNT(*) FROM information_schema.tables " +
            "WHERE table_schema = @schema AND table_name = @tabla";
            using (MySqlConnection con = new MySqlConnection(Program.sqlFincas))
            {
                MySqlCommand cmd = new MySqlCommand(query, con);
                cmd.Parameters.AddWithValue("@schema", Program.bdFincas);
                cmd.Parameters.AddWithValue("@tabla", "z_fincasplus_" + Table);
                con.Open();
                MySqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    int count = dr.GetInt32(0);
                    if (count == 0)
                    {
                        return false;
                    }
                    else if (count == 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Disposes designer components only on explicit disposal, then lets the base form release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FincasPlus));
            this.SuspendLayout();
            // 
            // FincasPlus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FincasPlus";
            this.Text = "FincasPlus";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
