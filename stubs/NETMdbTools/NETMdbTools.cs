// Stand-in for NETMdbTools, the .NET wrapper of the mdbtools library that reads Access database files. It
// reads, read-only through Microsoft.Data.Sqlite, the SQLite file that the System.Data.OleDb stand-in keeps
// an Access database in, and gives values as mdbtools gives them: as text, empty for NULL, "1" or "0" for a
// BIT, numbers and dates in the current culture (a DATETIME kept as a date number comes back as that date),
// an OLE object (LONGBINARY) as its bytes, one character a byte.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace NETMdbTools
{
    public enum NETMdbColType
    {
        BYTE_ARRAY,
        BOOLEAN,
        BYTE,
        DATETIME,
        DOUBLE,
        FLOAT,
        INT,
        LONGINT,
        TEXT,
        MONEY,
        NUMERIC,
        LONGBINARY,
        REPID,
        MEMO
    }

    public class NETMdbDatabase : IDisposable
    {
        private SqliteConnection _connection;
        private List<NETMdbTable> _tables = new List<NETMdbTable>();
        private int _table;

        public void Open(string path)
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            connection.Open();
            _connection = connection;
        }

        public bool IsOpen() => _connection != null;

        public void Close()
        {
            foreach (var table in _tables)
                table.Dispose();
            _connection?.Dispose();
            _connection = null;
        }

        public void Dispose() => Close();

        /// <summary>Loads the database's user tables.</summary>
        public void LoadTables()
        {
            var tables = new List<NETMdbTable>();
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' ORDER BY name";
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        tables.Add(new NETMdbTable(_connection, reader.GetString(0)));
            }
            _tables = tables;
            _table = 0;
        }

        public void MoveFirstTable() => _table = 0;

        public bool MoveNextTable() => ++_table < _tables.Count;

        public NETMdbTable GetTable() => _tables[_table];

        public NETMdbTable GetTableByName(string name) => _tables.FirstOrDefault(t => t.Name == name);
    }

    public class NETMdbTable : IDisposable
    {
        private readonly SqliteConnection _connection;
        private List<NETMdbColumn> _columns = new List<NETMdbColumn>();
        private int _column;
        private SqliteDataReader _cursor;

        internal NETMdbTable(SqliteConnection connection, string name)
        {
            _connection = connection;
            Name = name;
        }

        public string Name { get; }

        public void LoadTableColumns()
        {
            var columns = new List<NETMdbColumn>();
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "SELECT name, type FROM pragma_table_info($table)";
                command.Parameters.AddWithValue("$table", Name);
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        columns.Add(new NETMdbColumn(reader.GetString(0), reader.GetString(1)));
            }
            _columns = columns;
            _column = 0;
        }

        public void MoveFirstCol() => _column = 0;

        public bool NextCol() => ++_column < _columns.Count;

        public NETMdbColumn GetCol() => _columns[_column];

        /// <summary>Puts the cursor before the first row.</summary>
        public void CursorMoveFirst()
        {
            Dispose();
            var command = _connection.CreateCommand();
            command.CommandText = "SELECT * FROM [" + Name + "]";
            _cursor = command.ExecuteReader();
        }

        /// <summary>Moves the cursor to the next row; false past the last.</summary>
        public bool CursorNextItem() => _cursor.Read();

        public NETMdbValue GetValue(string columnName)
        {
            var value = _cursor[columnName];
            if (value is DBNull)
                return new NETMdbValue(string.Empty);
            switch (_columns.First(c => c.Name == columnName).GetType())
            {
                case NETMdbColType.BOOLEAN: return new NETMdbValue(Convert.ToBoolean(value) ? "1" : "0");
                case NETMdbColType.DATETIME: return new NETMdbValue(DateTime.FromOADate(Convert.ToDouble(value)).ToString());
                case NETMdbColType.LONGBINARY: return new NETMdbValue(Encoding.Latin1.GetString((byte[])value));
                default: return new NETMdbValue(Convert.ToString(value));
            }
        }

        public void Dispose()
        {
            _cursor?.Dispose();
            _cursor = null;
        }
    }

    public class NETMdbColumn
    {
        private readonly NETMdbColType _type;

        internal NETMdbColumn(string name, string declaredType)
        {
            Name = name;
            switch (declaredType.ToUpperInvariant())
            {
                case "INTEGER": _type = NETMdbColType.LONGINT; break;
                case "SMALLINT": _type = NETMdbColType.INT; break;
                case "DOUBLE": _type = NETMdbColType.DOUBLE; break;
                case "DATETIME": _type = NETMdbColType.DATETIME; break;
                case "BIT": _type = NETMdbColType.BOOLEAN; break;
                case "LONGBINARY": _type = NETMdbColType.LONGBINARY; break;
                case "GUID": _type = NETMdbColType.REPID; break;
                default: _type = NETMdbColType.TEXT; break;
            }
        }

        public string Name { get; }

        /// <summary>The column's type, by the name that mdbtools gives it.</summary>
        public new NETMdbColType GetType() => _type;
    }

    public class NETMdbValue
    {
        internal NETMdbValue(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
