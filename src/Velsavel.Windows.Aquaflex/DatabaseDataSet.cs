/*
 * Maps the two tables of an Aquaflex database to an ADO.NET DataSet and moves tblLocationConfig
 * rows between that DataSet and the database through OLE DB. The typed tables build their columns
 * in their constructors, and their NewRowFromBuilder overrides make the rows they create typed
 * rows whose properties read and write those columns by name. tblLocationConfigTableAdapter
 * derives its INSERT, UPDATE and DELETE statements from the config table's column list and runs
 * Fill and Update through the OleDbDataAdapter of the TableAdapter base. Connection must be set
 * before Update, since its setter is what hands the connection to the commands made in the
 * constructor, while Fill makes its own SELECT on the current connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Velsavel.Windows.Aquaflex
{
    /// <summary>
    /// The tables of an Aquaflex database (see AquaflexDatabase.sql) as typed tables and rows.
    /// </summary>
    public class DatabaseDataSet : DataSet
    {
        /// <summary>
        /// tblLocationConfig: one row a sensor configuration. LOCATION_ID is the AutoNumber key; new rows count down from -1 until stored.
        /// </summary>
        public class tblLocationConfigDataTable : TypedTableBase<tblLocationConfigRow>
        {
            /// <summary>
            /// tblLocationConfigTableAdapter takes its INSERT and UPDATE column lists from this
            /// constructor, in this order, so a column added here is also written to the database
            /// and must exist in tblLocationConfig.
            /// </summary>
            public tblLocationConfigDataTable()
            {
                TableName = "tblLocationConfig";
                DataColumn key = Columns.Add("LOCATION_ID", typeof(int));
                // The INSERT leaves LOCATION_ID out, so the database picks the stored key and the
                // negative value never reaches it.
                key.AutoIncrement = true;
                key.AutoIncrementSeed = -1;
                key.AutoIncrementStep = -1;
                Columns.Add("LOCATION_NAME", typeof(string));
                Columns.Add("DATE_TIME", typeof(DateTime));
                foreach (string name in new[] { "SENSOR_ID", "METER_ID", "Type", "SOIL_TYPE_ID", "CAL_TYPE" })
                    Columns.Add(name, typeof(int));
                foreach (string name in new[] { "DEPTH", "CAL_READING_1", "CAL_READING_2", "CAL_DISPLAY_1", "CAL_DISPLAY_2", "FILL_LINE_VALUE_1", "FILL_LINE_VALUE_2" })
                    Columns.Add(name, typeof(double));
                foreach (string name in new[] { "COMMENT", "CAL_UNITS", "FILL_LINE_COMMENT_1", "FILL_LINE_COMMENT_2" })
                    Columns.Add(name, typeof(string));
                Columns.Add("FILL_LINE_ENABLED_1", typeof(bool));
                Columns.Add("FILL_LINE_ENABLED_2", typeof(bool));
            }

            public tblLocationConfigRow NewtblLocationConfigRow()
            {
                return (tblLocationConfigRow)NewRow();
            }

            public void AddtblLocationConfigRow(tblLocationConfigRow row)
            {
                Rows.Add(row);
            }

            /// <summary>
            /// NewRow and DbDataAdapter.Fill both build rows through this override, which is why
            /// NewtblLocationConfigRow can cast the result of NewRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new tblLocationConfigRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(tblLocationConfigRow);
            }
        }

        /// <summary>
        /// tblLocationData: the readings of the sensors, one row a location and time. The table has no key.
        /// </summary>
        public class tblLocationDataDataTable : TypedTableBase<tblLocationDataRow>
        {
            /// <summary>
            /// These column types match the casts in tblLocationDataRow: DATE_TIME is DateTime, the
            /// ids are int, the readings are double, and VERSION and CONNECTION are short.
            /// </summary>
            public tblLocationDataDataTable()
            {
                TableName = "tblLocationData";
                Columns.Add("DATE_TIME", typeof(DateTime));
                Columns.Add("LOCATION_ID", typeof(int));
                Columns.Add("SENSOR_ID", typeof(int));
                Columns.Add("MOISTURE_RAW", typeof(double));
                Columns.Add("CONDUCTIVITY", typeof(double));
                Columns.Add("TEMPERATURE_RAW", typeof(double));
                Columns.Add("VERSION", typeof(short));
                Columns.Add("CONNECTION", typeof(short));
            }

            public tblLocationDataRow NewtblLocationDataRow()
            {
                return (tblLocationDataRow)NewRow();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new tblLocationDataRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(tblLocationDataRow);
            }
        }

        /// <summary>
        /// Each property casts the stored value directly. Reading a column that holds DBNull
        /// therefore throws InvalidCastException, and in a fresh NewtblLocationConfigRow every
        /// column except LOCATION_ID holds DBNull, so set a column before reading it.
        /// </summary>
        public class tblLocationConfigRow : DataRow
        {
            public tblLocationConfigRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            /// <summary>
            /// On a stored row, a new LOCATION_ID changes only the current value, and the UPDATE
            /// still finds the row by its original value.
            /// </summary>
            public int LOCATION_ID { get { return (int)this["LOCATION_ID"]; } set { this["LOCATION_ID"] = value; } }
            public string LOCATION_NAME { get { return (string)this["LOCATION_NAME"]; } set { this["LOCATION_NAME"] = value; } }
            public DateTime DATE_TIME { get { return (DateTime)this["DATE_TIME"]; } set { this["DATE_TIME"] = value; } }
            public int SENSOR_ID { get { return (int)this["SENSOR_ID"]; } set { this["SENSOR_ID"] = value; } }
            public int METER_ID { get { return (int)this["METER_ID"]; } set { this["METER_ID"] = value; } }
            public int Type { get { return (int)this["Type"]; } set { this["Type"] = value; } }
            public int SOIL_TYPE_ID { get { return (int)this["SOIL_TYPE_ID"]; } set { this["SOIL_TYPE_ID"] = value; } }
            public int CAL_TYPE { get { return (int)this["CAL_TYPE"]; } set { this["CAL_TYPE"] = value; } }
            public double DEPTH { get { return (double)this["DEPTH"]; } set { this["DEPTH"] = value; } }
            public double CAL_READING_1 { get { return (double)this["CAL_READING_1"]; } set { this["CAL_READING_1"] = value; } }
            public double CAL_READING_2 { get { return (double)this["CAL_READING_2"]; } set { this["CAL_READING_2"] = value; } }
            public double CAL_DISPLAY_1 { get { return (double)this["CAL_DISPLAY_1"]; } set { this["CAL_DISPLAY_1"] = value; } }
            public double CAL_DISPLAY_2 { get { return (double)this["CAL_DISPLAY_2"]; } set { this["CAL_DISPLAY_2"] = value; } }
            public double FILL_LINE_VALUE_1 { get { return (double)this["FILL_LINE_VALUE_1"]; } set { this["FILL_LINE_VALUE_1"] = value; } }
            public double FILL_LINE_VALUE_2 { get { return (double)this["FILL_LINE_VALUE_2"]; } set { this["FILL_LINE_VALUE_2"] = value; } }
            public string COMMENT { get { return (string)this["COMMENT"]; } set { this["COMMENT"] = value; } }
            public string CAL_UNITS { get { return (string)this["CAL_UNITS"]; } set { this["CAL_UNITS"] = value; } }
            public string FILL_LINE_COMMENT_1 { get { return (string)this["FILL_LINE_COMMENT_1"]; } set { this["FILL_LINE_COMMENT_1"] = value; } }
            public string FILL_LINE_COMMENT_2 { get { return (string)this["FILL_LINE_COMMENT_2"]; } set { this["FILL_LINE_COMMENT_2"] = value; } }
            public bool FILL_LINE_ENABLED_1 { get { return (bool)this["FILL_LINE_ENABLED_1"]; } set { this["FILL_LINE_ENABLED_1"] = value; } }
            public bool FILL_LINE_ENABLED_2 { get { return (bool)this["FILL_LINE_ENABLED_2"]; } set { this["FILL_LINE_ENABLED_2"] = value; } }
        }

        public class tblLocationDataRow : DataRow
        {
            public tblLocationDataRow(DataRowBuilder rb)
                : base(rb)
            {
            }

            public DateTime DATE_TIME { get { return (DateTime)this["DATE_TIME"]; } set { this["DATE_TIME"] = value; } }
            public int LOCATION_ID { get { return (int)this["LOCATION_ID"]; } set { this["LOCATION_ID"] = value; } }
            public int SENSOR_ID { get { return (int)this["SENSOR_ID"]; } set { this["SENSOR_ID"] = value; } }
            public double MOISTURE_RAW { get { return (double)this["MOISTURE_RAW"]; } set { this["MOISTURE_RAW"] = value; } }
            public double CONDUCTIVITY { get { return (double)this["CONDUCTIVITY"]; } set { this["CONDUCTIVITY"] = value; } }
            public double TEMPERATURE_RAW { get { return (double)this["TEMPERATURE_RAW"]; } set { this["TEMPERATURE_RAW"] = value; } }
            public short VERSION { get { return (short)this["VERSION"]; } set { this["VERSION"] = value; } }
            public short CONNECTION { get { return (short)this["CONNECTION"]; } set { this["CONNECTION"] = value; } }
        }
    }
}

namespace Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters
{
    /// <summary>
    /// The connection and data adapter of a table of the Aquaflex database. Setting the connection hands it to every command of the adapter.
    /// </summary>
    public abstract class TableAdapter : Component
    {
        private OleDbConnection _connection;

        public OleDbDataAdapter Adapter { get; } = new OleDbDataAdapter();

        public OleDbConnection Connection
        {
            get
            {
                // This goes through the setter rather than the field, so the new empty connection
                // also reaches any commands that already exist.
                if (_connection == null)
                    Connection = new OleDbConnection();
                return _connection;
            }
            set
            {
                _connection = value;
                // Only commands present at this moment take the connection; a command assigned to
                // the adapter later keeps whatever connection it was given.
                foreach (OleDbCommand command in new[] { Adapter.SelectCommand, Adapter.InsertCommand, Adapter.UpdateCommand, Adapter.DeleteCommand })
                {
                    if (command != null)
                        command.Connection = value;
                }
            }
        }
    }

    /// <summary>
    /// Adds no commands, so only the inherited Connection and Adapter serve tblLocationData.
    /// </summary>
    public class tblLocationDataTableAdapter : TableAdapter
    {
    }

    public class tblLocationConfigTableAdapter : TableAdapter
    {
        public tblLocationConfigTableAdapter()
        {
            // A fresh table supplies the column names in the order its constructor adds them,
            // minus the AutoNumber key: 20 of its 21 columns.
            List<string> columns = new DatabaseDataSet.tblLocationConfigDataTable().Columns.Cast<DataColumn>()
                .Select(c => c.ColumnName).Where(n => n != "LOCATION_ID").ToList();
            // The INSERT names [LOCATION_NAME], [DATE_TIME] and so on, with twenty ? placeholders.
            // OLE DB binds them by position, so CreateCommand adds its parameters in this same
            // column order.
            Adapter.InsertCommand = CreateCommand(string.Format("INSERT INTO tblLocationConfig ([{0}]) VALUES ({1})",
                string.Join("], [", columns), string.Join(", ", columns.Select(c => "?"))), columns, false);
            // Twenty SET placeholders come before the one in WHERE, so the 21 parameters are the
            // columns in order followed by the original LOCATION_ID.
            Adapter.UpdateCommand = CreateCommand(string.Format("UPDATE tblLocationConfig SET {0} WHERE LOCATION_ID = ?",
                string.Join(", ", columns.Select(c => "[" + c + "] = ?"))), columns, true);
            // With an empty column list, the original LOCATION_ID is the only parameter.
            Adapter.DeleteCommand = CreateCommand("DELETE FROM tblLocationConfig WHERE LOCATION_ID = ?", new List<string>(), true);
        }

        /// <summary>
        /// Clears the table and fills it with every row of tblLocationConfig.
        /// </summary>
        public int Fill(DatabaseDataSet.tblLocationConfigDataTable dataTable)
        {
            // The SELECT is made on each call with the connection current at that moment, because
            // the setter reaches only commands that already exist.
            Adapter.SelectCommand = new OleDbCommand("SELECT * FROM tblLocationConfig", Connection);
            // The table defines no PrimaryKey, so without Clear a second Fill would append a
            // duplicate of every stored row instead of merging.
            dataTable.Clear();
            // DbDataAdapter.Fill opens a closed connection and closes it again afterwards; the
            // result is the number of rows loaded.
            return Adapter.Fill(dataTable);
        }

        /// <summary>
        /// Stores the added, changed and deleted rows of the table.
        /// </summary>
        public int Update(DatabaseDataSet.tblLocationConfigDataTable dataTable)
        {
            // Added rows go through InsertCommand, modified rows through UpdateCommand and deleted
            // rows through DeleteCommand. The result counts the rows stored.
            return Adapter.Update(dataTable);
        }

        private static OleDbCommand CreateCommand(string sql, List<string> columns, bool byOriginalKey)
        {
            OleDbCommand command = new OleDbCommand(sql, null);
            // Nothing is read back into the row after the command runs, so an inserted row keeps
            // its negative LOCATION_ID in the table until the next Fill.
            command.UpdatedRowSource = UpdateRowSource.None;
            foreach (string column in columns)
                command.Parameters.Add(new OleDbParameter(column, null) { SourceColumn = column });
            if (byOriginalKey)
                command.Parameters.Add(new OleDbParameter("Original_LOCATION_ID", null) { SourceColumn = "LOCATION_ID", SourceVersion = DataRowVersion.Original });
            return command;
        }
    }
}
