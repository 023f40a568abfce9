/*
 * Navegador is a browser window that fills itself with a WebView2 control and, on Load, navigates
 * to the address given to its constructor. Each one-line subclass passes its own name, used as
 * both Name and title, together with one of the Program.url_* addresses.
 */
using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace FincasBox
{
    /// <summary>
    /// Ventana con un WebView2 que muestra la dirección que el portal dejó en Program.url_*.
    /// Su Name es el de la subclase, que es como FincasBox y FincasBox2 la buscan abierta.
    /// </summary>
    public class Navegador : Form
    {
        private System.ComponentModel.IContainer components = null;
        private WebView2 webView21;
        private string url;

        /// <summary>
        /// nombre becomes both Name and title, so Application.OpenForms can find the window by that
        /// name.
        /// </summary>
        public Navegador(string nombre, string url)
        {
            InitializeComponent();
            this.Name = nombre;
            this.Text = nombre;
            this.url = url;
        }

        /// <summary>
        /// The handler is async void, as event handlers must be, so any exception from
        /// initialisation or navigation surfaces on the UI thread rather than to a caller.
        /// </summary>
        private async void Navegador_Load(object sender, EventArgs e)
        {
            // Waits for the browser core to be ready before setting Source, so the first
            // navigation goes to an initialised control.
            await webView21.EnsureCoreWebView2Async();
            // url must be an absolute address, or new Uri throws here.
            webView21.Source = new Uri(url);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Navegador));
            webView21 = new WebView2();
            ((System.ComponentModel.ISupportInitialize)(webView21)).BeginInit();
            this.SuspendLayout();
            // 
            // webView21
            // 
            webView21.DefaultBackgroundColor = System.Drawing.Color.White;
            webView21.Dock = DockStyle.Fill;
            webView21.Name = "webView21";
            webView21.ZoomFactor = 1D;
            // 
            // Navegador
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(webView21);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Load += new EventHandler(this.Navegador_Load);
            ((System.ComponentModel.ISupportInitialize)(webView21)).EndInit();
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Each subclass reads its Program.url_* field when it is constructed, so a later change to
    /// that field only affects windows opened afterwards.
    /// </summary>
    public class Tickets : Navegador { public Tickets() : base("Tickets", Program.url_tickets) { } }
    public class Mail : Navegador { public Mail() : base("Mail", Program.url_mail) { } }
    public class Web : Navegador { public Web() : base("Web", Program.url_web) { } }
    public class Editor : Navegador { public Editor() : base("Editor", Program.url_editor) { } }
    public class Agenda : Navegador { public Agenda() : base("Agenda", Program.url_agenda) { } }
    public class Manual : Navegador { public Manual() : base("Manual", Program.url_manual) { } }
}
