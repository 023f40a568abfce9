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
    public class NetFincas : Form
    {
        private System.ComponentModel.IContainer components = null;

        public NetFincas()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Datos, Gestión and Contabilidad each import every user table of Dat.IB, as read from its
        /// catalog: nothing tells the tables of one group from another's.
        /// </summary>
        public static void ImportarDatos()
        {
            importar_tablas("Dat.IB", "z_netfincas_");
        }
        public static void ImportarGestion()
        {
            importar_tablas("Dat.IB", "z_netfincas_");
        }
        public static void ImportarContabilidad()
        {
            importar_tablas("Dat.IB", "z_netfincas_");
        }
        /// <summary>
        /// Imports every user table of the Firebird database nombre (Dat.IB here, fincasbd for
        /// Aplifisa) in Program.ruta_software into prefijo + table.
        /// </summary>
        internal static void importar_tablas(string nombre, string prefijo)
        {
            string strFileName = Program.ruta_software + @"\\" + nombre; //Path de la bbdd
            Importar.bw.ReportProgress(1);
            DataTable tablas = new DataTable();
            using (FbConnection cn = new FbConnection(cadena(strFileName)))
            {
                new FbDataAdapter("SELECT TRIM(RDB$RELATION_NAME) FROM RDB$RELATIONS WHERE RDB$SYSTEM_FLAG = 0 AND RDB$VIEW_BLR IS NULL ORDER BY 1", cn).Fill(tablas);
            }
            // Progress rises evenly from 1 to 100 across the tables.
            for (int i = 0; i < tablas.Rows.Count; i++)
            {
                importar_tabla(strFileName, (string)tablas.Rows[i][0], prefijo);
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
        /// Copies one Firebird table into prefijo + its name in MySQL. A pending cancel skips it.
        /// </summary>
        public static void importar_tabla(string strFileName, string strTable, string prefijo)
        {
            if (Importar.bw.CancellationPending)
            {
                Importar.bw.ReportProgress(0);
            }
            else
            {
                DataTable table = new DataTable();
                using (FbConnection cn = new FbConnection(cadena(strFileName)))
                {
                    new FbDataAdapter("SELECT * FROM \"" + strTable + "\"", cn).Fill(table);
                }
                guardar_tabla(table, prefijo + strTable);
            }
        }
        /// <summary>
        /// The MySQL side of the NetFincas, Aplifisa and CfinH imports: tablaMysql is dropped and
        /// rebuilt, a text column per source column plus admin_estate_id.
        /// </summary>
        internal static void guardar_tabla(DataTable table, string tablaMysql)
        {
            borrar_datos_tabla(tablaMysql);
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
                new MySqlCommand("CREATE TABLE `" + tablaMysql + "` (" + variableMysqlCrear + "admin_estate_id VARCHAR(50))", connection).ExecuteNonQuery();
                foreach (DataRow row in table.Rows)
                {
                    MySqlCommand command = new MySqlCommand("INSERT INTO `" + tablaMysql + "` (" + variableMysql + "admin_estate_id) VALUES (" + variableInsert + "@admin_estate_id)", connection);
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
        /// <summary>
        /// Drops the whole target table when it exists.
        /// </summary>
        private static void borrar_datos_tabla(string tablaMysql)
        {
            if (existe_tabla(tablaMysql))
            {
                using (MySqlConnection connection = new MySqlConnection(Program.sqlFincas))
                {
                    connection.Open();
                    new MySqlCommand("DROP TABLE `" + tablaMysql + "`", connection).ExecuteNonQuery();
                }
            }
        }
        private static bool existe_tabla(String tablaMysql)
        {
            string query = "SELECT COUNT(*) FROM information_schema.tables " +
            "WHERE table_schema = @schema AND table_name = @tabla";
            using (MySqlConnection con = new MySqlConnection(Program.sqlFincas))
            {
                MySqlCommand cmd = new MySqlCommand(query, con);
                cmd.Parameters.AddWithValue("@schema", Program.bdFincas);
                cmd.Parameters.AddWithValue("@tabla", tablaMysql);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetFincas));
            this.SuspendLayout();
            // 
            // NetFincas
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "NetFincas";
            this.Text = "NetFincas";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
