/*
 * Stores files the user picks as documents of the current community. conectar_documentos opens the
 * admin_fincas connection and makes sure z_documentos exists; ExportarDocumentos uses it too. The
 * button's handler then inserts one row per chosen file, holding the admin id, the community id,
 * the bare file name and the full contents.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace FincasBox
{
    /// <summary>
    /// Guarda los archivos que se eligen como documentos de la comunidad
    /// Program.documents_community_id en la tabla z_documentos de admin_fincas.
    /// </summary>
    public class ImportarDocumentos : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button btnSeleccionar;
        private OpenFileDialog openFileDialog1;

        public ImportarDocumentos()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Abre la conexión a admin_fincas y crea la tabla de documentos si no existe.
        /// </summary>
        public static MySqlConnection conectar_documentos()
        {
            // The connection is returned open; the caller owns it and disposes it, as both
            // handlers do with a using block.
            MySqlConnection connection = new MySqlConnection(Program.sqlFincas);
            connection.Open();
            MySqlCommand command = connection.CreateCommand();
            // IF NOT EXISTS makes the call repeatable, so every connection can run it before any
            // query without harm.
            command.CommandText = "CREATE TABLE IF NOT EXISTS z_documentos (id INT AUTO_INCREMENT PRIMARY KEY, admin_estate_id VARCHAR(50), community_id VARCHAR(50), nombre VARCHAR(255), contenido LONGBLOB)";
            command.ExecuteNonQuery();
            return connection;
        }

        private void btnSeleccionar_Click(object sender, EventArgs e)
        {
            // If the dialog is cancelled, nothing is inserted and no message appears.
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            using (MySqlConnection connection = conectar_documentos())
            {
                foreach (string fichero in openFileDialog1.FileNames)
                {
                    // A new command per file keeps each insert's parameters separate; reusing one
                    // command would make AddWithValue add duplicate names.
                    MySqlCommand command = connection.CreateCommand();
                    command.CommandText = "INSERT INTO z_documentos (admin_estate_id, community_id, nombre, contenido) VALUES (@admin_estate_id, @community_id, @nombre, @contenido)";
                    command.Parameters.AddWithValue("@admin_estate_id", Program.admin_estate_id);
                    command.Parameters.AddWithValue("@community_id", Program.documents_community_id);
                    // Only the file name is stored, without its folder, so importing the same name
                    // twice gives two rows that export to a single file.
                    command.Parameters.AddWithValue("@nombre", Path.GetFileName(fichero));
                    // The whole file is read into memory and sent as one LONGBLOB value.
                    command.Parameters.AddWithValue("@contenido", File.ReadAllBytes(fichero));
                    command.ExecuteNonQuery();
                }
            }
            // The count is the number of files chosen. The message is reached only if every insert
            // succeeded, because an exception leaves the handler before this line.
            MessageBox.Show("Se han importado " + openFileDialog1.FileNames.Length + " documentos.");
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportarDocumentos));
            btnSeleccionar = new Button();
            openFileDialog1 = new OpenFileDialog();
            this.SuspendLayout();
            // 
            // btnSeleccionar
            // 
            btnSeleccionar.Location = new System.Drawing.Point(60, 30);
            btnSeleccionar.Name = "btnSeleccionar";
            btnSeleccionar.Size = new System.Drawing.Size(200, 30);
            btnSeleccionar.Text = "Seleccionar documentos...";
            btnSeleccionar.Click += new EventHandler(this.btnSeleccionar_Click);
            // 
            // openFileDialog1
            // 
            openFileDialog1.Multiselect = true;
            openFileDialog1.Title = "Documentos de la comunidad";
            // 
            // ImportarDocumentos
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 90);
            this.Controls.Add(btnSeleccionar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ImportarDocumentos";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Importar documentos";
            this.ResumeLayout(false);
        }
    }
}
