// Stand-in for System.Data.OleDb and the Microsoft Access database engine (Jet/ACE) behind it, which work on
// Windows only. It keeps an Access database as a SQLite file, through Microsoft.Data.Sqlite, and runs the SQL
// that Velsavel.Windows.Aquaflex writes: parameters bound by position (? and @name alike), SELECT TOP n,
// DELETE * FROM, #yyyy-MM-dd HH:mm:ss# date literals, dates kept as OLE Automation date numbers as Access
// keeps them, and MSysObjects as the engine's own catalogue. Values come back typed by the column's declared
// type: INTEGER int, SMALLINT short, DOUBLE double, DATETIME DateTime, BIT bool, TEXT string.
// The connection string's Data Source names the file; the database password is not checked.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// This stub has only three members, unlike the System.Data.OleDb enum, which has many, and
    /// nothing here reads their value.
    /// </summary>
    public enum OleDbType
    {
        Integer,
        Double,
        DBTimeStamp
    }

    public class OleDbConnection : DbConnection
    {
        private SqliteConnection _connection;

        public OleDbConnection()
            : this(string.Empty)
        {
        }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => string.Empty;

        public override string DataSource => (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"];

        public override string ServerVersion => "SQLite " + (_connection ?? throw NotOpen()).ServerVersion;

        public override ConnectionState State => _connection == null ? ConnectionState.Closed : ConnectionState.Open;

        internal SqliteConnection Engine => _connection ?? throw NotOpen();

        /// <summary>Opens the database file, making it when it does not exist yet.</summary>
        public override void Open()
        {
            if (_connection != null)
                throw new InvalidOperationException("The connection is already open.");
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource, Pooling = false }.ToString());
            connection.Open();
            _connection = connection;
        }

        public override void Close()
        {
            _connection?.Dispose();
            _connection = null;
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        public new OleDbCommand CreateCommand() => new OleDbCommand(null, this);

        /// <summary>
        /// The isolationLevel argument is ignored here and SQLite's default transaction is begun,
        /// unlike System.Data.OleDb, which asks the provider for the given level.
        /// </summary>
        public new OleDbTransaction BeginTransaction(IsolationLevel isolationLevel) => new OleDbTransaction(this, Engine.BeginTransaction());

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        private static InvalidOperationException NotOpen() => new InvalidOperationException("The connection is not open.");
    }

    public class OleDbTransaction : DbTransaction
    {
        private readonly OleDbConnection _connection;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction transaction)
        {
            _connection = connection;
            Engine = transaction;
        }

        internal SqliteTransaction Engine { get; }

        public override IsolationLevel IsolationLevel => Engine.IsolationLevel;

        protected override DbConnection DbConnection => _connection;

        public override void Commit() => Engine.Commit();

        public override void Rollback() => Engine.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Engine.Dispose();
            base.Dispose(disposing);
        }
    }

    public class OleDbCommand : DbCommand
    {
        // String literals pass as they are; date literals, ? and @name placeholders are replaced.
        private static readonly Regex Tokens = new Regex(@"'(?:[^']|'')*'|#(?<date>[0-9][0-9 :/.-]*)#|\?|@\w+");
        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s+(?<count>\d+)\s+(?<rest>.*?)[\s;]*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex DeleteAll = new Regex(@"^\s*DELETE\s+\*\s+FROM\b", RegexOptions.IgnoreCase);
        private static readonly Regex Catalogue = new Regex(@"\bMSysObjects\b", RegexOptions.IgnoreCase);

        public OleDbCommand()
            : this(null, null)
        {
        }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

        public new OleDbConnection Connection { get; set; }

        public new OleDbTransaction Transaction { get; set; }

        public new OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (OleDbConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => Parameters;

        protected override DbTransaction DbTransaction
        {
            get => Transaction;
            set => Transaction = (OleDbTransaction)value;
        }

        public new OleDbDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        /// <summary>
        /// behavior is ignored, so flags such as CloseConnection have no effect here, unlike
        /// System.Data.OleDb, which honours them.
        /// </summary>
        public new OleDbDataReader ExecuteReader(CommandBehavior behavior) => new OleDbDataReader(ToEngineCommand().ExecuteReader());

        public override int ExecuteNonQuery()
        {
            using (var command = ToEngineCommand())
                return command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        /// <summary>
        /// Does nothing here, whereas System.Data.OleDb tries to cancel a running command.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Does nothing here, whereas System.Data.OleDb prepares the command on the data source and
        /// needs an open connection for it.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new OleDbParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        /// <summary>Turns the command's Jet SQL into SQLite's, with its parameters bound by position.</summary>
        private SqliteCommand ToEngineCommand()
        {
            var command = Connection.Engine.CreateCommand();
            command.Transaction = Transaction?.Engine;
            var sql = Catalogue.Replace(DeleteAll.Replace(CommandText, "DELETE FROM"), "sqlite_master");
            var top = Top.Match(sql);
            if (top.Success)
                sql = "SELECT " + top.Groups["rest"].Value + " LIMIT " + top.Groups["count"].Value;
            command.CommandText = Tokens.Replace(sql, token =>
            {
                if (token.Value[0] == '\'')
                    return token.Value;
                if (token.Value[0] == '#')
                    return DateTime.Parse(token.Groups["date"].Value, CultureInfo.InvariantCulture).ToOADate().ToString("R", CultureInfo.InvariantCulture);
                var name = "@p" + command.Parameters.Count;
                var value = Parameters[command.Parameters.Count].Value;
                command.Parameters.AddWithValue(name, value is DateTime date ? date.ToOADate() : value ?? DBNull.Value);
                return name;
            });
            return command;
        }
    }

    public class OleDbDataReader : DbDataReader
    {
        private readonly SqliteDataReader _reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override int Depth => 0;

        public override int FieldCount => _reader.FieldCount;

        public override bool HasRows => _reader.HasRows;

        public override bool IsClosed => _reader.IsClosed;

        public override int RecordsAffected => _reader.RecordsAffected;

        public override bool Read() => _reader.Read();

        public override bool NextResult() => _reader.NextResult();

        public override string GetName(int ordinal) => _reader.GetName(ordinal);

        public override int GetOrdinal(string name) => _reader.GetOrdinal(name);

        /// <summary>
        /// Gives SQLite's type name for the column, such as INTEGER or DOUBLE, where
        /// System.Data.OleDb gives OLE DB type names such as DBTYPE_I4.
        /// </summary>
        public override string GetDataTypeName(int ordinal) => _reader.GetDataTypeName(ordinal);

        public override Type GetFieldType(int ordinal) => DeclaredType(ordinal) ?? _reader.GetFieldType(ordinal);

        public override bool IsDBNull(int ordinal) => _reader.IsDBNull(ordinal);

        public override object GetValue(int ordinal)
        {
            var value = _reader.GetValue(ordinal);
            var type = DeclaredType(ordinal);
            if (value is DBNull || type == null)
                return value;
            if (type == typeof(DateTime))
                return DateTime.FromOADate(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));

        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));

        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));

        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);

        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));

        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));

        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));

        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);

        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));

        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));

        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));

        public override string GetString(int ordinal) => (string)GetValue(ordinal);

        /// <summary>
        /// GetBytes and GetChars both throw here, while System.Data.OleDb reads binary and text
        /// columns in chunks.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new NotSupportedException();

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override void Close() => _reader.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _reader.Dispose();
            base.Dispose(disposing);
        }

        // The .NET type that OLE DB gives for the column's declared type; null for an expression the engine types itself.
        private Type DeclaredType(int ordinal)
        {
            switch (_reader.GetDataTypeName(ordinal).ToUpperInvariant())
            {
                case "INTEGER": return typeof(int);
                case "SMALLINT": return typeof(short);
                case "DOUBLE": return typeof(double);
                case "DATETIME": return typeof(DateTime);
                case "BIT": return typeof(bool);
                case "TEXT": return typeof(string);
                default: return null;
            }
        }
    }

    public class OleDbParameter : DbParameter
    {
        public OleDbParameter()
        {
        }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        /// <summary>
        /// DbType is only stored here. It is not inferred from Value and plays no part in binding,
        /// unlike System.Data.OleDb, which infers it from Value.
        /// </summary>
        public override DbType DbType { get; set; }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
        }
    }

    public class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> _items = new List<OleDbParameter>();

        public new OleDbParameter this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public override int Count => _items.Count;

        public override object SyncRoot => _items;

        public OleDbParameter Add(OleDbParameter value)
        {
            _items.Add(value);
            return value;
        }

        /// <summary>
        /// The type argument is dropped here, unlike System.Data.OleDb, which sets the parameter's
        /// OleDbType from it.
        /// </summary>
        public OleDbParameter Add(string name, OleDbType type) => Add(new OleDbParameter(name, null));

        public OleDbParameter AddWithValue(string name, object value) => Add(new OleDbParameter(name, value));

        public override int Add(object value)
        {
            Add((OleDbParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values)
                Add(value);
        }

        public override void Clear() => _items.Clear();

        public override bool Contains(object value) => _items.Contains(value as OleDbParameter);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => _items.GetEnumerator();

        public override int IndexOf(object value) => _items.IndexOf(value as OleDbParameter);

        public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);

        public override void Insert(int index, object value) => _items.Insert(index, (OleDbParameter)value);

        public override void Remove(object value) => _items.Remove((OleDbParameter)value);

        public override void RemoveAt(int index) => _items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => _items[index];

        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => _items[index] = (OleDbParameter)value;

        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (OleDbParameter)value;
    }

    /// <summary>Fill, Update and ContinueUpdateOnError come from DbDataAdapter.</summary>
    public class OleDbDataAdapter : DbDataAdapter
    {
    }
}
