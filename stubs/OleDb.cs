// Stand-in for the Visual FoxPro OLE DB provider (Provider=VFPOLEDB.1) on builds not on Windows,
// where Mono's System.Data.OleDb throws "OleDb is not implemented". It reads the .dbf table (and
// its .fpt memos) that the statement names, in the folder of the connection's Data Source, for the
// statements GesFincas sends: SELECT * FROM t, optionally WHERE with "FIELD=?" and
// "FIELD LIKE 'prefix%'" conditions joined by OR. Deleted records are left out. As the provider,
// it gives column names in lower case and blank dates as 30/12/1899.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public class OleDbConnection : IDisposable
	{
		internal string carpeta;
		private readonly string cadena;

		public OleDbConnection(string connectionString) { cadena = connectionString; }

		public void Open()
		{
			string ruta = Regex.Match(cadena, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
			if (Path.DirectorySeparatorChar == '/') ruta = Regex.Replace(ruta.Replace('\\', '/'), "/+", "/");
			carpeta = Directory.Exists(ruta) ? ruta : Path.GetDirectoryName(ruta);
		}

		// The tables are read whole at Fill, so closing only forgets the folder.
		public void Dispose() { carpeta = null; }
	}

	public class OleDbParameterCollection
	{
		internal readonly List<object> valores = new List<object>();

		public void AddWithValue(string parameterName, object value) { valores.Add(value); }
	}

	public class OleDbCommand
	{
		internal readonly string sql;
		internal readonly OleDbConnection conexion;

		public OleDbCommand(string cmdText, OleDbConnection connection) { sql = cmdText; conexion = connection; }

		public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();
	}

	public class OleDbDataAdapter
	{
		private readonly OleDbCommand comando;

		public OleDbDataAdapter(OleDbCommand selectCommand) { comando = selectCommand; }

		public int Fill(DataSet dataSet)
		{
			Match m = Regex.Match(comando.sql, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!m.Success) throw new NotSupportedException(comando.sql);
			// Each condition: field = ? (the next positional parameter) or field LIKE 'prefix%'.
			var condiciones = new List<KeyValuePair<string, object>>();
			int p = 0;
			foreach (Match c in Regex.Matches(m.Groups[2].Value, @"(\w+)\s*(?:=\s*\?|LIKE\s*'([^'%]*)%')", RegexOptions.IgnoreCase))
				condiciones.Add(new KeyValuePair<string, object>(c.Groups[1].Value, c.Groups[2].Success ? (object)c.Groups[2].Value : new Parametro(comando.Parameters.valores[p++])));

			DataTable tabla = new DataTable("Table");
			var campos = new List<Campo>();
			byte[] d = File.ReadAllBytes(Path.Combine(comando.conexion.carpeta, m.Groups[1].Value + ".dbf"));
			string fpt = Path.Combine(comando.conexion.carpeta, m.Groups[1].Value + ".fpt");
			byte[] memo = File.Exists(fpt) ? File.ReadAllBytes(fpt) : null;
			Encoding cp = Encoding.GetEncoding(d[29] == 1 ? 437 : d[29] == 2 ? 850 : 1252);
			int registros = BitConverter.ToInt32(d, 4), cabecera = BitConverter.ToUInt16(d, 8), longitud = BitConverter.ToUInt16(d, 10);
			for (int pos = 32, desp = 1; d[pos] != 0x0D; pos += 32)
			{
				Campo f = new Campo { nombre = Encoding.ASCII.GetString(d, pos, 11).Split('\0')[0].ToLowerInvariant(), tipo = (char)d[pos + 11], desp = desp, largo = d[pos + 16] };
				desp += f.largo;
				if ((d[pos + 18] & 1) != 0) continue; // system column (_NullFlags)
				campos.Add(f);
				tabla.Columns.Add(f.nombre, "NFY".IndexOf(f.tipo) >= 0 ? typeof(decimal) : "DT".IndexOf(f.tipo) >= 0 ? typeof(DateTime) : f.tipo == 'L' ? typeof(bool) : f.tipo == 'I' ? typeof(int) : f.tipo == 'B' ? typeof(double) : typeof(string));
			}
			for (int r = 0; r < registros && cabecera + (r + 1) * longitud <= d.Length; r++)
			{
				int b = cabecera + r * longitud;
				if (d[b] == '*') continue;
				object[] fila = new object[campos.Count];
				for (int i = 0; i < campos.Count; i++) fila[i] = Valor(campos[i], d, b + campos[i].desp, cp, memo);
				if (condiciones.Count > 0 && !condiciones.Exists(c => Cumple(fila[campos.FindIndex(f => f.nombre.Equals(c.Key, StringComparison.OrdinalIgnoreCase))], c.Value))) continue;
				tabla.Rows.Add(fila);
			}
			dataSet.Tables.Add(tabla);
			return tabla.Rows.Count;
		}

		private static bool Cumple(object v, object condicion)
		{
			if (v == DBNull.Value) return false;
			Parametro p = condicion as Parametro;
			if (p == null) return Convert.ToString(v, CultureInfo.InvariantCulture).StartsWith((string)condicion, StringComparison.OrdinalIgnoreCase);
			return Equals(v, Convert.ChangeType(p.valor, v.GetType(), CultureInfo.InvariantCulture));
		}

		private static object Valor(Campo f, byte[] d, int b, Encoding cp, byte[] memo)
		{
			string texto = f.tipo == 'I' || f.tipo == 'Y' || f.tipo == 'T' || f.tipo == 'B' || f.tipo == 'M' && f.largo == 4 ? null : cp.GetString(d, b, f.largo);
			switch (f.tipo)
			{
				case 'N': case 'F':
					decimal n;
					return decimal.TryParse(texto.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? (object)n : DBNull.Value;
				case 'D':
					DateTime fecha;
					return DateTime.TryParseExact(texto, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha) ? fecha : new DateTime(1899, 12, 30);
				case 'T':
					int dia = BitConverter.ToInt32(d, b);
					return dia == 0 ? new DateTime(1899, 12, 30) : new DateTime(1970, 1, 1).AddDays(dia - 2440588).AddMilliseconds(BitConverter.ToInt32(d, b + 4));
				case 'L': return "TtYy".IndexOf(texto[0]) >= 0 ? true : "FfNn".IndexOf(texto[0]) >= 0 ? (object)false : DBNull.Value;
				case 'I': return BitConverter.ToInt32(d, b);
				case 'B': return BitConverter.ToDouble(d, b);
				case 'Y': return BitConverter.ToInt64(d, b) / 10000m;
				case 'M':
					// Block number in the record (binary, or ASCII digits in dBase files); in the .fpt,
					// the block size is at byte 6 and each block starts with type and length, big-endian.
					int bloque = texto == null ? BitConverter.ToInt32(d, b) : int.Parse("0" + texto.Trim());
					if (bloque == 0 || memo == null) return "";
					int inicio = bloque * Grande(memo, 6, 2);
					return cp.GetString(memo, inicio + 8, Grande(memo, inicio + 4, 4));
				default: return texto.TrimEnd(' ', '\0');
			}
		}

		private static int Grande(byte[] a, int pos, int n)
		{
			int v = 0;
			for (int i = 0; i < n; i++) v = (v << 8) | a[pos + i];
			return v;
		}

		private class Campo { public string nombre; public char tipo; public int desp, largo; }

		private class Parametro { public object valor; public Parametro(object v) { valor = v; } }
	}
}
