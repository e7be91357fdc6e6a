// Stand-in for System.Data.OleDb with the Access engine behind it, for systems other than Windows,
// where neither can be had. It holds only the members that src/LocalDB/DL.cs calls and hands the
// work on to SQLite (Microsoft.Data.Sqlite), on the file that the connection string's Data Source
// names; the provider and the other options are ignored. Where Access SQL and SQLite's differ, the
// text is turned into SQLite's: ? placeholders bind by position, SELECT TOP n reads the first n rows,
// a bare table name used as a qualifier is quoted, and LIKE ignores case, Cyrillic letters too.
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder parts = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // ReadWrite, not ReadWriteCreate: as with Access, a missing database file is an error.
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = (string)parts["Data Source"],
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString());
        }

        public void Open()
        {
            Inner.Open();
            // The LIKE operator calls like(pattern, value); SQLite's own ignores case for ASCII only.
            Inner.CreateFunction("like", (string pattern, string value) => pattern != null && value != null
                && Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$",
                                 RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline));
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new OleDbTransaction(Inner.BeginTransaction(isolationLevel));
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class OleDbTransaction
    {
        internal readonly SqliteTransaction Inner;

        internal OleDbTransaction(SqliteTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<object> Values = new List<object>();

        // OLE DB binds by position, so the name is not used.
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand
    {
        private readonly OleDbConnection connection;
        private readonly OleDbTransaction transaction;

        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection) : this(cmdText, connection, null) { }

        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
        {
            CommandText = cmdText;
            this.connection = connection;
            this.transaction = transaction;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(toSqlite().ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return toSqlite().ExecuteNonQuery();
        }

        private SqliteCommand toSqlite()
        {
            SqliteCommand c = connection.Inner.CreateCommand();
            c.Transaction = transaction?.Inner;
            string sql = Regex.Replace(CommandText, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1",
                                       RegexOptions.IgnoreCase | RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"(?<![\[\w])([A-Za-z_]\w*)\.(?=\w)", "[$1].");
            int position = 0;
            c.CommandText = Regex.Replace(sql, @"\?", m => "@p" + position++);
            for (int i = 0; i < Parameters.Values.Count; i++)
            {
                c.Parameters.AddWithValue("@p" + i, Parameters.Values[i]);
            }
            return c;
        }
    }

    public class OleDbDataReader
    {
        private readonly SqliteDataReader inner;

        internal OleDbDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool HasRows => inner.HasRows;

        public bool Read()
        {
            return inner.Read();
        }

        public bool IsDBNull(int ordinal)
        {
            return inner.IsDBNull(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            return inner.GetInt32(ordinal);
        }

        public string GetString(int ordinal)
        {
            return inner.GetString(ordinal);
        }
    }
}
