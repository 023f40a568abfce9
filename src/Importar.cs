/*
 * Lets the user pick one of five source programs and a folder, checks that the folder holds that
 * program's marker file, saves the choice on a remote service and runs the chosen imports one at a
 * time on a BackgroundWorker. State is shared through static Program fields: software,
 * ruta_software, the 3x2 TareasPendientes grid of task names or "no", and
 * BackGroundWorkerFunction, the task now running. Load restores the saved choice and runs the
 * folder check. Importar fills the grid and starts the first task, and each successful completion
 * starts the next until none is left. After a data import, Continuar closes the form and points
 * the main window's browser at a page picked by program and import kind.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using FirebirdSql.Data.FirebirdClient;

using System.IO;

using MySql.Data.MySqlClient;
using RestSharp;

using Newtonsoft.Json;
using System.Security.Cryptography;

namespace FincasBox
{
    public partial class Importar : Form
    {

        /// <summary>
        /// Wires the shared worker here, so every handler is attached before any click can call
        /// RunWorkerAsync.
        /// </summary>
        public Importar()
        {
            InitializeComponent();

            bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            bw.ProgressChanged += bw_ProgressChanged;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            // Both flags are needed: ReportProgress throws when WorkerReportsProgress is false,
            // and CancelAsync throws when WorkerSupportsCancellation is false.
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

        }

        /// <summary>
        /// Static so cancelarBw can reach it without a form instance. Each new Importar replaces
        /// it, so it holds the worker of the most recently constructed form.
        /// </summary>
        public static BackgroundWorker bw;

        private void Importar_Load(object sender, EventArgs e)
        {

            // Starts locked: Cancelar has nothing to stop, both status icons are hidden, and
            // Importar stays disabled until comprobar_ruta finds the marker file.
            btnCancelar.Enabled = false;

            pictureBox1.Visible = false;
            pictureBox2.Visible = false;
            btnImportar.Enabled = false;

            // May overwrite Program.software and Program.ruta_software with the values the service
            // saved for this user, before the combo box is set from them.
            dame_software();

            // Setting SelectedIndex from its initial -1 raises comboBox1_SelectedIndexChanged,
            // which fills the path box and runs the check. For example, a saved "NetFincas"
            // selects index 1. A name outside these five leaves the combo empty and the path box
            // blank.
            if (Program.software == "GesFincas") comboBox1.SelectedIndex = 0;
            if (Program.software == "NetFincas") comboBox1.SelectedIndex = 1;
            if (Program.software == "FincasPlus") comboBox1.SelectedIndex = 2;
            if (Program.software == "Aplifisa") comboBox1.SelectedIndex = 3;
            if (Program.software == "CfinH") comboBox1.SelectedIndex = 4;

           
            
           // Repeats the check the handler already made. For an unknown program name neither call
           // changes anything, so both icons stay hidden and Importar stays disabled.
           comprobar_ruta(Program.software, Program.ruta_software);
           
          

        }

        /// <summary>
        /// Each program has one marker file that must sit directly in the folder: comuni.dbf,
        /// Dat.IB, DATOS.IDS, fincasbd or VFIN1.MDB. If the file is found, pictureBox1 (valid) is
        /// shown, pictureBox2 is hidden and Importar is enabled; otherwise the reverse. The two
        /// icons sit on nearly the same spot, so only one is ever visible. Any other program name
        /// matches no branch and leaves the form as it was.
        /// </summary>
        private void comprobar_ruta(string software, string ruta)
        {
           
            if (software == "GesFincas")
            {

                // Existe Fichero Comuni.dbf

                string bd = "comuni.dbf";
                string bda = ruta + @"\\" + bd;

                // File.Exists returns false instead of throwing for a null, empty or malformed
                // path or a denied one, so a blank path box just shows the invalid icon.
                if (System.IO.File.Exists(bda))
                {

                    pictureBox1.Visible = true;
                    pictureBox2.Visible = false;
                    btnImportar.Enabled = true;

                  

                }

                else

                {

                    pictureBox2.Visible = true;
                    pictureBox1.Visible = false;
                    btnImportar.Enabled = false;

                 

                }
            }

            if (software == "NetFincas")
            {

                // Existe Fichero Dat.Ib

                string bd = "Dat.IB";
                string bda = ruta + @"\\" + bd;

                if (System.IO.File.Exists(bda))
                {

                    pictureBox1.Visible = true;
                    pictureBox2.Visible = false;
                    btnImportar.Enabled = true;

                   

                }

                else

                {

                    pictureBox2.Visible = true;
                    pictureBox1.Visible = false;
                    btnImportar.Enabled = false;

                   

                }
            }

            if (software == "FincasPlus")
            {

                // Existe Fichero DATOS.IDS

                string bd = "DATOS.IDS";
                string bda = ruta + @"\\" + bd;

                if (System.IO.File.Exists(bda))
                {

                    pictureBox1.Visible = true;
                    pictureBox2.Visible = false;
                    btnImportar.Enabled = true;

                    

                }

                else

                {

                    pictureBox2.Visible = true;
                    pictureBox1.Visible = false;
                    btnImportar.Enabled = false;

                  

                }
            }

            // fincasbd has no extension, so only a file with exactly that name counts. File.Exists
            // is false for a directory of that name.
            if (software == "Aplifisa")
            {

                // Existe Fichero fincasbd

                string bd = "fincasbd";
                string bda = ruta + @"\\" + bd;

                if (System.IO.File.Exists(bda))
                {

                    pictureBox1.Visible = true;
                    pictureBox2.Visible = false;
                    btnImportar.Enabled = true;

                   

                }

                else

                {

                    pictureBox2.Visible = true;
                    pictureBox1.Visible = false;
                    btnImportar.Enabled = false;

                   

                }
            }

            if (software == "CfinH")
            {

                // Existe Fichero VFIN1.MDB

                string bd = "VFIN1.MDB";
                string bda = ruta + @"\\" + bd;

                if (System.IO.File.Exists(bda))
                {

                    pictureBox1.Visible = true;
                    pictureBox2.Visible = false;
                    btnImportar.Enabled = true;

                    

                }

                else

                {

                    pictureBox2.Visible = true;
                    pictureBox1.Visible = false;
                    btnImportar.Enabled = false;

                }
            }


        }

       

        /// <summary>
        /// POSTs userId to the GetSoftwareUser endpoint and copies ruta and software from the JSON
        /// reply into Program. respuesta and error are not read. A reply that lacks those two keys
        /// deserializes to an object whose fields are null, and the nulls are copied over the
        /// current values.
        /// </summary>
        private void dame_software()
        {


            var url = Program.url_importdata + "GetSoftwareUser";
            var client = new RestClient(url);
            var request = new RestRequest("resource/{id}", Method.POST);
            request.AddParameter("userId", Program.user_id);

            

            // If the call fails or the body is empty, datosJson is null and nothing saved is
            // taken: the form opens with what is chosen now.
            IRestResponse response = client.Execute(request);

            var content = response.Content;

            // A non-empty body that is not JSON, such as an HTML error page, makes
            // DeserializeObject throw rather than return null.
            DatosGetSof datosJson = JsonConvert.DeserializeObject<DatosGetSof>(content);

            if (datosJson == null) return;

            Program.ruta_software = datosJson.ruta;
            Program.software = datosJson.software;

        }

        /// <summary>
        /// Shape of the service's JSON reply. Newtonsoft matches these property names to the JSON
        /// keys without regard to case.
        /// </summary>
        private class DatosGetSof
        {
            public string respuesta { get; set; }
            public string error { get; set; }
            public string software { get; set; }
            public string ruta { get; set; }
        }



        /// <summary>
        /// Every known name does the same two things: it shows the current Program.ruta_software
        /// and records the chosen program. The folder is therefore shared across programs.
        /// Switching from GesFincas to NetFincas keeps the same folder and checks it for Dat.IB
        /// instead of comuni.dbf.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            string soft;

            // The DropDownList style means Text is one of the five items, or empty when nothing is
            // selected.
            soft = comboBox1.Text;


            if (soft == "GesFincas")
            {

                textBoxRutaSoftware.Text = Program.ruta_software; 
                Program.software = "GesFincas";
            }

            if (soft == "NetFincas")
            {

                textBoxRutaSoftware.Text = Program.ruta_software;
                Program.software = "NetFincas";
            }

            if (soft == "FincasPlus")
            {

                textBoxRutaSoftware.Text = Program.ruta_software;
                Program.software = "FincasPlus";
            }

            if (soft == "Aplifisa")
            {

                textBoxRutaSoftware.Text = Program.ruta_software;
                Program.software = "Aplifisa";
            }

            if (soft == "CfinH")
            {

                textBoxRutaSoftware.Text = Program.ruta_software;
                Program.software = "CfinH";
            }

            comprobar_ruta(Program.software, Program.ruta_software);

        }

        /// <summary>
        /// Tooltip for the red mark that comprobar_ruta shows when the marker file is missing.
        /// </summary>
        private void pictureBox2_MouseHover(object sender, EventArgs e)
        {
            ToolTip theToolTip = new ToolTip();
            theToolTip.SetToolTip(pictureBox2, "Directorio NO Válido");

        }

        /// <summary>
        /// Tooltip for the mark that comprobar_ruta shows when the marker file is present.
        /// </summary>
        private void pictureBox1_MouseHover(object sender, EventArgs e)
        {
            ToolTip theToolTip = new ToolTip();
            theToolTip.SetToolTip(pictureBox1, "Directorio Válido");
        }

        /// <summary>
        /// Commits whatever is typed in the path box and checks it again, the same as pressing
        /// Enter in the box.
        /// </summary>
        private void picActualiza_Click(object sender, EventArgs e)
        {
            Program.ruta_software = textBoxRutaSoftware.Text;
            comprobar_ruta(Program.software, Program.ruta_software);

        }

        private void picActualiza_MouseHover(object sender, EventArgs e)
        {
            ToolTip theToolTip = new ToolTip();
            theToolTip.SetToolTip(picActualiza, "Pulse aquí para actualizar directorio");
        }

        /// <summary>
        /// Only Enter ('\r') commits the typed path. Typing alone leaves Program.ruta_software and
        /// the Importar button reflecting the last committed path.
        /// </summary>
        private void textBoxRutaSoftware_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return)
            {
                Program.ruta_software = textBoxRutaSoftware.Text;
                comprobar_ruta(Program.software, Program.ruta_software);
            }
        }

        /// <summary>
        /// Uses a file dialog to choose a folder. CheckFileExists and ValidateNames are off, so the
        /// user can open the folder and accept any name, even one that does not exist. Only the
        /// directory part of the result is kept. Cancelling the dialog changes nothing.
        /// </summary>
        private void pictureBox3_Click(object sender, EventArgs e)
        {



            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.ValidateNames = false;
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.RestoreDirectory = true;
            dialog.Filter = "All Files|*.*";
            dialog.Title = "Elija un fichero del directorio ...";

            if (dialog.ShowDialog() == DialogResult.OK)
            {

                // For example, picking C:\Datos\comuni.dbf keeps C:\Datos, which is then committed
                // and checked.
                String FilePath = System.IO.Path.GetDirectoryName(dialog.FileName);

                textBoxRutaSoftware.Text = FilePath;
                Program.ruta_software = FilePath;

                comprobar_ruta(Program.software, Program.ruta_software);
            }

        }

        private void pictureBox3_MouseHover(object sender, EventArgs e)
        {
            ToolTip theToolTip = new ToolTip();
            theToolTip.SetToolTip(pictureBox3, "Pulse aquí para Explorador de Archivos");
        }

        /// <summary>
        /// Saves the user's program and folder through the PutSoftwareUser endpoint, which is where
        /// dame_software reads them on the next open. It then rebuilds the task grid from the check
        /// boxes and starts the first pending task. The completion handler runs the rest.
        /// </summary>
        private void btnImportar_Click(object sender, EventArgs e)
        {
            // Registramos el software del usuario en la base de datos

            var url = Program.url_importdata + "PutSoftwareUser";
            var client = new RestClient(url);
            var request = new RestRequest("resource/{id}", Method.POST);

            request.AddParameter("userId", Program.user_id);
            request.AddParameter("software", Program.software);
            request.AddParameter("ruta", Program.ruta_software);
            

            // The import goes ahead whatever respuesta says, and also when the call fails or the
            // body is empty (datosJson null).
            IRestResponse response = client.Execute(request);

            var content = response.Content;

            DatosPutSof datosJson = JsonConvert.DeserializeObject<DatosPutSof>(content);

            if (datosJson != null && datosJson.respuesta == "Ok")
            {

            };


            // Row 0 holds data, row 1 gestión and row 2 contabilidad. Column 0 holds the task name
            // or "no", and column 1 is always "no". A fresh array each click means leftovers from
            // a cancelled run are dropped. checkBoxGestion is hidden by the designer and starts
            // unchecked, so row 1 is normally "no".
            Program.TareasPendientes = new string[3,2];
            // Crear tareas de importación

            if (checkBoxDatos.Checked)
            {
                Program.TareasPendientes[0, 0] = "ImportarDatos";
                Program.TareasPendientes[0, 1] = "no";
            }
         
            else
            {
                Program.TareasPendientes[0, 0] = "no";
                Program.TareasPendientes[0, 1] = "no";
               
            }
            if (checkBoxGestion.Checked)
            {
                Program.TareasPendientes[1, 0] = "ImportarGestion";
                Program.TareasPendientes[1, 1] = "no";
            }

            else
            {
                Program.TareasPendientes[1, 0] = "no";
                Program.TareasPendientes[1, 1] = "no";

            }
            if (checkBoxConta.Checked)
            {
                Program.TareasPendientes[2, 0] = "ImportarContabilidad";
                Program.TareasPendientes[2, 1] = "no";
            }

            else
            {
                Program.TareasPendientes[2, 0] = "no";
                Program.TareasPendientes[2, 1] = "no";

            }


            // If no box is checked, the scan finds nothing, no worker starts and the form stays
            // editable.
            string alguna_pendiente;
            alguna_pendiente = "no";

            // Row-major scan for the first cell that is not "no". Example: with Datos and
            // Contabilidad checked, ImportarDatos starts now and ImportarContabilidad waits in row
            // 2. Setting i=3 and j=2 ends both loops after one hit, so RunWorkerAsync is called
            // once. A second call on the busy worker would throw.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    if (Program.TareasPendientes[i, j] != "no")
                    {
                        Program.BackGroundWorkerFunction = Program.TareasPendientes[i, j];
                        Program.TareasPendientes[i, j] = "no";
                        i = 3;
                        j = 2;
                        alguna_pendiente = "si";

                        // Locks every input that feeds Program.software, the folder or the task
                        // grid, so none of them can change while DoWork reads them from another
                        // thread.
                        btnCancelar.Enabled = true;

                        checkBoxDatos.Enabled = false;
                        checkBoxGestion.Enabled = false;
                        checkBoxConta.Enabled = false;

                        btnImportar.Enabled = false;

                        textBoxRutaSoftware.Enabled = false;

                        comboBox1.Enabled = false;

                        pictureBox3.Enabled = false;

                        picActualiza.Enabled = false;

                        bw.RunWorkerAsync();


                    }
                }
            }

            if (alguna_pendiente == "no")
            {

            }



        }

        /// <summary>
        /// CancelAsync only sets CancellationPending. DoWork itself reads the flag only after the
        /// import call returns.
        /// </summary>
        private void btnCancelar_Click(object sender, EventArgs e)
        {

            if (bw.IsBusy)
            {
                bw.CancelAsync();
            }
        }

        /// <summary>
        /// Static entry point for code without a form reference. It acts on whatever worker bw
        /// holds at the time.
        /// </summary>
        public static void cancelarBw()
        {


            if (bw.IsBusy)
            {
                bw.CancelAsync();
            }

        }

        private void insertar_datos()
        {

        }

     

        /// <summary>
        /// Runs on a thread-pool thread. It picks the branch by Program.software, then calls the
        /// static Importar method of the matching class named after BackGroundWorkerFunction. An
        /// exception thrown there is caught by BackgroundWorker and arrives as e.Error in
        /// bw_RunWorkerCompleted.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {

          

            // ***************************************************
            // ROTACIÓN DE TAREAS EN SEGUNDO PLANO
            // ***************************************************


            if (Program.software == "GesFincas")
            {
                if (Program.BackGroundWorkerFunction == "ImportarDatos") 
                {
                    GesFincas.ImportarDatos();
                }

                if (Program.BackGroundWorkerFunction == "InsertarGestion") { }

                if (Program.BackGroundWorkerFunction == "ImportarGestion") {

                    GesFincas.ImportarGestion();
                }

                if (Program.BackGroundWorkerFunction == "InsertarGestion") { }

                if (Program.BackGroundWorkerFunction == "ImportarContabilidad") { 
                    
                    GesFincas.ImportarContabilidad();
                }

                if (Program.BackGroundWorkerFunction == "InsertarContabilidad") { }
            }

          

            if (Program.software == "NetFincas")
            {
                if (Program.BackGroundWorkerFunction == "ImportarDatos") { 
                    
                    NetFincas.ImportarDatos();
                }

                if (Program.BackGroundWorkerFunction == "InsertarDatos") { }

                if (Program.BackGroundWorkerFunction == "ImportarGestion") { 
                    
                    NetFincas.ImportarGestion();
                }


                if (Program.BackGroundWorkerFunction == "InsertarGestion") { }

                if (Program.BackGroundWorkerFunction == "ImportarContabilidad") {

                    NetFincas.ImportarContabilidad();
                }
              
                if (Program.BackGroundWorkerFunction == "InsertarContabilidad") { }
            }

           
            if (Program.software == "FincasPlus")
            {
                if (Program.BackGroundWorkerFunction == "ImportarDatos") {

                    FincasPlus.ImportarDatos();
                }

                if (Program.BackGroundWorkerFunction == "InsertarDatos") { }

                if (Program.BackGroundWorkerFunction == "ImportarGestion") {

                    FincasPlus.ImportarGestion();
                }

                if (Program.BackGroundWorkerFunction == "InsertarGestion") { }

                if (Program.BackGroundWorkerFunction == "ImportarContabilidad") {

                    FincasPlus.ImportarContabilidad();
                }

                if (Program.BackGroundWorkerFunction == "InsertarContabilidad") { }
            }

            if (Program.software == "Aplifisa")
            {
                if (Program.BackGroundWorkerFunction == "ImportarDatos") {

                    Aplifisa.ImportarDatos();
                }

                if (Program.BackGroundWorkerFunction == "InsertarDatos") { }

                if (Program.BackGroundWorkerFunction == "ImportarGestion") {

                    Aplifisa.ImportarGestion();
                }
                if (Program.BackGroundWorkerFunction == "InsertarGestion") { }

                if (Program.BackGroundWorkerFunction == "ImportarContabilidad") {

                    Aplifisa.ImportarContabilidad();
                }

                if (Program.BackGroundWorkerFunction == "InsertarContabilidad") { }
            }


            if (Program.software == "CfinH")
            {
                if (Program.BackGroundWorkerFunction == "ImportarDatos") { 
                    
                    CfinH.ImportarDatos();
                }

                if (Program.BackGroundWorkerFunction == "InsertarDatos") { }

                if (Program.BackGroundWorkerFunction == "ImportarGestion") {

                    CfinH.ImportarGestion();
                }

                if (Program.BackGroundWorkerFunction == "InsertarGestion") { }

                if (Program.BackGroundWorkerFunction == "ImportarContabilidad") {

                    CfinH.ImportarContabilidad();
                }


                if (Program.BackGroundWorkerFunction == "InsertarContabilidad") { }
            }

           // -----------------------------------------------------




            if (bw.CancellationPending)
            {
                // Set the e.Cancel flag so that the WorkerCompleted event
                // knows that the process was cancelled.
                e.Cancel = true;

                // Marshalled to bw_ProgressChanged on the UI thread, this resets the bar to zero
                // after a cancel.
                bw.ReportProgress(0);
            }


        }

        /// <summary>
        /// Runs on the UI thread once DoWork ends. A cancel or an error unlocks the form and starts
        /// nothing more. Any tasks still in TareasPendientes are dropped, since the next Importar
        /// click rebuilds the grid. A success chains the next pending task.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // The label names the task that was running when the cancel took effect.
            if (e.Cancelled)
            {

                // The user cancelled the process.

                if (Program.BackGroundWorkerFunction == "ImportarDatos") lblStatus.Text = "Cancelada Importación de Datos. ";   
                if (Program.BackGroundWorkerFunction == "ImportarGestion") lblStatus.Text = "Cancelada Importación de Gestión. ";
                if (Program.BackGroundWorkerFunction == "ImportarContabilidad") lblStatus.Text = "Cancelada Importación de Contabilidad.";

                checkBoxDatos.Enabled = true;
                checkBoxGestion.Enabled = true;
                checkBoxConta.Enabled = true;
                textBoxRutaSoftware.Enabled = true;
                pictureBox3.Enabled = true;
                picActualiza.Enabled = true;
                comboBox1.Enabled = true;
                btnImportar.Enabled = true;
                btnCancelar.Enabled = false;
              

            }
            else if (e.Error != null)
            {
                // There was an error during the operation.

                lblStatus.Text = "Ha ocurrido un error en la importación.";

                checkBoxDatos.Enabled = true;
                checkBoxGestion.Enabled = true;
                checkBoxConta.Enabled = true;
                textBoxRutaSoftware.Enabled = true;
                pictureBox3.Enabled = true;
                picActualiza.Enabled = true;
                comboBox1.Enabled = true;
                btnImportar.Enabled = true;
                btnCancelar.Enabled = false;
            }

            else
            {

                string alguna_pendiente;
                alguna_pendiente = "no";
                // The task just finished: chaining the next one below moves BackGroundWorkerFunction on.
                string terminada = Program.BackGroundWorkerFunction;

                // Same scan as btnImportar_Click. Calling RunWorkerAsync from here works because
                // BackgroundWorker clears its busy state and CancellationPending before raising
                // this event. Continuing the example: after ImportarDatos only row 2 is left, so
                // ImportarContabilidad starts and the controls stay locked. After that one,
                // nothing is found and the form unlocks.
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (Program.TareasPendientes[i,j] != "no")
                        {
                            Program.BackGroundWorkerFunction = Program.TareasPendientes[i, j];
                            Program.TareasPendientes[i, j] = "no";
                            i = 3;
                            j = 2;
                            alguna_pendiente = "si";

                            bw.RunWorkerAsync();


                        }
                    }
                }

                // Controls are unlocked only when the chain is empty. While a task is still queued
                // they stay disabled.
                if (alguna_pendiente == "no")
                {

                    checkBoxDatos.Enabled = true;
                    checkBoxGestion.Enabled = true;
                    checkBoxConta.Enabled = true;
                    textBoxRutaSoftware.Enabled = true;
                    pictureBox3.Enabled = true;
                    picActualiza.Enabled = true;
                    comboBox1.Enabled = true;
                    btnImportar.Enabled = true;
                    btnCancelar.Enabled = false;

                }


                // Uses terminada, not BackGroundWorkerFunction, because the chain may already
                // point at the next task. The completion text stays until that task's first
                // progress report. This runs after the unlock, so a finished data import leaves
                // Importar disabled and shows Continuar instead.
                if (terminada == "ImportarDatos")
                { 
                    lblStatus.Text = "Importación de Datos Completada...";
                    btnImportar.Enabled = false;
                    btnContinuar.Visible = true;
                }

                if (terminada == "ImportarGestion") 
                {
                    lblStatus.Text = "Importación de Gestión Completada...";
                }

                if (terminada == "ImportarContabilidad") 
                { 
                    lblStatus.Text = "Importación de Contabilidad Completada...";

                }
                
            }


        }

        /// <summary>
        /// Runs on the UI thread. ProgressBar keeps its default range of 0 to 100 and throws
        /// ArgumentOutOfRangeException outside it, so import methods must report percentages in
        /// that range. Example: 42 during ImportarDatos shows "Importando Datos ...42%".
        /// </summary>
        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            
            progressBar1.Value = e.ProgressPercentage;

            if (Program.BackGroundWorkerFunction == "ImportarDatos") lblStatus.Text = "Importando Datos ..." + progressBar1.Value.ToString() + "%";
            if (Program.BackGroundWorkerFunction == "ImportarGestion") lblStatus.Text = "Importando Gestión ..." + progressBar1.Value.ToString() + "%"; 
            if (Program.BackGroundWorkerFunction == "ImportarContabilidad") lblStatus.Text = "Importando Contabilidad ..." + progressBar1.Value.ToString() + "%";
            

        }

        /// <summary>
        /// The method keeps running after Close. It then points the main window's webView21 at a
        /// page chosen by Program.software and Program.import, which must be "comunidades" or
        /// "proveedores". Any other value leaves the browser where it was.
        /// </summary>
        private void btnContinuar_Click(object sender, EventArgs e)
        {
            this.Close();

            if (Program.software == "GesFincas")
            {
                if(Program.import == "comunidades") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/select_community_gesfin", UriKind.Absolute);
                if (Program.import == "proveedores") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/import_providers_gesfin", UriKind.Absolute);

            };

            if (Program.software == "NetFincas")
            {
                if (Program.import == "comunidades") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/select_community_netfin", UriKind.Absolute);
                if (Program.import == "proveedores") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/import_providers_netfin", UriKind.Absolute);
            }

            if (Program.software == "FincasPlus")
            {
                if (Program.import == "comunidades") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/select_community_fincasplus", UriKind.Absolute);
                if (Program.import == "proveedores") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/import_providers_fincasplus", UriKind.Absolute);
            }

            if (Program.software == "Aplifisa")
            {
                if (Program.import == "comunidades") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/select_community_aplifisa", UriKind.Absolute);
                if (Program.import == "proveedores") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/import_providers_aplifisa", UriKind.Absolute);
            }

            if (Program.software == "CfinH")
            {
                if (Program.import == "comunidades") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/select_community_cfinh", UriKind.Absolute);
                if (Program.import == "proveedores") FincasBox.webView21.Source = new Uri("https://app.example/communities/Import/import_providers_cfinh", UriKind.Absolute);
            }

        }

        /// <summary>
        /// Same shape as DatosGetSof. Only respuesta is compared, and the result does not change
        /// what happens next.
        /// </summary>
        private class DatosPutSof
        {
            public string respuesta { get; set; }
            public string error { get; set; }
            public string software { get; set; }
            public string ruta { get; set; }
        }



       
    }
}
