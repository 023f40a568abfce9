using System;
using System.Windows.Forms;
using System.Data.Odbc;
using System.Data;
using MySql.Data.MySqlClient;

namespace FincasBox
{
    /// <summary>
    /// Form whose static methods do the import. The designer code only sets its size and icon.
    /// </summary>
    public class CfinH : Form
    {
        private System.ComponentModel.IContainer components = null;

        public CfinH()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Datos, Gestión and Contabilidad each import every user table of VFIN1.MDB, as read from its
        /// catalog: nothing tells the tables of one group from another's.
        /// </summary>
        public static void ImportarDatos()
        {
            importar_tablas();
        }
        public static void ImportarGestion()
        {
            importar_tablas();
        }
        public static void ImportarContabilidad()
        {
            importar_tablas();
        }
        private static void importar_tablas()
        {
            string rutaSoft = Program.ruta_software; //ruta de CfinH
            string nombre = "VFIN1.MDB"; //nombre del fichero de Datos de CfinH
            string strFileName = rutaSoft + @"\\" + nombre; //Path de la bbdd VFIN1.MDB
            Importar.bw.ReportProgress(1);
            OdbcConnection cn = new OdbcConnection(cadena(strFileName));
            cn.Open();
            // Only the user tables: the catalog also lists system tables and queries (VIEW).
            DataRow[] tablas = cn.GetSchema("Tables").Select("TABLE_TYPE = 'TABLE'");
            cn.Close();
            // Progress rises evenly from 1 to 100 across the tables.
            for (int i = 0; i < tablas.Length; i++)
            {
                importar_tabla(strFileName, (string)tablas[i]["TABLE_NAME"]);
                Importar.bw.ReportProgress(1 + 99 * (i + 1) / tablas.Length);
            }
            Importar.bw.ReportProgress(100);
        }
        /// <summary>
        /// The Access driver ("Microsoft Access Driver (*.mdb)"; off Windows, mdbtools' under that name).
        /// </summary>
        private static string cadena(string strFileName)
        {
            return "Driver={Microsoft Access Driver (*.mdb)};DBQ=" + strFileName;
        }
        /// <summary>
        /// Copies one Access table into z_cfinh_&lt;name&gt; in MySQL, dropped and rebuilt, a
        /// text column per source column plus admin_estate_id. A pending cancel skips it.
        /// </summary>
        public static void importar_tabla(string strFileName, string strTable)
        {
            if (Importar.bw.CancellationPending)
            {
                Importar.bw.ReportProgress(0);
            }
            else
            {
                borrar_datos_tabla(strTable);
                DataTable table = new DataTable();
                OdbcConnection cnHour = new OdbcConnection(cadena(strFileName));
                cnHour.Open();
                new OdbcDataAdapter("SELECT * FROM [" + strTable + "]", cnHour).Fill(table);
                cnHour.Close();
                string variableMysqlCrear = "";
                string variableMysql = "";
                string variableInsert = "";
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    variableMysqlCrear += "`" + table.Columns[i].ColumnName + "` TEXT, ";
                    variableMysql += "`" + table.Columns[i].ColumnName + "`, ";
                    variableInsert += "@p" + i + ", ";
                }
                using (MySqlConnection connection = new MySqlConnection(Program.sqlFincas))
                {
                    connection.Open();
                    new MySqlCommand("CREATE TABLE `z_cfinh_" + strTable + "` (" + variableMysqlCrear + "admin_estate_id VARCHAR(50))", connection).ExecuteNonQuery();
                    foreach (DataRow row in table.Rows)
                    {
                        MySqlCommand command = new MySqlCommand("INSERT INTO `z_cfinh_" + strTable + "` (" + variableMysql + "admin_estate_id) VALUES (" + variableInsert + "@admin_estate_id)", connection);
                        for (int i = 0; i < table.Columns.Count; i++)
                        {
                            command.Parameters.AddWithValue("@p" + i, row[i]);
                        }
                        // Every imported row is tagged with the administrator it belongs to.
                        command.Parameters.AddWithValue("@admin_estate_id", Program.admin_estate_id);
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Drops the whole target table when it exists.
        /// </summary>
        private static void borrar_datos_tabla(string tabla)
        {
            if (existe_tabla(tabla))
            {
                using (MySqlConnection connection = new MySqlConnection(Program.sqlFincas))
                {
                    connection.Open();
                    new MySqlCommand("DROP TABLE `z_cfinh_" + tabla + "`", connection).ExecuteNonQuery();
                }
            }
        }
        private static bool existe_tabla(String Table)
        {
            string query = "SELECT COUNT(*) FROM information_schema.tables " +
            "WHERE table_schema = @schema AND table_name = @tabla";
            using (MySqlConnection con = new MySqlConnection(Program.sqlFincas))
            {
                MySqlCommand cmd = new MySqlCommand(query, con);
                cmd.Parameters.AddWithValue("@schema", Program.bdFincas);
                cmd.Parameters.AddWithValue("@tabla", "z_cfinh_" + Table);
                con.Open();
                return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
            }
        }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CfinH));
            this.SuspendLayout();
            // 
            // CfinH
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CfinH";
            this.Text = "CfinH";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
