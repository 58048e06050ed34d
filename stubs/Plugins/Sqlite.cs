// Stand-in for Mono.Data.Sqlite: hands on to Microsoft.Data.Sqlite.
// Own code, written from what DataHelper and UserDataHelper call: a connection that takes Mono's connection
// strings ("URI=file:<path>", "Data Source=<path>[,Version=3]", ';' or ',' between the pairs), a command whose
// CreateCommand/ExecuteReader give this namespace's types, a data reader and a parameter. The native SQLite
// comes with SQLitePCLRaw.bundle_e_sqlite3 (linux-x64, linux-arm64 and the other runtimes).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    /// <summary>A connection to one SQLite file; the connection string may be in Mono's form.</summary>
    public class SqliteConnection : Ms.SqliteConnection
    {
        public SqliteConnection() { }

        public SqliteConnection(string connectionString) : base(ToMicrosoft(connectionString)) { }

        public override string ConnectionString
        {
            get { return base.ConnectionString; }
            set { base.ConnectionString = ToMicrosoft(value); }
        }

        public override SqliteCommand CreateCommand()
        {
            return new SqliteCommand(null, this) { Transaction = Transaction };
        }

        /// <summary>The transaction begun on this connection and not yet ended, else null.</summary>
        internal Ms.SqliteTransaction PendingTransaction
        {
            get { return Transaction; }
        }

        // A ',' starts a new pair only where a key such as "Version=" follows, so paths keep their commas.
        static readonly Regex PairSeparator = new Regex(@"(?:;|,(?=\s*[A-Za-z][A-Za-z ]*=))");

        /// <summary>Turns Mono's connection string into Microsoft.Data.Sqlite's; an already converted one stays the same.</summary>
        static string ToMicrosoft(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;
            var builder = new Ms.SqliteConnectionStringBuilder();
            foreach (string pair in PairSeparator.Split(connectionString))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                    continue;
                string key = pair.Substring(0, eq).Trim().ToLowerInvariant().Replace(" ", string.Empty);
                string value = pair.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "uri":
                        if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                            value = value.Substring(7);
                        else if (value.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                            value = value.Substring(5);
                        builder.DataSource = value;
                        break;
                    case "datasource":
                    case "filename":
                        builder.DataSource = value;
                        break;
                    case "mode":
                        builder.Mode = (Ms.SqliteOpenMode)Enum.Parse(typeof(Ms.SqliteOpenMode), value, true);
                        break;
                    case "readonly":
                        if (IsTrue(value))
                            builder.Mode = Ms.SqliteOpenMode.ReadOnly;
                        break;
                    case "failifmissing":
                        if (IsTrue(value) && builder.Mode == Ms.SqliteOpenMode.ReadWriteCreate)
                            builder.Mode = Ms.SqliteOpenMode.ReadWrite;
                        break;
                    case "pooling":
                        builder.Pooling = IsTrue(value);
                        break;
                    case "defaulttimeout":
                        builder.DefaultTimeout = int.Parse(value);
                        break;
                    case "cache":
                        builder.Cache = (Ms.SqliteCacheMode)Enum.Parse(typeof(Ms.SqliteCacheMode), value, true);
                        break;
                    // Version=3, New=True, UseUTF16Encoding... need nothing: the file is SQLite 3 and is created when missing.
                    default:
                        break;
                }
            }
            return builder.ToString();
        }

        static bool IsTrue(string value)
        {
            return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1"
                || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>An SQL statement on a SqliteConnection.</summary>
    public class SqliteCommand : Ms.SqliteCommand
    {
        public SqliteCommand() { }

        public SqliteCommand(string commandText) : base(commandText) { }

        public SqliteCommand(SqliteConnection connection) : base(null, connection) { }

        public SqliteCommand(string commandText, SqliteConnection connection) : base(commandText, connection) { }

        public new SqliteDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            Enlist();
            return new SqliteDataReader(base.ExecuteReader(behavior));
        }

        public override int ExecuteNonQuery()
        {
            Enlist();
            return base.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Enlist();
            return base.ExecuteScalar();
        }

        // As in Mono (and SQLite itself) a transaction belongs to the connection: every command on it takes part,
        // whether or not its Transaction was set; Microsoft.Data.Sqlite wants it set, so it is set here.
        void Enlist()
        {
            SqliteConnection connection = Connection as SqliteConnection;
            if (connection != null && Transaction != connection.PendingTransaction)
                Transaction = connection.PendingTransaction;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }
    }

    /// <summary>A named value for "@name" or ":name" in the command text.</summary>
    public class SqliteParameter : Ms.SqliteParameter
    {
        public SqliteParameter() { }

        public SqliteParameter(string parameterName, object value) : base(parameterName, value ?? DBNull.Value) { }
    }

    /// <summary>Rows of a query; hands every call on to Microsoft.Data.Sqlite's reader.</summary>
    public class SqliteDataReader : DbDataReader
    {
        readonly Ms.SqliteDataReader inner;

        internal SqliteDataReader(Ms.SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public override object this[int ordinal] { get { return inner[ordinal]; } }
        public override object this[string name] { get { return inner[name]; } }
        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }

        public override bool Read() { return inner.Read(); }
        public override bool NextResult() { return inner.NextResult(); }
        public override void Close() { inner.Close(); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }

        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return inner.GetValues(values); }
        public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }
        public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
