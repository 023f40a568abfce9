/*
 * Copies Visual FoxPro .dbf tables into MySQL tables named z_gesfincas_<name>, and checks a user
 * login against a MySQL users table. login reads the credentials held in Program, looks the user
 * up, and stores the user id and group back into Program. ImportarDatos, ImportarGestion and
 * ImportarContabilidad choose which .dbf files to load, pass progress values to
 * Importar.bw.ReportProgress, and check its CancellationPending flag. Each of them hands one file
 * at a time to importar_tabla. importar_tabla reads the whole file through the VFP OLE DB
 * provider, creates a matching MySQL table whose source columns are all TEXT, and inserts the rows
 * one by one. Before a table is reloaded, borrar_datos_tabla and existe_tabla drop the old one.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.IO;
using RestSharp;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Threading;
using System.Security.Principal;
using System.Net.Mail;

namespace FincasBox 
{
	public partial class GesFincas : Form
	{
		/// <summary>
		/// Used only by login, which creates and opens a new connection on each call and closes it
		/// in finally.
		/// </summary>
		private static MySqlConnection connection = null;
		private static MySqlCommand Query = new MySqlCommand();
		private static MySqlDataReader consulta = null;

		private static string query = string.Empty;

		public GesFincas()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		private void GesFincas_Load(object sender, EventArgs e)
		{
			
		}
		/// <summary>
		/// Runs the login check and reports each outcome through a MessageBox instead of a return
		/// value; callers read the result from Program.user_id and Program.group.
		/// </summary>
		public static void login()
        {
            try
            {
				// CONFIGURACION: el usuario y la contraseña están en App.config //
				string my_user = Program.usuario_login;
				string my_pass = Program.clave_login;

                connection = new MySqlConnection();
                connection.ConnectionString = Program.sqlComunbox;
                connection.Open();

				// These are set before the user is looked up, so Program keeps the entered
				// credentials even when the login fails.
				Program.username = my_user;
				Program.password = my_pass;

				// LIMIT 1 means dt holds at most one row, so the loop below runs once or not at
				// all.
				Query.CommandText = "SELECT * FROM users WHERE (username = @username) LIMIT 1";
				Query.Parameters.Clear();
				Query.Parameters.AddWithValue("@username", my_user);
				Query.Connection = connection;

				consulta = Query.ExecuteReader();
				DataTable dt = new DataTable();
				dt.Load(consulta);

				int FilasDevueltas = (dt.Rows.Count);

				if (FilasDevueltas > 0)
				{
					foreach (DataRow row in dt.Rows)
					{
						// Exact, case-sensitive comparison of the entered text with the pass
						// column's text.
						if (my_pass == row["pass"].ToString())
						{
							Program.user_id = row["id"].ToString();
							Program.group = row["user_group_id"].ToString();
							

							// Only group id "11" gets the success message, but user_id and group
							// are already stored in Program for any user whose password matched.
							if (Program.group == "11")
							{
								MessageBox.Show("LOGIN CORRECTO");
							}
							else
							{
								MessageBox.Show("Acceso no permitido a este grupo de usuarios");
							}
						}
						else
						{
							MessageBox.Show("Contraseña Incorrecta");
						}
					}
					
				}
				else
				{
					MessageBox.Show("Usuario No Existe");
				}
				

            }
            catch (Exception ex)
            {
				// The message includes the exception's full ToString text.
				MessageBox.Show("Error Conexión Servidor, intentelo más tarde " + ex);
			}
            finally
            {
                connection.Close();
            }
        }
		/// <summary>
		/// Program.import selects the mode, "comunidades" or "proveedores"; any other value does
		/// nothing.
		/// </summary>
		public static void ImportarDatos()
		{
			string ruta;
			if (Program.import == "comunidades")
			{

				string newpath = Program.carpeta_importados_gesfincas;
				if (!Directory.Exists(newpath)) Directory.CreateDirectory(newpath);

				bool todos_existen = true;
				bool derramas_existe = true;
				bool devueltos_existe = true;
				ruta = Program.ruta_software + "\\fincasw.dbc";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\fincasw.dbc");
				}
				ruta = Program.ruta_software + "\\fincasw.dct";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\fincasw.dct");
				}
				ruta = Program.ruta_software + "\\fincasw.dcx";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\fincasw.dcx");
				}
				ruta = Program.ruta_software + "\\comuni.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\comuni.dbf");
				}
				ruta = Program.ruta_software + "\\comuni.fpt";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\comuni.fpt");
				}
				ruta = Program.ruta_software + "\\bloques.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\bloques.dbf");
				}
				ruta = Program.ruta_software + "\\pisos.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\pisos.dbf");
				}
				ruta = Program.ruta_software + "\\pisos.fpt";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\pisos.fpt");
				}
				ruta = Program.ruta_software + "\\personas.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\personas.dbf");
				}
				ruta = Program.ruta_software + "\\ctasnif.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\ctasnif.dbf");
				}
				ruta = Program.ruta_software + "\\relconta.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\relconta.dbf");
				}
				ruta = Program.ruta_software + "\\relcont2.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\relcont2.dbf");
				}
				ruta = Program.ruta_software + "\\cuotas.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\cuotas.dbf");
				}
				ruta = Program.ruta_software + "\\cuotasdu.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\cuotasdu.dbf");
				}
				ruta = Program.ruta_software + "\\derramas.dbf";
				if (!File.Exists(ruta))
				{
					derramas_existe = false;
					MessageBox.Show("No exite fichero: " + Program.ruta_software + "\\derramas.dbf");
				}
				ruta = Program.ruta_software + "\\devuelto.dbf";
				if (!File.Exists(ruta))
				{
					devueltos_existe = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\devuelto.dbf");
				}
				ruta = Program.ruta_software + "\\grupos.dbf";
				if (!File.Exists(ruta))
				{
					todos_existen = false;
					MessageBox.Show("Error: no exite fichero: " + Program.ruta_software + "\\grupos.dbf");
				}
				if (todos_existen)
				{
					// File.Copy overwrites files left by an earlier import in newpath.
					Importar.bw.ReportProgress(1);
					File.Copy(Program.ruta_software + "\\fincasw.dbc", newpath + "\\fincasw.dbc", true);
					File.Copy(Program.ruta_software + "\\fincasw.dct", newpath + "\\fincasw.dct", true);
					File.Copy(Program.ruta_software + "\\fincasw.dcx", newpath + "\\fincasw.dcx", true);
					File.Copy(Program.ruta_software + "\\comuni.dbf", newpath + "\\comuni.dbf", true);
					File.Copy(Program.ruta_software + "\\comuni.fpt", newpath + "\\comuni.fpt", true);
					File.Copy(Program.ruta_software + "\\bloques.dbf", newpath + "\\bloques.dbf", true);
					File.Copy(Program.ruta_software + "\\pisos.dbf", newpath + "\\pisos.dbf", true);
					File.Copy(Program.ruta_software + "\\pisos.fpt", newpath + "\\pisos.fpt", true);
					File.Copy(Program.ruta_software + "\\personas.dbf", newpath + "\\personas.dbf", true);
					File.Copy(Program.ruta_software + "\\ctasnif.dbf", newpath + "\\ctasnif.dbf", true);
					File.Copy(Program.ruta_software + "\\relconta.dbf", newpath + "\\relconta.dbf", true);
					File.Copy(Program.ruta_software + "\\relcont2.dbf", newpath + "\\relcont2.dbf", true);
					File.Copy(Program.ruta_software + "\\cuotas.dbf", newpath + "\\cuotas.dbf", true);
					File.Copy(Program.ruta_software + "\\cuotasdu.dbf", newpath + "\\cuotasdu.dbf", true);
					if (derramas_existe)
					{
						File.Copy(Program.ruta_software + "\\derramas.dbf", newpath + "\\derramas.dbf", true);
					}
					if(devueltos_existe)
					{
						File.Copy(Program.ruta_software + "\\devuelto.dbf", newpath + "\\devuelto.dbf", true);
					}
					File.Copy(Program.ruta_software + "\\grupos.dbf", newpath + "\\grupos.dbf", true);

					Importar.bw.ReportProgress(5);
					// comuni, bloques, pisos and personas are read from the copies in newpath; the
					// tables from ctasnif onward are read straight from ruta_software.
					importar_tabla(newpath, "comuni", "no", "0", null, null);
					Importar.bw.ReportProgress(10);
					importar_tabla(newpath, "bloques", "no", "0", null, null);
					Importar.bw.ReportProgress(20);
					importar_tabla(newpath, "pisos", "no", "0", null, null);
					Importar.bw.ReportProgress(35);
					importar_tabla(newpath, "personas", "no", "0", null, null);
					Importar.bw.ReportProgress(50);
					importar_tabla(Program.ruta_software, "ctasnif", "no", "0", null, null);
					Importar.bw.ReportProgress(57);
					importar_tabla(Program.ruta_software, "relconta", "no", "0", null, null);
					Importar.bw.ReportProgress(64);
					importar_tabla(Program.ruta_software, "relcont2", "no", "0", null, null);
					Importar.bw.ReportProgress(71);
					importar_tabla(Program.ruta_software, "cuotas", "no", "0", null, null);
					Importar.bw.ReportProgress(78);
					importar_tabla(Program.ruta_software, "cuotasdu", "no", "0", null, null);
					Importar.bw.ReportProgress(85);
					if (derramas_existe)
					{
						importar_tabla(Program.ruta_software, "derramas", "no", "0", null, null);
					}
					Importar.bw.ReportProgress(92);
					if (devueltos_existe)
					{
						importar_tabla(Program.ruta_software, "devuelto", "no", "0", null, null);
					}
					Importar.bw.ReportProgress(95);
					importar_tabla(Program.ruta_software, "grupos", "no", "0", null, null);
					Importar.bw.ReportProgress(100);
				}
				else
				{
					// If a required file is missing, nothing is copied or imported.
					Importar.cancelarBw();
				}
			}
			// This is a separate if, not an else, so it is tested even after the "comunidades"
			// branch ran.
			if (Program.import == "proveedores")
			{
				string newpath = Program.carpeta_importados_gesfincas;
				if (!Directory.Exists(newpath)) Directory.CreateDirectory(newpath);

				// carpeta_datos_gesfincas is joined to the file name with no separator, so the
				// setting has to end with one. File.Copy throws if a source file is missing,
				// because no existence check is made here.
				File.Copy(Program.carpeta_datos_gesfincas + "persocon.dbf", newpath + "\\persocon.dbf", true);
				File.Copy(Program.carpeta_datos_gesfincas + "persocon.fpt", newpath + "\\persocon.fpt", true);
				
				Importar.bw.ReportProgress(5);
				importar_tabla(newpath, "persocon", "no", "0", null, null);
				Importar.bw.ReportProgress(100);
			}
		}
		/// <summary>
		/// Loads three tables from ruta_software. importar_tabla drops and recreates each one, and
		/// a missing file shows a message and calls cancelarBw.
		/// </summary>
		public static void ImportarGestion()
		{
			Importar.bw.ReportProgress(1);
			importar_tabla(Program.ruta_software, "factura", "no", "0", null, null);
			Importar.bw.ReportProgress(33);
			importar_tabla(Program.ruta_software, "cobropar", "no", "0", null, null);
			Importar.bw.ReportProgress(66);
			importar_tabla(Program.ruta_software, "factprov", "no", "0", null, null);
			Importar.bw.ReportProgress(100);
		}
		/// <summary>
		/// For each community in comuni.dbf, loads the 430/410 account rows of its current exercise
		/// and, when there is one, its previous exercise. All communities share the ejexxctas and
		/// ejexxapun tables, and each row is tagged with NUMCOMU and the exercise.
		/// </summary>
		public static void ImportarContabilidad()
		{
			string name_comunidades = "comuni";
			string name_comunidades2 = name_comunidades + ".dbf";
			// In a regular C# literal "\\\\" is two backslash characters, so the path holds a
			// doubled separator.
			string vfp_file = Program.ruta_software + "\\\\" + name_comunidades2;
			string codigo_unicont = "";
			string unicont;
			int iunicont;
			string carpeta_contabilidad;
			string numcomu;
			string nombre_tabla;
			string comunidad_ejercicio;
			string a_fichero;
			System.IO.FileInfo fichero = new System.IO.FileInfo(vfp_file);
			if (fichero.Exists)
			{
				using OleDbConnection mySourceConnection1 = new OleDbConnection("Provider=VFPOLEDB.1; Data Source=" + vfp_file);
				mySourceConnection1.Open();
				string selectSQL1 = "SELECT * FROM " + name_comunidades;
				OleDbCommand myCommand1 = new OleDbCommand(selectSQL1, mySourceConnection1);
				OleDbDataAdapter dataAdapter1 = new OleDbDataAdapter(myCommand1);
				DataSet myDataSet1 = new DataSet();
				myDataSet1.Locale = System.Threading.Thread.CurrentThread.CurrentCulture;
				dataAdapter1.Fill(myDataSet1);
				if (myDataSet1.Tables[0].Columns.Count > 0)
				{
					DataTable dataTable1 = myDataSet1.Tables[0];

					// This loop ends with the same value as dataTable1.Rows.Count.
					int howmanycomunidades = 0;
					foreach (DataRow row1 in dataTable1.Rows)
					{
						howmanycomunidades++;
					}
					// Integer share of the progress bar per community. For example, 3 communities
					// give 33, so the steps run 33, 66, 99 before the final 100. With more than
					// 100 communities it is 0, and progress reads 0 after the first step until the
					// final 100.
					int percentComuni = 100 / howmanycomunidades;
					// The accounting tables are dropped once, before the loop, because
					// importar_tabla with conta "si" skips dropping. Without this, every
					// community's rows would be added to the previous run's data.
					borrar_datos_tabla("ejexxsald", "si", null, null);
					borrar_datos_tabla("ejexxctas", "si", null, null);
					borrar_datos_tabla("ejexxapun", "si", null, null);

					int j = 0;
					foreach (DataRow row1 in dataTable1.Rows)
					{
						// The first report is 1 rather than 0 * percentComuni.
						if (j == 0)
						{
							Importar.bw.ReportProgress(1);
						}
						else
						{
							Importar.bw.ReportProgress(j * percentComuni);
						}
						if (Importar.bw.CancellationPending)
						{
							Importar.bw.ReportProgress(0);
							return;
						}
						numcomu = row1["NUMCOMU"].ToString();

						codigo_unicont = row1["UNICONT"].ToString();
						unicont = codigo_unicont;
						// UNICONT must hold a whole number, or Convert.ToInt32 throws.
						iunicont = Convert.ToInt32(codigo_unicont);
						// Pads to three digits. 5 passes both tests and becomes "005", 42 passes
						// only the second and becomes "042", and 150 stays "150".
						if (iunicont < 10)
						{
							codigo_unicont = "0" + codigo_unicont;
						}
						if (iunicont < 100)
						{
							codigo_unicont = "0" + codigo_unicont;
						}

						// For example, UNICONT 5 gives the folder name "005CONT" under
						// ruta_software.
						carpeta_contabilidad = Program.ruta_software + "\\\\" + codigo_unicont + "CONT";

						// RELCONT2
						comunidad_ejercicio = dame_file_ejercicio(unicont);

						// A community whose exercise is "no" loads nothing, but j still advances
						// below, so the progress count stays in step.
						if (comunidad_ejercicio != "no")
						{
							// EJXXCTAS
							nombre_tabla = "ejexxctas";
							// For example, exercise "07" reads ej07ctas.dbf into
							// z_gesfincas_ejexxctas, tagged with this community's NUMCOMU and
							// "07".
							a_fichero = "ej" + comunidad_ejercicio + "ctas";
							vfp_file = carpeta_contabilidad + "\\\\" + a_fichero + ".dbf";
							System.IO.FileInfo fichero2 = new System.IO.FileInfo(vfp_file);
							if (fichero2.Exists)
							{
								if (Importar.bw.CancellationPending)
								{
									Importar.bw.ReportProgress(0);
									return;
								}
								importar_tabla(carpeta_contabilidad, a_fichero, "si", numcomu, comunidad_ejercicio, nombre_tabla);
							}
							else
							{
								// For the current exercise a missing file shows a message and
								// calls cancelarBw. The loop itself carries on to the next step.
								MessageBox.Show("No existe fichero: " + vfp_file);
								Importar.cancelarBw();
							}

							// EJXXAPUN
							nombre_tabla = "ejexxapun";
							a_fichero = "ej" + comunidad_ejercicio + "apun";
							vfp_file = carpeta_contabilidad + "\\\\" + a_fichero + ".dbf";
							System.IO.FileInfo fichero3 = new System.IO.FileInfo(vfp_file);
							if (fichero3.Exists)
							{
								if (Importar.bw.CancellationPending)
								{
									Importar.bw.ReportProgress(0);
									return;
								}
								importar_tabla(carpeta_contabilidad, a_fichero, "si", numcomu, comunidad_ejercicio, nombre_tabla);
							}
							else
							{
								MessageBox.Show("No existe fichero: " + vfp_file);
								Importar.cancelarBw();
							}

							// Steps back one exercise and keeps two digits: "12" gives "11", and
							// "10" gives "09". An exercise of 1 or less has no previous one.
							// Missing previous-year files are skipped with no message.
							int icomunidad_ejercicio = Convert.ToInt32(comunidad_ejercicio);
							if (icomunidad_ejercicio > 1)
							{
								icomunidad_ejercicio--;
								string ejercicio_anterior;
								if (icomunidad_ejercicio < 10)
								{
									ejercicio_anterior = "0" + icomunidad_ejercicio.ToString();
								}
								else
								{
									ejercicio_anterior = icomunidad_ejercicio.ToString();
								}
								comunidad_ejercicio = ejercicio_anterior;

								// EJXXCTAS
								nombre_tabla = "ejexxctas";
								a_fichero = "ej" + comunidad_ejercicio + "ctas";
								vfp_file = carpeta_contabilidad + "\\\\" + a_fichero + ".dbf";
								System.IO.FileInfo fichero4 = new System.IO.FileInfo(vfp_file);
								if (fichero4.Exists)
								{
									if (Importar.bw.CancellationPending)
									{
										Importar.bw.ReportProgress(0);
										return;
									}
									importar_tabla(carpeta_contabilidad, a_fichero, "si", numcomu, comunidad_ejercicio, nombre_tabla);
								}

								// EJXXAPUN
								nombre_tabla = "ejexxapun";
								a_fichero = "ej" + comunidad_ejercicio + "apun";
								vfp_file = carpeta_contabilidad + "\\\\" + a_fichero + ".dbf";
								System.IO.FileInfo fichero5 = new System.IO.FileInfo(vfp_file);
								if (fichero5.Exists)
								{
									if (Importar.bw.CancellationPending)
									{
										Importar.bw.ReportProgress(0);
										return;
									}
									importar_tabla(carpeta_contabilidad, a_fichero, "si", numcomu, comunidad_ejercicio, nombre_tabla);
								}
							}
						}
						j++;
						// After each community the bar stands at j * percentComuni.
						Importar.bw.ReportProgress(j * percentComuni);
					}
					Importar.bw.ReportProgress(100);
				}
			}
		}
		/// <summary>
		/// Returns the exercise number (NUMFISI) to import for an accounting unit from relcont2,
		/// two digits wide. It returns "no" when relcont2 has no row for that unit ending after 1901.
		/// </summary>
		private static string dame_file_ejercicio(string contabilidad)
		{
			string name_archivo = "relcont2";
			string name_archivo2 = name_archivo + ".dbf";
			string vfp_file = Program.ruta_software + "\\\\" + name_archivo2;
			string hasta = "";
			string codigo_ejercicio = "";
			DateTime fecha_hasta;
			// Both day-first and month-first cultures read this string as 1 January 1901.
			string dt_hasta = "01/01/1901";
			DateTime dt_nulo = Convert.ToDateTime(dt_hasta);
			System.IO.FileInfo fichero = new System.IO.FileInfo(vfp_file);
			if (fichero.Exists)
			{
				using OleDbConnection mySourceConnection1 = new OleDbConnection("Provider=VFPOLEDB.1; Data Source=" + vfp_file);
				mySourceConnection1.Open();
				// OLE DB binds ? by position, so the parameter name passed below does not matter;
				// the unit code is sent as an integer.
				string selectSQL1 = "SELECT * FROM " + name_archivo + " WHERE NCONTABILI=?";
				OleDbCommand myCommand1 = new OleDbCommand(selectSQL1, mySourceConnection1);
				myCommand1.Parameters.AddWithValue("@ncontabili", Convert.ToInt32(contabilidad));
				OleDbDataAdapter dataAdapter1 = new OleDbDataAdapter(myCommand1);
				DataSet myDataSet1 = new DataSet();
				myDataSet1.Locale = System.Threading.Thread.CurrentThread.CurrentCulture;
				dataAdapter1.Fill(myDataSet1);
				if (myDataSet1.Tables[0].Columns.Count > 0)
				{
					DataTable dataTable1 = myDataSet1.Tables[0];

					// Every matching row is checked, and the last one read with an end date after
					// 1901 decides the result, so row order matters.
					foreach (DataRow row1 in dataTable1.Rows)
					{
						hasta = row1["FINEJER"].ToString();
						// Keeps the first ten characters of the date's text, which is the date
						// part in a culture that writes "31/12/2020 0:00:00". The text must be at
						// least ten characters long.
						hasta = hasta.Substring(0, 10);
						fecha_hasta = Convert.ToDateTime(hasta);

						if (fecha_hasta > dt_nulo)
						{
							codigo_ejercicio = row1["NUMFISI"].ToString();
						}
					}
					// codigo_ejercicio stays empty when no row ending after 1901 was read, and "no"
					// then makes the caller skip the community.
					if (codigo_ejercicio != "")
					{
						// Pads to two digits: "7" becomes "07", and "12" is unchanged.
						int icodigo_ejercicio = Convert.ToInt32(codigo_ejercicio);
						if (icodigo_ejercicio < 10)
						{
							codigo_ejercicio = "0" + codigo_ejercicio;
						}
					}
					else
					{
						codigo_ejercicio = "no";
					}
				}
			}
			return codigo_ejercicio;
		}
		/// <summary>
		/// Loads file ruta\&lt;tabla&gt;.dbf into MySQL. With conta "no", the target is
		/// z_gesfincas_&lt;tabla&gt;, which is first dropped. With conta "si", rows are appended to
		/// z_gesfincas_&lt;tablaMysql&gt; and carry comunidad and ejercicio.
		/// </summary>
		public static void importar_tabla(string ruta, string tabla, string conta, string comunidad, string ejercicio, string tablaMysql)
		{
			// This check lets a cancellation requested between calls stop the import before any
			// file is read.
			if (Importar.bw.CancellationPending)
			{
				Importar.bw.ReportProgress(0);
				return;
			}
			string name_archivo = tabla;
			string name_archivo2 = name_archivo + ".dbf";
			string vfp_file = ruta + "\\\\" + name_archivo2;
			string sql;
			string query;
			string[] dt;
			int i;
			string field = "";
			string field2 = "";
			string field3 = "";

			System.IO.FileInfo fichero = new System.IO.FileInfo(vfp_file);
			if (fichero.Exists)
			{
				// CONTROL BORRAR DATOS DE LAS TABLAS: solo con el fichero presente //
				if (conta == "si")
				{
				}
				else
				{
					// The drop comes only after the .dbf is found, so a missing file leaves the
					// earlier import's table in place.
					borrar_datos_tabla(tabla, conta, null, null);
				}

				using OleDbConnection mySourceConnection1 = new OleDbConnection("Provider=VFPOLEDB.1; Data Source=" + vfp_file);
				mySourceConnection1.Open();

				string selectSQL1;

				// The name test is a substring match, so any file whose name contains apun, sald
				// or ctas keeps only accounts starting with 430 or 410.
				if (tabla.Contains("apun") || tabla.Contains("sald") || tabla.Contains("ctas"))
				{
					selectSQL1 = "SELECT * FROM " + name_archivo + " WHERE CODCUENTA LIKE '430%' OR CODCUENTA LIKE '410%'";
				}
				else
				{
					selectSQL1 = "SELECT * FROM " + name_archivo;
				}
				OleDbCommand myCommand1 = new OleDbCommand(selectSQL1, mySourceConnection1);
				OleDbDataAdapter dataAdapter1 = new OleDbDataAdapter(myCommand1);
				DataSet myDataSet1 = new DataSet();
				myDataSet1.Locale = System.Threading.Thread.CurrentThread.CurrentCulture;
				dataAdapter1.Fill(myDataSet1);
				if (myDataSet1.Tables[0].Columns.Count > 0)
				{
					DataTable dataTable1 = myDataSet1.Tables[0];

					int howmany = 0;
					foreach (DataColumn column in dataTable1.Columns)
					{
						howmany++;
					}
					// dt gets one slot per source column, so dt[i] lines up with the column order.
					dt = new string[(howmany)];
					// This branch builds the same lists as the else branch and then also adds
					// fecultmod if it is missing.
					if (tabla.Contains("apun"))
					{
						i = 0;
						foreach (DataColumn column in dataTable1.Columns)
						{
							dt[i] = column.ColumnName;
							// The last column closes the lists with the extra columns and no
							// trailing comma. For example, columns A and B with conta "no" give "A
							// TEXT, B TEXT, admin_estate_id VARCHAR(50) ", "A, B, admin_estate_id
							// " and "@A, @B, @admin_estate_id ".
							if (howmany == (i + 1))
							{
								if (conta == "no")
								{
									field = field + dt[i] + " TEXT, admin_estate_id VARCHAR(50) ";
									field2 = field2 + dt[i] + ", admin_estate_id ";
									field3 = field3 + "@" + dt[i] + ", @admin_estate_id ";
								}
								else
								{
									field = field + dt[i] + " TEXT, admin_estate_id VARCHAR(50), com_gesfincas_id VARCHAR(50), ejer_gesfincas VARCHAR(10) ";
									field2 = field2 + dt[i] + ", admin_estate_id, com_gesfincas_id, ejer_gesfincas ";
									field3 = field3 + "@" + dt[i] + ", @admin_estate_id, @com_gesfincas_id, @ejer_gesfincas ";
								}
								
							}
							else
							{
								field = field + dt[i] + " TEXT, ";
								field2 = field2 + dt[i] + ", ";
								field3 = field3 + "@" + dt[i] + ", ";
							}
							i++;
						}
						// The test is case-sensitive on the column list. An added fecultmod is
						// filled with the literal ' ', a single space, instead of a parameter.
						if(field2.Contains("fecultmod") == false)
                        {
							field = field + ", fecultmod TEXT ";
							field2 = field2 + ", fecultmod";
							field3 = field3 + ", ' ' ";
						}
					}
					else
					{
						i = 0;
						foreach (DataColumn column in dataTable1.Columns)
						{
							dt[i] = column.ColumnName;
							if (howmany == (i + 1))
							{
								if (conta == "no")
								{
									field = field + dt[i] + " TEXT, admin_estate_id VARCHAR(50) ";
									field2 = field2 + dt[i] + ", admin_estate_id ";
									field3 = field3 + "@" + dt[i] + ", @admin_estate_id ";
								}
								else
								{
									field = field + dt[i] + " TEXT, admin_estate_id VARCHAR(50), com_gesfincas_id VARCHAR(50), ejer_gesfincas VARCHAR(10) ";
									field2 = field2 + dt[i] + ", admin_estate_id, com_gesfincas_id, ejer_gesfincas ";
									field3 = field3 + "@" + dt[i] + ", @admin_estate_id, @com_gesfincas_id, @ejer_gesfincas ";
								}
							}
							else
							{
								field = field + dt[i] + " TEXT, ";
								field2 = field2 + dt[i] + ", ";
								field3 = field3 + "@" + dt[i] + ", ";
							}
							i++;
						}
					}

					using MySqlConnection mySqlDb1 = new MySqlConnection(Program.sqlFincas);
					mySqlDb1.Open();


					if (conta == "si")
					{
						// With conta "si", files from different communities and exercises, such as
						// ej07ctas and ej06ctas, all go into the one z_gesfincas_ejexxctas table.
						query = "CREATE TABLE IF NOT EXISTS z_gesfincas_" + tablaMysql + "(" + field + ")";
					}
					else
					{
						query = "CREATE TABLE IF NOT EXISTS z_gesfincas_" + name_archivo + "(" + field + ")";
					}


					MySqlCommand myCmd = mySqlDb1.CreateCommand();
					myCmd.CommandText = query;
					myCmd.ExecuteNonQuery();
					// One INSERT per source row, each on a new command, so no parameters carry
					// over from the previous row.
					foreach (DataRow row1 in dataTable1.Rows)
					{
						using MySqlCommand command1 = mySqlDb1.CreateCommand();

						if (conta == "si")
						{
							sql = "INSERT INTO z_gesfincas_" + tablaMysql + " (" + field2 + ") VALUES (" + field3 + ")";
						}
						else
						{
							sql = "INSERT INTO z_gesfincas_" + name_archivo + " (" + field2 + ") VALUES (" + field3 + ")";
						}
						command1.CommandText = sql;

						i = 0;
						foreach (DataColumn column in dataTable1.Columns)
						{
							dt[i] = column.ColumnName;
							// Parameter names match the @ placeholders built in field3. Values
							// pass through as the DataRow holds them, and null fields arrive as
							// DBNull.Value.
							command1.Parameters.AddWithValue("@" + dt[i], row1[dt[i]]);
							i++;
						}

						// Every row gets the same Program.admin_estate_id.
						command1.Parameters.AddWithValue("@admin_estate_id", Program.admin_estate_id);
						if (conta == "si")
						{
							command1.Parameters.AddWithValue("@com_gesfincas_id", comunidad);
							command1.Parameters.AddWithValue("@ejer_gesfincas", ejercicio);
						}
						// In MySQL Connector/NET a timeout of 0 means no time limit for this
						// insert.
						command1.CommandTimeout = 0;
						command1.ExecuteNonQuery();
					}
				}
			}
			else
			{
				// When the file is missing, no table is dropped or created.
				System.Windows.Forms.MessageBox.Show("No existe fichero: " + vfp_file);
				Importar.cancelarBw();
			}
		}
		/// <summary>
		/// Drops z_gesfincas_&lt;tabla&gt; when it exists. That makes CREATE TABLE IF NOT EXISTS in
		/// importar_tabla rebuild the table from the current .dbf columns instead of keeping the
		/// old columns and rows. The conta value does not change the statement.
		/// </summary>
		private static void borrar_datos_tabla(string tabla, string conta, string comunidad, string ejercicio)
		{
			if (existe_tabla(tabla))
			{
				string sql;
				using MySqlConnection mySqlDb1 = new MySqlConnection(Program.sqlFincas);
				mySqlDb1.Open();
				if (conta == "no")
				{
					sql = "DROP TABLE z_gesfincas_" + tabla;
				}
				else
				{
					sql = "DROP TABLE z_gesfincas_" + tabla;
				}
				MySqlCommand myCmd = mySqlDb1.CreateCommand();
				myCmd.CommandText = sql;
				myCmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Counts information_schema rows for schema Program.bdFincas and the prefixed table name.
		/// A count of 1 means the table exists.
		/// </summary>
		private static bool existe_tabla(string Table)
		{
			string query = "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @schema AND table_name = @table";
			
			
			using (MySqlConnection con = new MySqlConnection(Program.sqlFincas))
			{
				MySqlCommand cmd = new MySqlCommand(query, con);
				cmd.Parameters.AddWithValue("@schema", Program.bdFincas);
				cmd.Parameters.AddWithValue("@table", "z_gesfincas_" + Table);
				con.Open(); // Conectamos a la base de datos
				MySqlDataReader reader = cmd.ExecuteReader(); // Ejecutamos el comando MySQL
				while (reader.Read()) // Si esta tabla existe devuelve true
				{
					int count = reader.GetInt32(0);

					if (count == 0)
					{
						return false;
					}
					else if (count == 1)
					{
						return true;
					}
				}
			}
			// Also reached if the reader returns no row.
			return false;
		}
	}
}
