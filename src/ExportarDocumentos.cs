/*
 * Exports a community's stored documents to disk. A button asks for a folder, then reads every row
 * of z_documentos for the current Program.admin_estate_id and Program.documents_community_id. Each
 * row becomes a file in that folder, and a message reports how many were written.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace FincasBox
{
    /// <summary>
    /// Escribe en la carpeta que se elige los documentos de la comunidad
    /// Program.documents_community_id guardados por ImportarDocumentos.
    /// </summary>
    public class ExportarDocumentos : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btnCarpeta;
        private FolderBrowserDialog folderBrowserDialog1;

        public ExportarDocumentos()
        {
            InitializeComponent();
        }

        private void btnCarpeta_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog returns before any database connection is opened.
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK) return;
            int contar = 0;
            // conectar_documentos also creates the table if it is missing, so an empty database
            // gives zero rows instead of an error.
            using (MySqlConnection connection = ImportarDocumentos.conectar_documentos())
            {
                MySqlCommand command = connection.CreateCommand();
                // Both ids are matched, so documents of the same community id saved under another
                // admin_estate_id are left out.
                command.CommandText = "SELECT nombre, contenido FROM z_documentos WHERE admin_estate_id = @admin_estate_id AND community_id = @community_id";
                command.Parameters.AddWithValue("@admin_estate_id", Program.admin_estate_id);
                command.Parameters.AddWithValue("@community_id", Program.documents_community_id);
                using (MySqlDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The stored name becomes the file name, and an existing file with that
                        // name is overwritten. Two rows with the same name leave only the last one
                        // on disk, though both are counted.
                        File.WriteAllBytes(Path.Combine(folderBrowserDialog1.SelectedPath, dr.GetString(0)), (byte[])dr["contenido"]);
                        contar++;
                    }
                }
            }
            // When nothing matched, contar is still 0, and the message says the community has no
            // documents.
            MessageBox.Show(contar == 0 ? "La comunidad no tiene documentos." : "Se han exportado " + contar + " documentos.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportarDocumentos));
            btnCarpeta = new Button();
            folderBrowserDialog1 = new FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // btnCarpeta
            // 
            btnCarpeta.Location = new System.Drawing.Point(60, 30);
            btnCarpeta.Name = "btnCarpeta";
            btnCarpeta.Size = new System.Drawing.Size(200, 30);
            btnCarpeta.Text = "Elegir carpeta...";
            btnCarpeta.Click += new EventHandler(this.btnCarpeta_Click);
            // 
            // folderBrowserDialog1
            // 
            folderBrowserDialog1.Description = "Carpeta donde guardar los documentos de la comunidad";
            // 
            // ExportarDocumentos
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 90);
            this.Controls.Add(btnCarpeta);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ExportarDocumentos";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Exportar documentos";
            this.ResumeLayout(false);
        }
    }
}
