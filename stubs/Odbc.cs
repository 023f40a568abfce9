// Stand-in for System.Data.Odbc's OdbcConnection and OdbcDataAdapter, the members CfinH calls, on
// builds not on Windows (declared in namespace FincasBox, so CfinH's names resolve here first).
// Mono's classes do reach the Access file through Debian's odbc-mdbtools driver, but GetSchema throws
// (Mono's System.Data lacks its ODBC metadata, mono/mono#20352), every column comes back unnamed
// (the driver leaves SQLColAttribute's length unset) and Fill(DataSet) stops at SQLMoreResults, which
// the driver lacks. These wrap Mono's classes: the rows come from them, the table list from the
// driver's LIST TABLES (user tables only) and a table's column names from its DESCRIBE TABLE.
using System.Data;

namespace FincasBox
{
    public class OdbcConnection
    {
        internal readonly System.Data.Odbc.OdbcConnection real;

        public OdbcConnection(string connectionString) { real = new System.Data.Odbc.OdbcConnection(connectionString); }
        public void Open() { real.Open(); }
        public void Close() { real.Close(); }

        /// <summary>The "Tables" collection: TABLE_NAME and TABLE_TYPE of each user table.</summary>
        public DataTable GetSchema(string collectionName)
        {
            DataTable tablas = Leer("LIST TABLES");
            tablas.Columns[0].ColumnName = "TABLE_NAME";
            tablas.Columns.Add("TABLE_TYPE", typeof(string), "'TABLE'");
            return tablas;
        }

        internal DataTable Leer(string sql)
        {
            DataTable t = new DataTable();
            new System.Data.Odbc.OdbcDataAdapter(sql, real).Fill(t);
            return t;
        }
    }

    public class OdbcDataAdapter
    {
        private readonly string sql;
        private readonly OdbcConnection cn;

        /// <summary>Statements of the shape SELECT * FROM [table].</summary>
        public OdbcDataAdapter(string selectCommandText, OdbcConnection selectConnection) { sql = selectCommandText; cn = selectConnection; }

        public int Fill(DataTable dataTable)
        {
            new System.Data.Odbc.OdbcDataAdapter(sql, cn.real).Fill(dataTable);
            DataTable columnas = cn.Leer("DESCRIBE TABLE " + sql.Substring(sql.IndexOf(" FROM ") + 6));
            for (int i = 0; i < columnas.Rows.Count; i++) dataTable.Columns[i].ColumnName = (string)columnas.Rows[i][0];
            return dataTable.Rows.Count;
        }
    }
}
