using System;
using System.Windows.Forms;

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
        /// Datos, Gestión and Contabilidad each import every user table of fincasbd, a Firebird
        /// database read as NetFincas reads Dat.IB: nothing tells the tables of one group from
        /// another's.
        /// </summary>
        public static void ImportarDatos()
        {
            NetFincas.importar_tablas("fincasbd", "z_aplifisa_");
        }
        public static void ImportarGestion()
        {
            NetFincas.importar_tablas("fincasbd", "z_aplifisa_");
        }
        public static void ImportarContabilidad()
        {
            NetFincas.importar_tablas("fincasbd", "z_aplifisa_");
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
