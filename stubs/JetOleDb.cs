// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which exists only on Windows:
// the staging database is a SQLite file at the connection string's Data Source, read through Mono.Data.Sqlite.
// Only the members that ExcelExportInterface calls are here.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Provider is stored but never read in this stub; the real OleDbConnection loads the named
        /// provider.
        /// </summary>
        public string Provider { set { this["Provider"] = value; } }
        public string DataSource { set { this["Data Source"] = value; } }
    }

    public class OleDbConnection
    {
        internal readonly SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
            csb.ConnectionString = connectionString;
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = (string)csb["Data Source"];
            sqlite.FailIfMissing = true;
            Sqlite = new SqliteConnection(sqlite.ConnectionString);
        }

        public void Open() { Sqlite.Open(); }

        public void Close() { Sqlite.Close(); }
    }

    public class OleDbCommand : IDisposable
    {
        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }

        public void Dispose() { }
    }

    public class OleDbDataAdapter : IDisposable
    {
        public OleDbCommand SelectCommand { get; set; }

        // SqliteDataAdapter, as any data adapter, opens a closed connection and closes it again
        public int Fill(DataSet dataSet, string srcTable)
        {
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(SelectCommand.CommandText, SelectCommand.Connection.Sqlite))
                return adapter.Fill(dataSet, srcTable);
        }

        public void Dispose() { }
    }
}
