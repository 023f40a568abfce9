using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace FincasBox.Tests
{
    /// <summary>
    /// Runs the program's code on one UI thread with its message loop, as the program does, and
    /// answers its modal boxes and dialogs the way a person would: message boxes with Respuesta
    /// (OK where it is the only button), file dialogs with the next path in Rutas (Cancel when
    /// there is none), folder dialogs likewise. Each box answered leaves its text in Mensajes.
    /// </summary>
    public static class Ui
    {
        public static readonly List<string> Mensajes = new List<string>();
        public static DialogResult Respuesta = DialogResult.Yes;
        public static readonly Queue<string[]> Rutas = new Queue<string[]>();

        static Control marshal;
        static readonly HashSet<Form> vistos = new HashSet<Form>();
        static System.Threading.Timer vigia;

        static Ui()
        {
            var listo = new ManualResetEvent(false);
            Control control = null;
            // The thread touches no field of this class: it would wait for this constructor.
            var hilo = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                listo.Set();
                // Application.Exit (the program's own way out) ends a loop; the next test needs one.
                while (true) Application.Run();
            });
            hilo.IsBackground = true;
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            listo.WaitOne();
            marshal = control;
            vigia = new System.Threading.Timer(_ => Responder(), null, 200, 200);
        }

        public static void Run(Action accion) { Run<object>(() => { accion(); return null; }); }

        public static T Run<T>(Func<T> funcion)
        {
            try { return (T)marshal.Invoke(funcion); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        /// <summary>Waits, with the UI thread running, until the condition (read on it) holds.</summary>
        public static void Esperar(Func<bool> condicion, int milisegundos = 30000)
        {
            var fin = DateTime.Now.AddMilliseconds(milisegundos);
            while (!Run(condicion))
            {
                if (DateTime.Now > fin) throw new TimeoutException("La condición no se cumplió");
                Thread.Sleep(100);
            }
        }

        public static void Limpiar()
        {
            lock (Mensajes) Mensajes.Clear();
            Rutas.Clear();
            Respuesta = DialogResult.Yes;
        }

        public static string[] LeerMensajes() { lock (Mensajes) return Mensajes.ToArray(); }

        public static T Abierta<T>() where T : Form
        {
            return Run(() => Application.OpenForms.OfType<T>().FirstOrDefault());
        }

        public static void CerrarTodo<T>() where T : Form
        {
            Run(() => { foreach (var f in Application.OpenForms.OfType<T>().ToList()) f.Dispose(); });
        }

        static void Responder()
        {
            if (!Monitor.TryEnter(vistos)) return;
            try { Responder(Application.OpenForms); }
            finally { Monitor.Exit(vistos); }
        }

        static void Responder(FormCollection formularios)
        {
            Form[] abiertas;
            try { abiertas = formularios.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { return; }
            // Mono shows a dialog again in the same window: answered once hidden, it counts anew.
            vistos.RemoveWhere(v => !v.Visible);
            foreach (Form f in abiertas)
            {
                string tipo = f.GetType().FullName;
                if (!tipo.StartsWith("System.Windows.Forms.") || !f.Visible || !vistos.Add(f)) continue;
                if (tipo.EndsWith("MessageBoxForm"))
                {
                    var texto = (string)Campo(f, "msgbox_text");
                    var botones = (MessageBoxButtons)Campo(f, "msgbox_buttons");
                    lock (Mensajes) Mensajes.Add(texto);
                    f.BeginInvoke((Action)(() => f.DialogResult = botones == MessageBoxButtons.OK ? DialogResult.OK : Respuesta));
                }
                else if (tipo.EndsWith("DialogForm"))
                {
                    // A person answers once the dialog has settled: Mono's file dialog waits, on
                    // closing, for its thumbnail thread, which needs the UI thread.
                    Thread.Sleep(2000);
                    var dialogo = (CommonDialog)Campo(f, "owner");
                    string[] rutas = Rutas.Count > 0 ? Rutas.Dequeue() : null;
                    f.BeginInvoke((Action)(() =>
                    {
                        if (rutas == null) f.DialogResult = DialogResult.Cancel;
                        else if (dialogo is FolderBrowserDialog)
                        {
                            ((FolderBrowserDialog)dialogo).SelectedPath = rutas[0];
                            f.DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            // Typed in the name box ("a" "b" for several) and Open/Save pressed.
                            ((ComboBox)Campo(dialogo, "fileNameComboBox")).Text = rutas.Length == 1 ? rutas[0] : "\"" + string.Join("\" \"", rutas) + "\"";
                            ((Button)Campo(dialogo, "openSaveButton")).PerformClick();
                        }
                    }));
                }
            }
        }

        static object Campo(object o, string nombre)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var campo = t.GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic);
                if (campo != null) return campo.GetValue(o);
            }
            return null;
        }
    }
}
