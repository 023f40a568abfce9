using System;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using MySql.Data.MySqlClient;

namespace FincasBox
{
    /// <summary>
    /// Form whose static methods do the import. The designer code only sets its size and icon.
    /// </summary>
    public class Aplifisa : Form
    {
        private System.ComponentModel.IContainer components = null;

        public Aplifisa()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Datos, Gestión and Contabilidad each import every user table of fincasbd, as read from its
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
            string rutaSoft = Program.ruta_software; //ruta de Aplifisa
            string nombre = "fincasbd"; //nombre del fichero de Datos de Aplifisa
            string strFileName = rutaSoft + @"\\" + nombre; //Path de la bbdd fincasbd
            Importar.bw.ReportProgress(1);
            DataTable tablas = new DataTable();
            using (FbConnection cn = new FbConnection(cadena(strFileName)))
            {
                new FbDataAdapter("SELECT TRIM(RDB$RELATION_NAME) FROM RDB$RELATIONS WHERE RDB$SYSTEM_FLAG = 0 AND RDB$VIEW_BLR IS NULL ORDER BY 1", cn).Fill(tablas);
            }
            // Progress rises evenly from 1 to 100 across the tables.
            for (int i = 0; i < tablas.Rows.Count; i++)
            {
                importar_tabla(strFileName, (string)tablas.Rows[i][0]);
                Importar.bw.ReportProgress(1 + 99 * (i + 1) / tablas.Rows.Count);
            }
            Importar.bw.ReportProgress(100);
        }
        /// <summary>
        /// The local Firebird server, connected to as FincasPlus connects.
        /// </summary>
        private static string cadena(string strFileName)
        {
            return @"User=SYSDBA;Password=masterkey;Database=" + strFileName + @";DataSource=localhost;Port=3050;Dialect=3;Charset=NONE;Role=;Connection lifetime=1500;Pooling=true;MinPoolSize=0;MaxPoolSize=50;Packet Size=8192;ServerType=0; ConnectionTimeout=1500";
        }
        /// <summary>
        /// Copies one Firebird table into z_aplifisa_&lt;name&gt; in MySQL, dropped and rebuilt, a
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
                using (FbConnection cnHour = new FbConnection(cadena(strFileName)))
                {
                    new FbDataAdapter("SELECT * FROM \"" + strTable + "\"", cnHour).Fill(table);
                }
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
                    new MySqlCommand("CREATE TABLE `z_aplifisa_" + strTable + "` (" + variableMysqlCrear + "admin_estate_id VARCHAR(50))", connection).ExecuteNonQuery();
                    foreach (DataRow row in table.Rows)
                    {
                        MySqlCommand command = new MySqlCommand("INSERT INTO `z_aplifisa_" + strTable + "` (" + variableMysql + "admin_estate_id) VALUES (" + variableInsert + "@admin_estate_id)", connection);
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
                    new MySqlCommand("DROP TABLE `z_aplifisa_" + tabla + "`", connection).ExecuteNonQuery();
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
                cmd.Parameters.AddWithValue("@tabla", "z_aplifisa_" + Table);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Aplifisa));
            this.SuspendLayout();
            // 
            // Aplifisa
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Aplifisa";
            this.Text = "Aplifisa";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
