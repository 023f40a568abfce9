using System;
using System.Windows.Forms;
using System.Data.Odbc;
using System.Data;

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
        /// Copies one Access table into z_cfinh_&lt;name&gt; in MySQL, as NetFincas does. A pending
        /// cancel skips it.
        /// </summary>
        public static void importar_tabla(string strFileName, string strTable)
        {
            if (Importar.bw.CancellationPending)
            {
                Importar.bw.ReportProgress(0);
            }
            else
            {
                DataTable table = new DataTable();
                OdbcConnection cn = new OdbcConnection(cadena(strFileName));
                cn.Open();
                new OdbcDataAdapter("SELECT * FROM [" + strTable + "]", cn).Fill(table);
                cn.Close();
                NetFincas.guardar_tabla(table, "z_cfinh_" + strTable);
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
