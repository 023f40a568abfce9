/*
 * Shows a small waiting window and, once it is on screen, runs GesFincas.login. If Program.group
 * then equals "11", it hides itself and opens the main FincasBox window; otherwise it closes.
 */
using System;
using System.Windows.Forms;

namespace FincasBox
{
    /// <summary>
    /// First window: runs the login check and, for the group let in, opens FincasBox.
    /// </summary>
    public class Login : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label lblLogin;

        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shown fires after the window is first displayed, so the waiting label is visible while
        /// the login check runs.
        /// </summary>
        private void Login_Shown(object sender, EventArgs e)
        {
            GesFincas.login();
            if (Program.group == "11")
            {
                // The window is hidden rather than closed, so it stays in Application.OpenForms
                // behind the main window.
                this.Hide();
                FincasBox formFincasBox = new FincasBox();
                formFincasBox.Show();
            }
            else
            {
                this.Close();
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
            this.lblLogin = new Label();
            this.SuspendLayout();
            // 
            // lblLogin
            // 
            this.lblLogin.Dock = DockStyle.Fill;
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Text = "Comprobando usuario ...";
            this.lblLogin.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 80);
            this.Controls.Add(this.lblLogin);
            this.Name = "Login";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FincasBox";
            this.Shown += new EventHandler(this.Login_Shown);
            this.ResumeLayout(false);
        }
    }
}
