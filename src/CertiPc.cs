/*
 * Fills a details list with every certificate from the current user's certificate store when the
 * form loads, one row per certificate. On closing it gives focus back to whichever open form has
 * the name held in Program.form_prev_certipc.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace FincasBox
{
    /// <summary>
    /// Lista los certificados instalados para el usuario actual en este PC. Al cerrarse trae
    /// al frente la ventana que la abrió (Program.form_prev_certipc).
    /// </summary>
    public class CertiPc : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ListView listView1;

        public CertiPc()
        {
            InitializeComponent();
        }

        private void CertiPc_Load(object sender, EventArgs e)
        {
            // Only the location is given, so this opens the user's personal (My) store; read-only
            // access is enough because nothing is added or removed.
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 cert in store.Certificates)
            {
                // The three strings fill the three columns created in InitializeComponent, in that
                // order; the expiry date uses the current culture's short date format.
                listView1.Items.Add(new ListViewItem(new string[] { cert.Subject, cert.SerialNumber, cert.NotAfter.ToShortDateString() }));
            }
            store.Close();
        }

        private void CertiPc_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Application.OpenForms is looked up by form Name; when no open form has that name the
            // indexer gives null and no form is focused.
            Form prev = Application.OpenForms[Program.form_prev_certipc];
            if (prev != null)
            {
                prev.Focus();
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertiPc));
            listView1 = new ListView();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Columns.Add("Titular", 420);
            listView1.Columns.Add("Número de serie", 260);
            listView1.Columns.Add("Válido hasta", 100);
            listView1.Dock = DockStyle.Fill;
            listView1.FullRowSelect = true;
            listView1.Name = "listView1";
            listView1.View = View.Details;
            // 
            // CertiPc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 300);
            this.Controls.Add(listView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CertiPc";
            this.Text = "Certificados instalados en este PC";
            this.Load += new EventHandler(this.CertiPc_Load);
            this.FormClosed += new FormClosedEventHandler(this.CertiPc_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
