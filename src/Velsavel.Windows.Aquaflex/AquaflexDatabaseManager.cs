/*
 * Opens an Access-style database file through the NETMdbTools library, caches each table's column
 * metadata, and reads rows into plain objects. A table is matched to the class named like `T`, and
 * each column to the property of the same name. The manager's static constructor installs an
 * assembly resolver that picks the x86 or x64 NETMdbTools.dll for the running process. A
 * connection opens the file and loads the table list in its constructor; later reads find tables
 * in that cached list by name. Predicate reads convert only the predicate's columns first and read
 * the remaining columns only for rows that pass.
 */
using NETMdbTools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Velsavel.Windows.Aquaflex
{
    internal class AssemblyResolverAquaflexDatabase
    {
        /// <summary>
        /// Adds the handler to the current AppDomain; each call adds it again, so it is meant to
        /// run once, from the manager's static constructor.
        /// </summary>
        public static void HandleUnresolvedAssemblies()
        {
            AppDomain.CurrentDomain.AssemblyResolve += currentDomain_AssemblyResolve;
        }

        private static System.Reflection.Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only requests whose assembly name begins with NETMdbTools are handled; null for any
            // other lets the runtime's normal resolution failure continue.
            if (args.Name.StartsWith("NETMdbTools"))
            {
                // IntPtr.Size is 8 in a 64-bit process, so the DLL is loaded from an "x64" folder
                // beside the executing assembly, otherwise from "x86", matching the process
                // bitness.
                return System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(
                    System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    IntPtr.Size == 8 ? "x64" : "x86"), "NETMdbTools.dll"));
            }
            return null;
        }

    }

    /// <summary>
    /// Thrown by the read methods when NETMdbTools returns no table for a name taken from the
    /// cached table list.
    /// </summary>
    public class AquaflexDatabaseException : Exception
    {
        public AquaflexDatabaseException(string message)
            : base(message)
        {

        }
    }

    public class AquaflexDatabaseManager
    {
        private string _filepath;

        /// <summary>
        /// Runs before the first use of the manager, so the resolver is registered before
        /// OpenConnection creates the connection that uses NETMdbTools types.
        /// </summary>
        static AquaflexDatabaseManager()
        {
            AssemblyResolverAquaflexDatabase.HandleUnresolvedAssemblies();
        }

        /// <summary>
        /// The value is stored as-is and later passed to NETMdbDatabase.Open, so it must be a file
        /// path rather than a provider connection string.
        /// </summary>
        public AquaflexDatabaseManager(string connectionString)
        {
            _filepath = connectionString;
        }

        /// <summary>
        /// Each call opens the file again and reloads all table metadata; the caller owns the
        /// returned connection and must dispose it.
        /// </summary>
        public AquaflexDatabaseConnection OpenConnection()
        {
            return new AquaflexDatabaseConnection(_filepath);
        }

        public string ProviderName
        {
            get
            {
                return "MdbTools";
            }
        }
    }

    /// <summary>
    /// Holds one open NETMdbDatabase plus the table metadata read when the connection was built;
    /// reads hold `_dbLock` so cursor moves on the shared database do not interleave.
    /// </summary>
    public class AquaflexDatabaseConnection : IDisposable
    {
        private NETMdbDatabase _database;
        private object _dbLock;
        private string _filepath;
        /// <summary>
        /// Filled once by UpdateTableInfo in the constructor; all lookups by class name search this
        /// list, not the live database.
        /// </summary>
        private List<TableInfo> _tables;

        /// <summary>
        /// Column order here matches the NETMdbTools column cursor, and the positional row arrays
        /// from ReadTable use the same index order.
        /// </summary>
        public class TableInfo
        {
            private DatabaseColumn[] columnArrays;

            public string Name { get; private set; }

            public DatabaseColumn[] Columns
            {
                get
                {
                    return columnArrays;
                }
            }

            public TableInfo(NETMdbTable table)
            {
                Name = table.Name;

                UpdateColumnsFromTable(table);
            }

            protected void UpdateColumnsFromTable(NETMdbTable table)
            {
                List<DatabaseColumn> cols = new List<DatabaseColumn>();

                // Columns must be loaded and the cursor reset before iterating; the do/while reads
                // the first column before NextCol is checked.
                table.LoadTableColumns();
                table.MoveFirstCol();
                do
                {
                    NETMdbColumn mdbCol = table.GetCol();
                    cols.Add(new DatabaseColumn(mdbCol));
                }
                while (table.NextCol());

                columnArrays = cols.ToArray();
            }

            internal void Dispose()
            {
            }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(Name + " Columns:");
                foreach (var col in columnArrays)
                {
                    builder.AppendLine(col.ToString());
                }

                return builder.ToString();
            }
        }



        /// <summary>
        /// Wraps one NETMdbTools column and supplies the CLR type and string-to-value conversion
        /// used when filling objects.
        /// </summary>
        public class DatabaseColumn
        {
            public string Name { get; private set; }

            public NETMdbColType NETMdbType { get; private set; }

            public Type SystemType
            {
                get
                {
                    return GetSystemType();
                }
            }

            public bool IsNullable { get; private set; }

            public DatabaseColumn(NETMdbColumn source)
            {
                Name = source.Name;
                // `GetType()` here is the NETMdbColumn method returning the library's column type
                // enum, not `object.GetType()`.
                NETMdbType = source.GetType();
                // Nullability is decided by column type alone, not by any per-column flag in the
                // file.
                IsNullable = TypeIsNullable(NETMdbType);
            }



            internal Type GetSystemType()
            {
                switch (NETMdbType)
                {
                    case NETMdbColType.BYTE_ARRAY: return typeof(Byte[]);
                    case NETMdbColType.BOOLEAN: return typeof(bool);
                    case NETMdbColType.BYTE: return typeof(byte);
                    case NETMdbColType.DATETIME: return typeof(DateTime);
                    case NETMdbColType.DOUBLE: return typeof(double);
                    case NETMdbColType.FLOAT: return typeof(float);
                    // INT maps to 16-bit short and LONGINT to 32-bit int, so properties for these
                    // columns must use matching types for SetValue to accept them.
                    case NETMdbColType.INT: return typeof(short);
                    case NETMdbColType.LONGINT: return typeof(int);
                    case NETMdbColType.TEXT: return typeof(string);
                    case NETMdbColType.MONEY: return typeof(decimal);
                    case NETMdbColType.NUMERIC: return typeof(decimal);
                    case NETMdbColType.LONGBINARY: return typeof(Byte[]);
                    case NETMdbColType.REPID: return typeof(Guid);
                    case NETMdbColType.MEMO: return typeof(string);
                    // Any type not listed, as well as TEXT and MEMO, is treated as a string.
                    default: return typeof(string);
                }
            }

            /// <summary>
            /// NETMdbTools returns every value as a string, so each cell passes through here. For
            /// example, a DOUBLE cell "2.5" becomes 2.5 via Convert.ChangeType, which uses the
            /// current culture.
            /// </summary>
            internal object ConvertValue(string value)
            {
                // Empty text becomes null only for the nullable types in TypeIsNullable.
                // LONGBINARY is excluded, so empty binary becomes an empty byte array. A
                // non-nullable numeric type such as MONEY passes "" on to ChangeType, which throws
                // FormatException.
                if (NETMdbType != NETMdbColType.LONGBINARY && string.IsNullOrEmpty(value) && IsNullable)
                    return null;
                var sysType = SystemType;
                // Only the exact text "1" is true; every other string, including "true", gives
                // false.
                if (sysType == typeof(bool))
                    return value == "1";
                // Latin1 maps each character up to U+00FF to one byte, so the byte array has the
                // same length as the string.
                if (sysType == typeof(Byte[]))
                    return Encoding.Latin1.GetBytes(value);
                // Guid.Parse throws on text that is not a GUID; nullable REPID columns have
                // already returned null for empty text above.
                if (sysType == typeof(Guid))
                    return Guid.Parse(value);
                return Convert.ChangeType(value, sysType);
            }

            private bool TypeIsNullable(NETMdbColType netMdbType)
            {
                switch (netMdbType)
                {
                    case NETMdbColType.BYTE:
                    case NETMdbColType.INT:
                    case NETMdbColType.LONGINT:
                    case NETMdbColType.FLOAT:
                    case NETMdbColType.DOUBLE:
                    case NETMdbColType.DATETIME:
                    case NETMdbColType.MEMO:
                    case NETMdbColType.REPID:
                        return true;
                    default:
                        return false;
                }
            }

            public override string ToString()
            {
                // Produces "Int16 Age" for an INT column named Age, using the CLR type name.
                return String.Format("{0} {1}", SystemType.Name, Name);
            }
        }

        public IEnumerable<TableInfo> Tables
        {
            get
            {
                return _tables;
            }
        }

        public string Name { get; private set; }

        public System.Threading.CancellationToken CancelToken { get; set; }

        /// <summary>
        /// Opens the file and loads table metadata before returning, so a failing Open leaves the
        /// database undisposed and the constructor throws.
        /// </summary>
        internal AquaflexDatabaseConnection(string filepath)
        {
            CancelToken = System.Threading.CancellationToken.None;
            _dbLock = new object();
            _filepath = filepath;
            _database = new NETMdbDatabase();
            _tables = new List<TableInfo>();
            Open();
            UpdateTableInfo();
            // Keeps only the file name, so "data\site.mdb" gives "site.mdb".
            Name = new System.IO.FileInfo(filepath).Name;
        }

        /// <summary>
        /// Clears before reloading, so repeated calls do not duplicate entries; the do/while wraps
        /// the first table before MoveNextTable is checked.
        /// </summary>
        private void UpdateTableInfo()
        {
            lock (_dbLock)
            {
                _tables.Clear();
                _database.LoadTables();
                _database.MoveFirstTable();
                do
                {
                    _tables.Add(new TableInfo(_database.GetTable()));
                }
                while (_database.MoveNextTable());
            }
        }

        /// <summary>
        /// Returns every row of T's table for which the predicate holds, stopping early if
        /// CancelToken is cancelled.
        /// </summary>
        public List<T> Select<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            return ReadTableOfType<T>(predicate, CancelToken);
        }

        /// <summary>
        /// Stops once `count` matching rows are collected; a count of 0 or less means no limit.
        /// </summary>
        public List<T> Limit<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate, int count)
        {
            return ReadTableOfType<T>(predicate, CancelToken, count);
        }

        /// <summary>
        /// Passes 0, which ReadTableOfType treats as no limit, so all matching rows are
        /// materialized before the first is taken.
        /// </summary>
        public T FirstOrDefault<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            return ReadTableOfType<T>(predicate, CancelToken,0).FirstOrDefault();
        }

        /// <summary>
        /// A null predicate makes ReadTableOfType read every column of every row into new instances
        /// of T.
        /// </summary>
        public List<T> Select<T>()
        {
            return ReadTableOfType<T>(null, CancelToken);
        }

        /// <summary>
        /// Counts rows by walking the cursor; cancellation returns the count reached so far instead
        /// of throwing.
        /// </summary>
        public int Count<T>()
        {
            int count = 0;
            var type = typeof(T);
            // A type with no table of the same name leaves tableInfo null, so the next line throws
            // NullReferenceException rather than AquaflexDatabaseException.
            var tableInfo = _tables.FirstOrDefault(q => q.Name == type.Name);
            var table = _database.GetTableByName(tableInfo.Name);
            if (table == null)
                throw new AquaflexDatabaseException("Table not found");
            table.LoadTableColumns();
            table.CursorMoveFirst();
            while (!CancelToken.IsCancellationRequested && table.CursorNextItem())
            {
                count++;
            }
            return count;
        }

        private List<T> ReadTable<T>()
        {
            return ReadTable<T>(CancelToken);
        }

        /// <summary>
        /// Reads all rows as object arrays first, then copies each cell into the property whose
        /// name equals the column name; unmatched columns and properties are skipped.
        /// </summary>
        private List<T> ReadTable<T>(System.Threading.CancellationToken cancelToken)
        {
            var type = typeof(T);
            var tableInfo = _tables.FirstOrDefault(q => q.Name == type.Name);
            var list = new List<T>();
            var rows = ReadTable(tableInfo, cancelToken);

            var properties = type.GetProperties();
            // Keyed by column name, so two columns with the same name would make Add throw
            // ArgumentException.
            Dictionary<string, System.Reflection.PropertyInfo> joins = new Dictionary<string, System.Reflection.PropertyInfo>();
            foreach (var col in tableInfo.Columns)
            {
                var aProperty = properties.FirstOrDefault(q => q.Name == col.Name);
                if (aProperty != null)
                {
                    joins.Add(col.Name, aProperty);
                }
            }

            foreach (var row in rows)
            {
                var info = (T)Activator.CreateInstance(type);
                // Uses the column index because row arrays from ReadTable follow the Columns
                // order.
                for (int i = 0; i < tableInfo.Columns.Length; i++)
                {
                    if (joins.ContainsKey(tableInfo.Columns[i].Name))
                        joins[tableInfo.Columns[i].Name].SetValue(info, row[i], null);
                }

                list.Add(info);
            }
            return list;
        }

        private List<object[]> ReadTable(string name)
        {
            var tableInfo = _tables.FirstOrDefault(q => q.Name == name);
            return ReadTable(tableInfo, CancelToken);
        }

        /// <summary>
        /// Converts every cell of every row while holding the lock; a cancelled token ends the loop
        /// and returns the rows collected so far.
        /// </summary>
        private List<object[]> ReadTable(TableInfo tableInfo, System.Threading.CancellationToken cancelToken)
        {
            var colCount = tableInfo.Columns.Length;
            var list = new List<object[]>();
            lock (_dbLock)
            {
                var table = _database.GetTableByName(tableInfo.Name);
                if (table == null)
                    throw new AquaflexDatabaseException("Table not found");
                table.LoadTableColumns();
                table.CursorMoveFirst();
                // CursorNextItem advances before the token is tested, so one extra cursor move
                // happens on cancellation.
                while (table.CursorNextItem() && !cancelToken.IsCancellationRequested)
                {
                    object[] objs = new object[colCount];
                    for (int i = 0; i < colCount; i++)
                    {
                        var value = table.GetValue(tableInfo.Columns[i].Name);
                        objs[i] = tableInfo.Columns[i].ConvertValue(value.Value);
                    }
                    list.Add(objs);
                }
            }
            return list;
        }

        /// <summary>
        /// Walks the cursor once under the lock. With a predicate that names columns, it converts
        /// only those columns, tests the predicate, and reads the rest only for passing rows.
        /// </summary>
        private List<T> ReadTableOfType<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate, System.Threading.CancellationToken cancelToken, int count = 0)
        {
            // Compiled C#4 specific lambda function to determine if a record should be returned or not
            var predicateFunction = predicate != null ? predicate.Compile() : null;

            // Compiles all the property names of the class that the predicate uses
            string[] classProperties = predicate != null ? GetPredicateNodes(predicate.Body).Distinct().ToArray() : new string[0];
            var type = typeof(T);
            // Table and class are matched by T's simple name, e.g. class Person reads table
            // "Person".
            var tableInfo = _tables.FirstOrDefault(q => q.Name == type.Name);
            var colCount = tableInfo.Columns.Length;

            // Generates a datastructure with the provided generic type.
            var list = new List<T>();
            var tProperties = type.GetProperties();

            // Since some types may not be compatible, it matches the columns up with the type's properties.
            var joins = new Dictionary<DatabaseColumn, System.Reflection.PropertyInfo>();
            foreach (var col in tableInfo.Columns)
            {
                var aProperty = tProperties.FirstOrDefault(q => q.Name == col.Name);
                if (aProperty != null)
                {
                    joins.Add(col, aProperty);
                }
            }

            // Compile the table's columns that were used within the predicate
            var tableColumns = new List<DatabaseColumn>();
            // Predicate names that match no column are dropped, so the predicate then sees
            // whatever value that property already holds.
            foreach (var propertyName in classProperties)
            {
                var column = tableInfo.Columns.FirstOrDefault(q => q.Name == propertyName);
                if (column != null)
                {
                    tableColumns.Add(column);
                }
            }

            // At this point, we're reading values from the database.
            // We will open the requested table and load all of its columns.
            lock (_dbLock)
            {
                var table = _database.GetTableByName(tableInfo.Name);
                if (table == null)
                    throw new AquaflexDatabaseException("Table not found");
                table.LoadTableColumns();
                table.CursorMoveFirst();

                NETMdbTools.NETMdbValue mdbValue;
                // One instance is reused across rejected rows and replaced only after a row is
                // added, so a rejected row costs no allocation; its predicate columns are
                // overwritten before each test.
                T info = (T)Activator.CreateInstance(type);
                while (!cancelToken.IsCancellationRequested && table.CursorNextItem())
                {
                    // Only the columns used within the condition shall be read first
                    if (classProperties.Length > 0)
                    {
                        // Only columns that are both used in the predicate and backed by a
                        // property are converted before the test.
                        for (int i = 0; i < tableColumns.Count; i++)
                        {
                            if (joins.ContainsKey(tableColumns[i]))
                            {
                                var column = joins[tableColumns[i]];

                                // We retrieve this value so that it can be checked within the C#4 predicate lambda function
                                mdbValue = table.GetValue(tableColumns[i].Name);
                                column.SetValue(info, tableColumns[i].ConvertValue(mdbValue.Value), null);
                            }
                        }

                        // If the above passed, then we will being reading the rest of the columns, assuming that the above columns matched
                        // Skipping the rest of the columns is faster then checking every single value which may not be used in the query's predicate.
                        if (predicateFunction != null && !predicateFunction(info))
                        {
                            continue;
                        }
                    }
                    // Passing rows, and all rows when no predicate columns were found, have every
                    // matched column converted, predicate columns included a second time.
                    for (int i = 0; i < colCount; i++)
                    {
                        if (joins.ContainsKey(tableInfo.Columns[i]))
                        {
                            var column = joins[tableInfo.Columns[i]];

                            mdbValue = table.GetValue(tableInfo.Columns[i].Name);
                            column.SetValue(info, tableInfo.Columns[i].ConvertValue(mdbValue.Value), null);
                        }
                    }
                    // Covers predicates whose body gave no names, such as `q => q.Active`, whose
                    // body is a bare member access: the row is fully read and then tested.
                    if (classProperties.Length == 0 && predicateFunction != null && !predicateFunction(info))
                    {
                        continue;
                    }
                    list.Add(info);
                    // With count 3, the loop breaks right after the third match is added, leaving
                    // the cursor mid-table.
                    if (count > 0 && list.Count >= count)
                        break;
                    info = (T)Activator.CreateInstance(type);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns a list of property names and uses it to determine applicable table columns
        /// Allows higher performance when parsing values from the database.
        /// Example: db.Select<Person>( q => q.FirstName == "..." && q.LastName == "...") 
        ///     would only check the FirstName and LastName columns
        /// </summary>
        /// <param name="node">Expression node</param>
        /// <returns>A list of node names found</returns>
        private List<string> GetPredicateNodes(System.Linq.Expressions.Expression node)
        {
            // For `q => q.FirstName == "A" && q.Age > 3`, the AndAlso node's sides are binary, not
            // members, so recursion finds "FirstName" and "Age". A bare body such as `q =>
            // q.Active` is neither binary nor unary and yields nothing.
            List<string> list = new List<string>();
            // If the expression node was a simple binary expression, it checks both of its sides
            if (node is System.Linq.Expressions.BinaryExpression)
            {
                var expr = node as System.Linq.Expressions.BinaryExpression;
                if (expr.Left.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess)
                {
                    string item = expr.Left.ToString();
                    var ix = item.IndexOf('.');
                    // "q.FirstName".IndexOf('.') is 1, so Substring(2) leaves "FirstName"; with no
                    // dot, IndexOf is -1 and the whole text is kept.
                    item = item.Substring(ix + 1);
                    list.Add(item);
                }
                if (expr.Right.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess)
                {
                    string item = expr.Right.ToString();
                    var ix = item.IndexOf('.');
                    item = item.Substring(ix + 1);
                    list.Add(item);
                }
                list.AddRange(GetPredicateNodes(expr.Left));
                list.AddRange(GetPredicateNodes(expr.Right));
            }
            if (node is System.Linq.Expressions.UnaryExpression)
            {
                var expr = node as System.Linq.Expressions.UnaryExpression;
                // Catches `!q.Active` and conversions such as Convert(q.Id) around a member, but
                // the operand is not searched further.
                if( expr.Operand.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess)
                {
                    string item = expr.Operand.ToString();
                    var ix = item.IndexOf('.');
                    item = item.Substring(ix + 1);
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Walks the database's table cursor from the first table, disposing each table whose name
        /// does not match and stopping at the first match.
        /// </summary>
        private NETMdbTable FindTable(string name)
        {
            NETMdbTable found = null;
            lock (_dbLock)
            {
                _database.MoveFirstTable();
                do
                {
                    found = _database.GetTable();
                    if (found.Name == name) break;
                    found.Dispose();
                } while (_database.MoveNextTable());
            }

            return found;
        }

        private void Open()
        {
            _database.Open(_filepath);
        }

        /// <summary>
        /// Closes the database only if it reports itself open, then disposes it and the cached
        /// table metadata.
        /// </summary>
        public void Dispose()
        {
            if (_database.IsOpen())
            {
                _database.Close();
            }
            _database.Dispose();

            foreach (var table in _tables)
            {
                table.Dispose();
            }
        }
    }
}
