/*
 * Drives the Importar window on the UI thread, as a user would. Abrir opens it through the
 * portal's import message. C finds controls by name, and Estado sums up the valid icon, the
 * invalid icon and the Importar button in one string. Teclear and Pulsar raise Control's protected
 * key and click handlers by reflection, because typing or clicking an icon has no public trigger.
 * Tests then wait on lblStatus for the background worker's outcome and check the FincasPlus
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace FincasBox.Tests
{
    /// <summary>
    /// The Importar window as a person uses it, opened by the portal's message in the main
    /// window, with the portal stand-in (stubs/Portal) keeping each user's program and folder, and a
    /// FincasPlus database made by ImportsTests' helpers.
    /// </summary>
    public class ImportarTests
    {
        readonly string ruta;
        Importar ventana;

        public ImportarTests()
        {
            // The ImportsTests constructor is run only for its setup, after which
            // Program.ruta_software holds the prepared folder that ruta keeps.
            new ImportsTests();
            ruta = Program.ruta_software;
            // DATOS.IDS gets one provider and two accounting tables with one row each, which the
            // Datos and Contabilidad imports copy.
            ImportsTests.Fb("DATOS.IDS", "CREATE TABLE PROVDRES (CODIGO INTEGER, NOMBRE VARCHAR(30))", "INSERT INTO PROVDRES VALUES (1, 'Uno')",
                "CREATE TABLE CONTA_DIARIO (ASIENTO INTEGER)", "INSERT INTO CONTA_DIARIO VALUES (7)",
                "CREATE TABLE CONTA_CUENTAS (CUENTA VARCHAR(10))", "INSERT INTO CONTA_CUENTAS VALUES ('4300001')");
            InicioTests.AbrirPrincipal();
            // Any Importar left open by an earlier test is closed, so Abrir finds only the new
            // one.
            Ui.CerrarTodo<Importar>();
            // A user the portal has nothing saved for.
            Program.user_id = "t" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void Sin_nada_guardado_nada_elegido_y_la_carpeta_se_comprueba_para_el_programa_elegido()
        {
            Abrir();
            // Nothing is selected and the folder box is empty, so neither icon shows and Importar
            // is disabled.
            Assert.Equal(-1, Ui.Run(() => C<ComboBox>("comboBox1").SelectedIndex));
            Assert.Equal("", Ui.Run(() => C<TextBox>("textBoxRutaSoftware").Text));
            Assert.Equal("--disabled", Estado());

            // Index 2 is the FincasPlus entry, and choosing it sets Program.software at once.
            Ui.Run(() => C<ComboBox>("comboBox1").SelectedIndex = 2);
            Assert.Equal("FincasPlus", Program.software);
            Assert.Equal("-invalid-disabled", Estado());

            // Enter in the box applies the typed folder; a folder without DATOS.IDS is not valid.
            Teclear(ruta + "/..");
            Assert.Equal("-invalid-disabled", Estado());
            Teclear(ruta);
            Assert.Equal(ruta, Program.ruta_software);
            Assert.Equal("valid--enabled", Estado());

            // The same folder is not valid for a program whose database file is not there.
            Ui.Run(() => C<ComboBox>("comboBox1").SelectedIndex = 0);
            Assert.Equal("-invalid-disabled", Estado());
            Ui.Run(() => C<ComboBox>("comboBox1").SelectedIndex = 2);
            Assert.Equal("valid--enabled", Estado());

            // The refresh icon applies what is typed; the folder picker keeps the chosen file's folder.
            Ui.Run(() => { C<TextBox>("textBoxRutaSoftware").Text = "/tmp"; Pulsar(C<Control>("picActualiza")); });
            Assert.Equal("/tmp", Program.ruta_software);
            Assert.Equal("-invalid-disabled", Estado());
            // The picker answers with the DATOS.IDS file, and the box takes that file's folder.
            Ui.Rutas.Enqueue(new[] { ruta + "/DATOS.IDS" });
            Ui.Run(() => Pulsar(C<Control>("pictureBox3")));
            Assert.Equal(ruta, Ui.Run(() => C<TextBox>("textBoxRutaSoftware").Text));
            Assert.Equal("valid--enabled", Estado());
        }

        [Fact]
        public void Sin_el_servicio_del_portal_abre_con_lo_elegido_e_importa()
        {
            string servicio = Program.url_importdata;
            // The service address is pointed at a local port, so the window opens without the
            // portal's saved choice and uses Program.software and ruta_software as set; finally
            // restores the real address for the other tests.
            Program.url_importdata = "http://127.0.0.1:1/net/ImportData/";
            try
            {
                Program.software = "FincasPlus";
                Program.ruta_software = ruta;
                Abrir();
                Assert.Equal("valid--enabled", Estado());
                Ui.Run(() => { C<CheckBox>("checkBoxDatos").Checked = true; C<Button>("btnImportar").PerformClick(); });
                // The import runs on a worker, so the test polls lblStatus for up to 60000 ms.
                Ui.Esperar(() => C<Label>("lblStatus").Text == "Importación de Datos Completada...", 60000);
                Assert.Equal(new[] { "1|Uno|5" }, ImportsTests.Lista("SELECT CONCAT_WS('|', CODIGO, NOMBRE, admin_estate_id) FROM z_fincasplus_PROVDRES"));
            }
            finally { Program.url_importdata = servicio; }
        }

        [Fact]
        public void Importar_guarda_la_eleccion_ejecuta_datos_y_contabilidad_y_continuar_lleva_a_la_pagina_siguiente()
        {
            Abrir();
            Ui.Run(() => C<ComboBox>("comboBox1").SelectedIndex = 2);
            Teclear(ruta);
            var estados = new List<string>();
            // Importar.bw is static; these handlers record each status text as progress is
            // reported and when the worker finishes.
            Importar.bw.ProgressChanged += (s, e) => estados.Add(C<Label>("lblStatus").Text);
            Importar.bw.RunWorkerCompleted += (s, e) => estados.Add(C<Label>("lblStatus").Text);
            // No listed control is enabled, which gives an empty join; "--" plus !Enabled for
            // Cancelar gives "--False", meaning Cancelar is enabled.
            Assert.Equal("--False", Ui.Run(() =>
            {
                C<CheckBox>("checkBoxDatos").Checked = true;
                C<CheckBox>("checkBoxConta").Checked = true;
                C<Button>("btnImportar").PerformClick();
                // While it runs only Cancelar is enabled.
                return string.Join("-", new[] { "comboBox1", "textBoxRutaSoftware", "btnImportar" }.Where(n => C<Control>(n).Enabled)) + "--" + !C<Button>("btnCancelar").Enabled;
            }));
            Ui.Esperar(() => C<Label>("lblStatus").Text.StartsWith("Importación de Contabilidad Completada"), 60000);
            // Both progress texts are expected, showing that Datos reached 100% and Contabilidad
            // reported midway.
            Assert.Contains("Importando Datos ...100%", estados);
            Assert.Contains("Importando Contabilidad ...50%", estados);
            // Datos, done, says so and offers Continuar while Contabilidad goes on.
            Assert.Contains("Importación de Datos Completada...", estados);
            Assert.True(Ui.Run(() => C<Button>("btnContinuar").Visible));
            Assert.Equal(new[] { "1|Uno|5" }, ImportsTests.Lista("SELECT CONCAT_WS('|', CODIGO, NOMBRE, admin_estate_id) FROM z_fincasplus_PROVDRES"));
            Assert.Equal(new[] { "7" }, ImportsTests.Lista("SELECT ASIENTO FROM z_fincasplus_CONTA_DIARIO"));
            // Once both imports finish, the controls are enabled again and Cancelar is disabled.
            Assert.True(Ui.Run(() => C<Button>("btnImportar").Enabled && C<ComboBox>("comboBox1").Enabled && !C<Button>("btnCancelar").Enabled));

            // Datos alone: then Continuar closes the window and the portal goes to the next page.
            Ui.Run(() => { C<CheckBox>("checkBoxConta").Checked = false; C<Button>("btnImportar").PerformClick(); });
            Ui.Esperar(() => C<Label>("lblStatus").Text == "Importación de Datos Completada...", 60000);
            // After a Datos-only import, Importar stays disabled while Continuar is offered.
            Assert.False(Ui.Run(() => C<Button>("btnImportar").Enabled));
            Ui.Run(() => C<Button>("btnContinuar").PerformClick());
            Assert.True(ventana.IsDisposed);
            // Continuar disposes the window and sends the main FincasBox browser to the FincasPlus
            // providers import page.
            Assert.Equal("https://app.example/communities/Import/import_providers_fincasplus", Ui.Run(() => FincasBox.webView21.Source.AbsoluteUri));

            // The portal kept the choice: the window opens again with it.
            Program.software = Program.ruta_software = "";
            Abrir();
            Assert.Equal("FincasPlus", Ui.Run(() => C<ComboBox>("comboBox1").Text));
            Assert.Equal(ruta, Ui.Run(() => C<TextBox>("textBoxRutaSoftware").Text));
            Assert.Equal("valid--enabled", Estado());
        }

        [Fact]
        public void Cancelar_para_la_importacion_sin_seguir_con_la_cola_y_reactiva_los_controles()
        {
            Abrir();
            Ui.Run(() => C<ComboBox>("comboBox1").SelectedIndex = 2);
            Teclear(ruta);
            Ui.Run(() =>
            {
                C<CheckBox>("checkBoxDatos").Checked = true;
                C<CheckBox>("checkBoxConta").Checked = true;
                C<Button>("btnImportar").PerformClick();
                // Cancelar is clicked in the same UI call right after Importar, before the worker
                // can get past the first import.
                C<Button>("btnCancelar").PerformClick();
            });
            Ui.Esperar(() => C<Label>("lblStatus").Text.StartsWith("Cancelada"), 60000);
            // The trailing space is part of the cancelled status text.
            Assert.Equal("Cancelada Importación de Datos. ", Ui.Run(() => C<Label>("lblStatus").Text));
            Assert.Equal(0, Ui.Run(() => C<ProgressBar>("progressBar1").Value));
            Assert.True(Ui.Run(() => new[] { "comboBox1", "textBoxRutaSoftware", "checkBoxDatos", "checkBoxConta", "btnImportar", "pictureBox3", "picActualiza" }
                .All(n => C<Control>(n).Enabled) && !C<Button>("btnCancelar").Enabled && !C<Button>("btnContinuar").Visible));
            // No CONTA table exists, so the queued Contabilidad import never started after the
            // cancel.
            Assert.Empty(ImportsTests.Lista("SHOW TABLES LIKE 'z\\_fincasplus\\_CONTA%'"));
        }

        /// <summary>The portal's message opens the window, which asks the portal for the user's choice.</summary>
        void Abrir()
        {
            InicioTests.Escribir("{\"key\":\"importar_proveedores\"}");
            // Ui.Abierta returns the Importar window once it is open; the message sets
            // Program.import to "proveedores".
            ventana = Ui.Abierta<Importar>();
            Assert.Equal("proveedores", Program.import);
        }

        /// <summary>
        /// Searches child controls at every depth; Single throws unless exactly one control has
        /// that name.
        /// </summary>
        T C<T>(string nombre) where T : Control { return (T)ventana.Controls.Find(nombre, true).Single(); }

        /// <summary>Valid icon, invalid icon and the Importar button, e.g. "valid--enabled".</summary>
        string Estado()
        {
            // Each part is empty when its icon is hidden; for example, no valid icon, the invalid
            // icon shown and the button disabled gives "-invalid-disabled".
            return Ui.Run(() => (C<Control>("pictureBox1").Visible ? "valid" : "") + "-" + (C<Control>("pictureBox2").Visible ? "invalid" : "")
                + "-" + (C<Button>("btnImportar").Enabled ? "enabled" : "disabled"));
        }

        void Teclear(string texto)
        {
            Ui.Run(() =>
            {
                C<TextBox>("textBoxRutaSoftware").Text = texto;
                // Keys.Return cast to a char is the Enter key press the box handles to apply the
                // typed folder.
                Evento(C<TextBox>("textBoxRutaSoftware"), "OnKeyPress", new KeyPressEventArgs((char)Keys.Return));
            });
        }

        static void Pulsar(Control c) { Evento(c, "OnClick", EventArgs.Empty); }

        static void Evento(Control c, string metodo, EventArgs e)
        {
            // OnClick and OnKeyPress are protected on Control, so they are found with NonPublic
            // binding and invoked on this control with the given arguments.
            typeof(Control).GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }
    }
}
