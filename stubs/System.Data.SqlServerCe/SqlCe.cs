// Stand-in for SQL Server Compact (System.Data.SqlServerCe): hands each statement on to SQLite through
// Mono.Data.Sqlite, rewriting only the parts of the Compact dialect that SQLite can't read.
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        private string connectionString;

        static SqlCeConnection()
        {
            SqliteFunction.RegisterFunction(typeof(DateDiffFunction));
            SqliteFunction.RegisterFunction(typeof(DateAddFunction));
            SqliteFunction.RegisterFunction(typeof(ConvertFunction));
        }

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal static string GetFileName(string connectionString)
        {
            return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                // Only Data Source reaches SQLite; other keywords such as Password take no effect
                // here, whereas SQL Server Compact applies them.
                Inner.ConnectionString = "Data Source=" + GetFileName(value);
            }
        }

        public override string Database => string.Empty;
        public override string DataSource => GetFileName(connectionString);
        public override string ServerVersion => "3.5.8080.0";
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => connection;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; inner.Connection = connection?.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; inner.Transaction = transaction?.Inner; }
        }

        public override void Cancel() => inner.Cancel();
        /// <summary>
        /// Empty here, while SQL Server Compact prepares the command on the data source.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();

        private SqliteCommand Prepared()
        {
            inner.CommandText = Rewrite(CommandText);
            return inner;
        }

        /// <summary>The Compact dialect that SQLite can't read: TOP (n), INFORMATION_SCHEMA.COLUMNS and the unit or type word of DATEDIFF, DATEADD and CONVERT.</summary>
        internal static string Rewrite(string sql)
        {
            // Only an upper-case TOP (n) right after the first SELECT becomes LIMIT; a TOP in a
            // subquery or in lower case reaches SQLite unchanged, though SQL Server Compact
            // accepts both.
            var top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s*\((\d+)\)");
            if (top.Success)
                sql = "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            // This view has only TABLE_NAME and COLUMN_NAME; the one in SQL Server Compact also
            // has columns such as DATA_TYPE and ORDINAL_POSITION.
            sql = sql.Replace("INFORMATION_SCHEMA.COLUMNS",
                "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME FROM sqlite_master AS m, pragma_table_info(m.name) AS p WHERE m.type = 'table')");
            return Regex.Replace(sql, @"\b(DATEDIFF|DATEADD|CONVERT)\((\w+),", "$1('$2',");
        }

        public override int ExecuteNonQuery() => Prepared().ExecuteNonQuery();
        public override object ExecuteScalar() => Prepared().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new SqlCeDataReader(Prepared().ExecuteReader(behavior));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public override object this[int ordinal] => inner[ordinal];
        public override object this[string name] => inner[name];
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override System.Collections.IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override int GetValues(object[] values) => inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override bool NextResult() => inner.NextResult();
        public override bool Read() => inner.Read();
        public override void Close() => inner.Close();
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
    }

    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void CreateDatabase() => SqliteConnection.CreateFile(SqlCeConnection.GetFileName(connectionString));

        public void Dispose() { }
    }

    /// <summary>Whole unit boundaries crossed between two dates, as the Compact DATEDIFF counts them.</summary>
    [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class DateDiffFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var unit = TicksPer(args[0]);
            return ToDate(args[2]).Ticks / unit - ToDate(args[1]).Ticks / unit;
        }

        /// <summary>The length of a DAY, HOUR, MINUTE, SECOND or (any other word) MILLISECOND.</summary>
        internal static long TicksPer(object unit)
        {
            // YEAR, MONTH, WEEK and short forms such as dd or mi all fall to milliseconds here,
            // while SQL Server Compact takes them as their own units.
            switch (((string)unit).ToUpperInvariant())
            {
                case "DAY": return TimeSpan.TicksPerDay;
                case "HOUR": return TimeSpan.TicksPerHour;
                case "MINUTE": return TimeSpan.TicksPerMinute;
                case "SECOND": return TimeSpan.TicksPerSecond;
                default: return TimeSpan.TicksPerMillisecond;
            }
        }

        internal static DateTime ToDate(object value) => value as DateTime? ?? DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class DateAddFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var number = Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
            var date = DateDiffFunction.ToDate(args[2]).AddMilliseconds(number * (DateDiffFunction.TicksPer(args[0]) / TimeSpan.TicksPerMillisecond));
            // Returns text, not the datetime that the DATEADD of SQL Server Compact gives.
            return date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
        }
    }

    [SqliteFunction(Name = "CONVERT", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class ConvertFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Only INT, BIGINT and FLOAT convert, INT to a 64-bit value; other types such as
            // NVARCHAR or DATETIME come back unchanged and no style argument is taken, unlike SQL
            // Server Compact.
            switch (((string)args[0]).ToUpperInvariant())
            {
                case "INT":
                case "BIGINT": return Convert.ToInt64(Math.Truncate(Convert.ToDecimal(args[1], CultureInfo.InvariantCulture)));
                case "FLOAT": return Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                default: return args[1];
            }
        }
    }
}
