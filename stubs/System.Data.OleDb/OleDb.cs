// Stand-in for System.Data.OleDb, whose Jet and SQL Server providers work on Windows only. Own code
// with only the members CalroTec.COM calls, handing on to Microsoft.Data.Sqlite:
// - Provider=Microsoft.Jet.OLEDB.4.0: the SQLite file named by Data Source;
// - Provider=SQLOLEDB: the SQLite file named by Initial Catalog.
// The server name, user and passwords are not used. A file that does not exist is not created:
// Open fails, as it does for a missing .MDB.
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        public string ConnectionString { get; set; }

        internal SqliteConnection Inner { get; private set; }

        public void Open()
        {
            var parts = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string provider = parts.TryGetValue("Provider", out object p) ? p.ToString() : "";
            string file = (provider.Equals("SQLOLEDB", StringComparison.OrdinalIgnoreCase) ? parts["Initial Catalog"] : parts["Data Source"]).ToString();
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadWrite }.ToString());
            Inner.Open();
        }

        public OleDbTransaction BeginTransaction() => new OleDbTransaction(Inner.BeginTransaction());

        public void Close() => Inner?.Close();

        public void Dispose() => Inner?.Dispose();
    }

    public class OleDbTransaction
    {
        internal OleDbTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        public void Commit() => Inner.Commit();

        public void Rollback() => Inner.Rollback();
    }

    public class OleDbParameterCollection
    {
        internal List<object> Values { get; } = new List<object>();

        /// <summary>
        /// OLE DB binds by position: the name is not used.
        /// </summary>
        public void AddWithValue(string parameterName, object value) => Values.Add(value);

        public void Clear() => Values.Clear();
    }

    public class OleDbCommand : IDisposable
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private string commandText;

        public OleDbConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// Refused while this command's reader is open, as ADO.NET does.
        /// </summary>
        public string CommandText
        {
            get => commandText;
            set
            {
                inner.CommandText = ToSqlite(value);
                commandText = value;
            }
        }

        public OleDbDataReader ExecuteReader() => new OleDbDataReader(Bind().ExecuteReader());

        public int ExecuteNonQuery() => Bind().ExecuteNonQuery();

        public void Dispose() => inner.Dispose();

        private SqliteCommand Bind()
        {
            inner.Connection = Connection.Inner;
            inner.Transaction = Transaction?.Inner;
            inner.Parameters.Clear();
            for (int i = 0; i < Parameters.Values.Count; i++)
            {
                inner.Parameters.AddWithValue("@p" + i, Parameters.Values[i] ?? DBNull.Value);
            }
            return inner;
        }

        /// <summary>
        /// Names the "?" marks outside quoted literals @p0, @p1, ... in order, and reads Jet's
        /// "DELETE * FROM t" and SQL Server's "DELETE t WHERE" as "DELETE FROM t".
        /// </summary>
        private static string ToSqlite(string sql)
        {
            if (sql == null)
            {
                return null;
            }
            var text = new StringBuilder();
            bool quoted = false;
            int n = 0;
            foreach (char c in sql)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                text.Append(c == '?' && !quoted ? "@p" + n++ : c.ToString());
            }
            return Regex.Replace(text.ToString(), @"^\s*DELETE\s+(\*\s+FROM\s+|(?!FROM\s))", "DELETE FROM ", RegexOptions.IgnoreCase);
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader inner;

        internal OleDbDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool HasRows => inner.HasRows;

        public object this[string name] => inner[name];

        public object this[int ordinal] => inner[ordinal];

        public bool Read() => inner.Read();

        public void Close() => inner.Close();

        public void Dispose() => inner.Dispose();
    }
}
