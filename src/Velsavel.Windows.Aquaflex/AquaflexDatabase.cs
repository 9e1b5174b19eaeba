/*
 * Reads and writes sensor configuration and timestamped readings in a Jet/ACE database file
 * through OLE DB, using tblLocationConfig for per-location settings and tblLocationData for
 * readings. Most read methods open a fresh connection per call. They first resolve a profile's
 * ConfigId to a LOCATION_ID, METER_ID and Type in the config table, then query the data table by
 * LOCATION_ID and a date range. Type and METER_ID combine into an AquaflexDatabaseSensorType value
 * as Type*100+METER_ID when METER_ID is positive, and static helpers map that value to and from
 * data classes, tags and row layouts. WriteSensorData upserts rows by location and timestamp in
 * one transaction and raises the data-changed event, while WriteSensorConfig saves a config row
 * and raises the config-changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.Collections;

using System.Diagnostics;

using Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters;

using Velsavel.Data.Types;
using System.Data.Common;

namespace Velsavel.Windows.Aquaflex
{

   

    /// <summary>
    /// Holds only the database file path as state; each method builds its own connection from that
    /// path, so instances keep no open connection between calls.
    /// </summary>
    public class AquaflexDatabase : IDisposable
    {
        public event AquaflexDatabaseFilePathChanged OnAquaflexDatabaseFilePathChange;
        /// <summary>
        /// Raised by WriteSensorData after the transaction commits, with the SENSOR_ID of the
        /// location's config row.
        /// </summary>
        public event AquaflexDatabaseSensorChanged OnAquaflexDatabaseSensorDataChanged;
        /// <summary>
        /// Raised by WriteSensorConfig after the adapter update succeeds, with the returned row's
        /// SENSOR_ID.
        /// </summary>
        public event AquaflexDatabaseSensorChanged OnAquaflexDatabaseSensorConfigChanged;

        /// <summary>
        /// Debug output tracelistener
        /// </summary>
        private static System.Diagnostics.TraceListener DebugTrace
        {
            // Returns the first registered listener whose runtime type name is DebugTraceListener;
            // otherwise each access creates a new AquaflexDatabaseDefaultTrace, so callers always
            // get a non-null listener to write to.
            get
            {
                foreach (System.Diagnostics.TraceListener listener in System.Diagnostics.Trace.Listeners)
                {
                    // Compares only the short type Name, so a class with that name in any
                    // namespace matches.
                    if (listener.GetType().Name == "DebugTraceListener") return listener;
                }
                return new AquaflexDatabaseDefaultTrace();
            }
        }

        /// <summary>
        /// File path given to the constructor; connection strings are rebuilt from it on each use
        /// and never cached.
        /// </summary>
        private string _dbPath = string.Empty;

        public string AquaflexDatabaseConnectionString
        {
            get
            {
                return BuildAquaflexDatabaseConnectionString(_dbPath);
            }
        }

        /// <summary>
        /// Set only by WriteSensorData when a row fails and never reset, so after a later fully
        /// successful write it still holds the earlier message.
        /// </summary>
        private string _dbLastError = string.Empty;

        public string LastErrorMessage
        {
            get { return _dbLastError; }
            private set { _dbLastError = value; }
        }

        /// <summary>
        /// Only stores the path; the file is not touched until a method opens a connection.
        /// </summary>
        public AquaflexDatabase(string DbPath)
        {
            _dbPath = DbPath;
        }

        /// <summary>
        /// Builds one SensorProfile per usable tblLocationConfig row. The Uid is the SENSOR_ID
        /// text, with the combined type appended for every type except Aquaflex. For example,
        /// SENSOR_ID 123, Type 5 and METER_ID 2 give combined 502 and Uid "123502". SENSOR_ID 123,
        /// Type 7 and METER_ID 0 give "1237", or "12307" when useTwoDigitSensorType is set.
        /// </summary>
        public List<SensorProfile> GetSensorProfiles(bool useTwoDigitSensorType = false)
        {
            List<SensorProfile> profiles = new List<SensorProfile>();
            // The connection lives only for this call; the using disposes it after the reader
            // closes.
            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                c.Open();
                OleDbCommand cmd = c.CreateCommand();
                cmd.CommandText = "SELECT LOCATION_ID, LOCATION_NAME, DATE_TIME, SENSOR_ID, METER_ID, Type " +
                                    " FROM tblLocationConfig";
                using (OleDbDataReader r = cmd.ExecuteReader())
                {
                    if (r.HasRows)
                    {
                        while (r.Read())
                        {
                            // These type checks run before the casts below, so a NULL (DBNull) or
                            // non-Int32 column skips the row instead of throwing
                            // InvalidCastException.
                            if (r["METER_ID"].GetType() != typeof(int)) continue;
                            if (r["SENSOR_ID"].GetType() != typeof(int)) continue;
                            if (r["Type"].GetType() != typeof(int)) continue;

                            int meterid = (int)r["METER_ID"];
                            // Combined type is Type*100+METER_ID when a meter id is present, else
                            // Type alone; Type 3 with METER_ID 1 gives 301. This uses the same
                            // numbering as GetAquaflexDatabaseSensorType, so aq7type and
                            // sensortype hold the same number.
                            int aq7type = meterid > 0 ? ((int)r["Type"] * 100) + meterid : (int)r["Type"];

                            AquaflexDatabaseSensorType sensortype = GetAquaflexDatabaseSensorType((int)r["Type"], meterid);

                            string uid = ((int)r["SENSOR_ID"]).ToString();
                            //append the sensor type also
                            if (sensortype != AquaflexDatabaseSensorType.Aquaflex)
                            {
                                // D2 only pads to at least two digits: 7 becomes "07", while 502
                                // stays "502" either way.
                                uid += (!useTwoDigitSensorType ? aq7type.ToString() : aq7type.ToString("D2"));
                            }

                            // if DATE_TIME is null then set to null
                            DateTime? Modified = (!r.IsDBNull(r.GetOrdinal("DATE_TIME")) ? (DateTime?)r["DATE_TIME"] : null);

                            // Rows whose combined type equals 3 are dropped here, after the column
                            // checks and before any profile is built.
                            if (aq7type == 3) continue;


                            string tag;
                            // ConfigId keeps LOCATION_ID, which ListSensorRecords and the other
                            // per-profile readers use to find this row again. DataType and Type
                            // both get the data class's full name. The tag is taken from the first
                            // mapping call's out value; the second call sets it to the same value.
                            SensorProfile profile = new SensorProfile()
                            {
                                ConfigId = (int)r["LOCATION_ID"],
                                ConfigType = typeof(DatabaseDataSet.tblLocationConfigRow).FullName,
                                Name = (string)r["LOCATION_NAME"],
                                Modified = Modified,
                                DataType = AquaflexDbSensorTypeToDataType(sensortype, out tag).FullName,
                                DataTypeTag = tag,
                                Type = AquaflexDbSensorTypeToDataType(sensortype, out tag).FullName,
                                Uid = uid
                            };
                            // TypeOfSensor is set only for the rain gauge, Hydrologger and PT12
                            // types; every other type keeps SensorProfile's default.
                            switch (sensortype)
                            {
                                case AquaflexDatabaseSensorType.RaingaugeManual:
                                    profile.TypeOfSensor = "raingaugemanual";
                                    break;
                                case AquaflexDatabaseSensorType.RainGaugeInput1:
                                case AquaflexDatabaseSensorType.RainGaugeInput2:
                                case AquaflexDatabaseSensorType.RainGaugeInput3:
                                case AquaflexDatabaseSensorType.RainGaugeInput4:
                                    profile.TypeOfSensor = "raingauge";
                                    break;

                                case AquaflexDatabaseSensorType.Hydrologger:
                                case AquaflexDatabaseSensorType.PT12:
                                    profile.TypeOfSensor = "welldepth";
                                    break;
                            }

                            profiles.Add(profile);
                        }
                    }
                }
                c.Close();
            }
            return profiles;
        }

        /// <summary>
        /// Resolves the profile's config row by ConfigId, then hands off to the connection-taking
        /// overload on the same open connection. Missing bounds default to 1970-01-01 and the
        /// current local time. If no row matches, LocationId stays 0 and an empty list is returned
        /// without querying readings.
        /// </summary>
        public List<ISensorData> ListSensorRecords(SensorProfile profile, DateTime? From = null, DateTime? To = null, int maxRecords = -1)
        {
            List<ISensorData> sensordata = new List<ISensorData>();

            if (From == null) From = new DateTime(1970, 1, 1);
            if (To == null) To = DateTime.Now;

            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                int LocationId = 0;
                int MeterId = 0;
                int SensorType = 0;



                c.Open();
                using (OleDbCommand cmd = c.CreateCommand())
                {
                    // Only the first returned row is read, even if several share the LOCATION_ID.
                    cmd.CommandText = String.Format("SELECT LOCATION_ID, SENSOR_ID, METER_ID, Type FROM tblLocationConfig WHERE LOCATION_ID = {0}", profile.ConfigId);

                    using (OleDbDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            LocationId = (int)r["LOCATION_ID"];
                            // These are direct casts, so a NULL METER_ID or Type throws
                            // InvalidCastException here, whereas GetSensorProfiles skips such
                            // rows.
                            MeterId = (int)r["METER_ID"];
                            SensorType = (int)r["Type"];
                        }
                    }

                    // A LOCATION_ID that is zero or negative counts as "no config found".
                    if (LocationId > 0)
                    {
                        // Reuses the already-open connection c, so the readings query needs no
                        // second connection.
                        sensordata = ListSensorRecords(c, profile, LocationId, SensorType, MeterId, From.Value, To.Value, maxRecords);
                    }
                }
            }

            return sensordata;
        }
        /// <summary>
        /// List Sensor Records but if passed dataconnction will not create a new data connection. 
        /// This will stop out of memory error! On large database
        /// </summary>
        /// <param name="dataConnection"></param>
        /// <param name="profile"></param>
        /// <param name="locationId"></param>
        /// <param name="type"></param>
        /// <param name="meterid"></param>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        public List<ISensorData> ListSensorRecords(OleDbConnection dataConnection, SensorProfile profile, int locationId, int type, int meterid, DateTime From, DateTime To, int maxRecords = -1)
        {
            // dataConnection must already be open; it belongs to the caller and is neither closed
            // nor disposed here.
            List<ISensorData> sensordata = new List<ISensorData>();
            // When maxRecords is above zero, a TOP clause goes after SELECT: maxRecords 50 gives
            // "SELECT TOP 50 DATE_TIME, ...". Zero or negative reads every row in the range.
            // BETWEEN includes both bounds.
            string sql = string.Format("SELECT{0} DATE_TIME, LOCATION_ID, SENSOR_ID, MOISTURE_RAW, CONDUCTIVITY, TEMPERATURE_RAW, [CONNECTION] FROM tblLocationData WHERE LOCATION_ID = @locationId AND DATE_TIME BETWEEN @dateFrom AND @dateTo{1}",
                        (maxRecords > 0 ? string.Format(" TOP {0}", maxRecords) : ""),
                        (maxRecords > 0 ? "" : ""));

            using (OleDbCommand cmd = dataConnection.CreateCommand())
            {
                cmd.CommandText = sql;
                // OLE DB binds parameters by position, not by name, so these three calls must stay
                // in the order their placeholders appear in the SQL.
                cmd.Parameters.AddWithValue("@locationId", locationId);
                // Dates are passed as OLE Automation doubles; for example, the 1970-01-01 default
                // becomes 25569.0.
                cmd.Parameters.AddWithValue("@dateFrom", From.ToOADate());
                cmd.Parameters.AddWithValue("@dateTo", To.ToOADate());
                using (OleDbDataReader r = cmd.ExecuteReader())
                {
                    if (r.HasRows)
                    {
                        while (r.Read())
                        {
                            // Conversion depends on the config's Type and METER_ID rather than on
                            // the reading row; rows it turns into null are left out.
                            ISensorData sd = AquaflexAccessData.ToSensorData(r, type, meterid, profile.Id);
                            if (sd != null) sensordata.Add(sd);
                        }
                    }
                }
            }
            // The SQL has no ORDER BY, so the results are sorted by Timestamp in memory before
            // returning.
            return sensordata.OrderBy(q => q.Timestamp).ToList();
        }

        public double SumSensorData(SensorProfile profile, DateTime? From = null, DateTime? To = null)
        {
            // Sums MOISTURE_RAW for the profile over the range, defaulting bounds as
            // SumSensorColumn does.
            return SumSensorColumn(profile, From, To, "MOISTURE_RAW");
        }

        /// <summary>
        /// Uses the same config lookup as ListSensorRecords, then runs a SUM over the named column
        /// for that location and range. ColumnName is placed into the SQL text as given, so it must
        /// name an existing tblLocationData column. Returns 0 when no config row is found.
        /// </summary>
        public double SumSensorColumn(SensorProfile profile, DateTime? From, DateTime? To, string ColumnName)
        {
            double sum = 0;
            // The defaults match ListSensorRecords: from 1970-01-01 up to the current local time.
            if (From == null) From = new DateTime(1970, 1, 1);
            if (To == null) To = DateTime.Now;

            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                int LocationId = 0;
                int MeterId = 0;
                int SensorType = 0;
                
                c.Open();
                using (OleDbCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = String.Format("SELECT LOCATION_ID, SENSOR_ID, METER_ID, Type " +
                                        " FROM tblLocationConfig" +
                                        " WHERE LOCATION_ID = {0}", profile.ConfigId);

                    using (OleDbDataReader r = cmd.ExecuteReader())
                        if (r.Read())
                        {
                            LocationId = (int)r["LOCATION_ID"];
                            MeterId = (int)r["METER_ID"];
                            SensorType = (int)r["Type"];
                        }

                    if (LocationId > 0)
                    {
                        string query = String.Format("SELECT SUM({0}) FROM tblLocationData" +
                                           " WHERE LOCATION_ID = @locationId" +
                                           " AND DATE_TIME BETWEEN @dateFrom AND @dateTo", ColumnName);
                        using (OleDbCommand lc = c.CreateCommand())
                        {
                            lc.CommandText = query;
                            lc.Parameters.AddWithValue("@locationId", LocationId);
                            lc.Parameters.AddWithValue("@dateFrom", From.Value.ToOADate());
                            lc.Parameters.AddWithValue("@dateTo", To.Value.ToOADate());
                            try
                            {
                                sum = Convert.ToDouble(lc.ExecuteScalar());
                            }
                            catch { }
                        }
                    }
                }
            }

            return sum;
        }

        public List<DateTime> GetSensorDataTimestamps(SensorProfile profile, DateTime? From = null, DateTime? To = null)
        {
            // Returns the range's DATE_TIME values in whatever order the database yields, because
            // no orderDir is passed. With both bounds null, no date filter is applied.
            return GetSensorDataColumn<DateTime>(profile, "DATE_TIME", From, To);
        }

        /// <summary>
        /// Both bounds are null, so no BETWEEN clause is added; every timestamp for the location is
        /// fetched and then sorted ascending in memory.
        /// </summary>
        public List<DateTime> GetSensorDataRangeTimestamps(SensorProfile profile)
        {
            List<DateTime> timestamps = new List<DateTime>();
            timestamps.AddRange(GetSensorDataColumn<DateTime>(profile, "DATE_TIME"));
            timestamps.Sort();

            return timestamps;
        }

        /// <summary>
        /// Reads one column for the profile's location. Each value is cast directly to T, so T must
        /// match the column's boxed type, and a NULL value throws. limit of zero or more adds TOP
        /// limit, and a non-blank orderDir adds ORDER BY on the same column.
        /// </summary>
        public List<T> GetSensorDataColumn<T>(SensorProfile profile, string ColumnName, DateTime? From = null, DateTime? To = null, string orderDir = null, int limit = -1)
        {
            List<T> columnData = new List<T>();

            // A bound is filled only when the other is given: To alone gets From 1970-01-01, and
            // From alone gets To as now. With neither, no date filter is used.
            if ((To != null) && (From == null)) From = new DateTime(1970, 1, 1);
            if ((From != null) && (To == null)) To = DateTime.Now;

            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                int LocationId = 0;
                int MeterId = 0;
                int SensorType = 0;
                
                c.Open();
                using (OleDbCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = String.Format("SELECT LOCATION_ID, SENSOR_ID, METER_ID, Type FROM tblLocationConfig WHERE LOCATION_ID = {0}", profile.ConfigId);

                    using (OleDbDataReader r = cmd.ExecuteReader())
                        if (r.Read())
                        {
                            LocationId = (int)r["LOCATION_ID"];
                            MeterId = (int)r["METER_ID"];
                            SensorType = (int)r["Type"];
                        }

                    if (LocationId > 0)
                    {
                        // With ColumnName DATE_TIME, limit 1, orderDir "DESC" and no dates, this
                        // builds "SELECT TOP 1 DATE_TIME FROM tblLocationData WHERE LOCATION_ID =
                        // @locationId ORDER BY DATE_TIME DESC". The outer Format fills the
                        // remaining {0} with ColumnName.
                        string query = String.Format((limit < 0 ? "SELECT" : String.Format("SELECT TOP {0}", limit)) + " {0} FROM tblLocationData" +
                                           " WHERE LOCATION_ID = @locationId" +
                                           ((From == null || To == null) ? string.Empty : " AND DATE_TIME BETWEEN @dateFrom AND @dateTo") +
                                           (string.IsNullOrWhiteSpace(orderDir) ? String.Empty : String.Format(" ORDER BY {0} {1}", ColumnName, orderDir)),
                                           ColumnName);

                        using (OleDbCommand lc = c.CreateCommand())
                        {
                            lc.CommandText = query;

                            lc.Parameters.AddWithValue("@locationId", LocationId);
                            // After the defaults above, From and To are either both set or both
                            // null, so these parameters are added exactly when the BETWEEN clause
                            // was emitted.
                            if (From != null) lc.Parameters.AddWithValue("@dateFrom", From.Value.ToOADate());
                            if (To != null) lc.Parameters.AddWithValue("@dateTo", To.Value.ToOADate());
                            using (OleDbDataReader lr = lc.ExecuteReader())
                            {
                                if (lr.HasRows)
                                {
                                    while (lr.Read())
                                    {
                                        // A DBNull value in the column makes this cast throw,
                                        // which ends the whole read.
                                        columnData.Add((T)lr[ColumnName]);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return columnData;
        }

        /// <summary>
        /// Maps the profile's data class and tag to a sensor type, builds a defaulted row for it,
        /// then overlays name, timestamp and SENSOR_ID. SENSOR_ID stays 0 when Uid is not a plain
        /// integer. A Uid like "123502" from GetSensorProfiles parses as 123502 as a whole, not as
        /// 123.
        /// </summary>
        public DatabaseDataSet.tblLocationConfigRow CreateConfigRow(SensorProfile profile)
        {
            AquaflexDatabaseSensorType sensorType = SensorDataTypeTypeAquaflexType(profile.GetDataType(), profile.DataTypeTag);
            DatabaseDataSet.tblLocationConfigRow ConfigRow = CreateConfigRow(sensorType);
            ConfigRow.LOCATION_NAME = profile.Name;
            // Modified is used when set; otherwise the profile's Created value is used.
            ConfigRow.DATE_TIME = profile.Modified == null ? profile.Created : (DateTime)profile.Modified;
            if (ConfigRow.DATE_TIME == null)
                ConfigRow.DATE_TIME = DateTime.MinValue;
            int sid;
            if (int.TryParse(profile.Uid, out sid))
                ConfigRow.SENSOR_ID = sid;

            return ConfigRow;
        }

        /// <summary>
        /// Splits the sensor type into Type and METER_ID; a value of 502 gives Type 5 and METER_ID
        /// 2. Every other column is filled with the defaults the parameterless overload uses. The
        /// row is detached from its throwaway table, so it must be copied into a stored row, as
        /// WriteSensorConfig does, to reach the database.
        /// </summary>
        public DatabaseDataSet.tblLocationConfigRow CreateConfigRow(AquaflexDatabaseSensorType sensorType)
        {
            DatabaseDataSet.tblLocationConfigRow row = CreateConfigRow();
            int meterid, type;
            GetAquaflexDatabaseSensorTypeAndMeterId(sensorType, out type, out meterid);

            row.DATE_TIME = new DateTime(1970, 1, 1);
            row.CAL_DISPLAY_1 = 0;
            row.CAL_DISPLAY_2 = 0;
            row.CAL_READING_1 = 0;
            row.CAL_READING_2 = 0;
            row.CAL_TYPE = 0;
            row.CAL_UNITS = string.Empty;
            row.COMMENT = string.Empty;
            row.DEPTH = 0.0;
            row.FILL_LINE_COMMENT_1 = string.Empty;
            row.FILL_LINE_COMMENT_2 = string.Empty;
            row.FILL_LINE_ENABLED_1 = false;
            row.FILL_LINE_ENABLED_2 = false;
            row.FILL_LINE_VALUE_1 = 0;
            row.FILL_LINE_VALUE_2 = 0;
            row.LOCATION_NAME = string.Empty;

            row.SENSOR_ID = 0;
            // SOIL_TYPE_ID starts at 1 here and in the parameterless factory, while the other
            // numeric columns start at 0.
            row.SOIL_TYPE_ID = 1;
            row.Type = type;
            row.METER_ID = meterid;

            return row;
        }

        /// <summary>
        /// Loads the whole tblLocationConfig table through the generated adapter on a new
        /// connection, returns the rows as a list, then closes the connection and disposes the
        /// table and adapter.
        /// </summary>
        public List<DatabaseDataSet.tblLocationConfigRow> GetSensorConfigs()
        {
            DatabaseDataSet.tblLocationConfigDataTable dataTable = new DatabaseDataSet.tblLocationConfigDataTable();
            Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter();

            // The adapter gets an unopened connection; Fill opens and closes it itself.
            tableAdapter.Connection = CreateConnection(_dbPath);

            try { tableAdapter.Fill(dataTable); }
            catch (Exception ex) { throw ex; }

            List<DatabaseDataSet.tblLocationConfigRow> list = dataTable.ToList();


            tableAdapter.Connection.Close();
            dataTable.Dispose();
            tableAdapter.Dispose();
            return list;
        }

        /// <summary>
        /// Swaps in a parameterised select so only rows with this SENSOR_ID load. Several locations
        /// can share one SENSOR_ID with different Type and METER_ID values, which is why this
        /// returns a list.
        /// </summary>
        public List<DatabaseDataSet.tblLocationConfigRow> GetSensorConfigs(int SensorId)
        {
            DatabaseDataSet.tblLocationConfigDataTable dataTable = new DatabaseDataSet.tblLocationConfigDataTable();
            Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter();

            tableAdapter.Connection = CreateConnection(_dbPath);
            // The ? placeholder is bound by position; the name given to OleDbParameter below is
            // only a label.
            OleDbCommand ocmd = new OleDbCommand("SELECT * FROM tblLocationConfig WHERE (SENSOR_ID = ?)", tableAdapter.Connection);
            ocmd.Parameters.Add(new OleDbParameter("SENSOR_ID", SensorId));
            tableAdapter.Adapter.SelectCommand = ocmd;
            tableAdapter.Adapter.Fill(dataTable);

            List<DatabaseDataSet.tblLocationConfigRow> list = dataTable.ToList();


            tableAdapter.Connection.Close();
            dataTable.Dispose();
            tableAdapter.Dispose();
            return list;
        }

        /// <summary>
        /// Finds a config by SENSOR_ID together with the Type and METER_ID split from SensorType. A
        /// sensor type value of 502 queries Type 5 and METER_ID 2; a value below 100 queries
        /// METER_ID 0. Returns null when nothing matches.
        /// </summary>
        public DatabaseDataSet.tblLocationConfigRow GetSensorConfig(int SensorId, AquaflexDatabaseSensorType SensorType)
        {
            DatabaseDataSet.tblLocationConfigDataTable dataTable = new DatabaseDataSet.tblLocationConfigDataTable();
            Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter();

            int type, meterid;
            GetAquaflexDatabaseSensorTypeAndMeterId(SensorType, out type, out meterid);
            tableAdapter.Connection = CreateConnection(_dbPath);
            // The three parameters below are added in the same order as the three ? marks, which
            // is what OLE DB binding relies on.
            OleDbCommand ocmd = new OleDbCommand("SELECT * FROM tblLocationConfig WHERE (SENSOR_ID = ? AND [Type] = ? AND METER_ID = ?)", tableAdapter.Connection);
            ocmd.Parameters.Add(new OleDbParameter("SENSOR_ID", SensorId));
            ocmd.Parameters.Add(new OleDbParameter("Type", type));
            ocmd.Parameters.Add(new OleDbParameter("METER_ID", meterid));
            tableAdapter.Adapter.SelectCommand = ocmd;
            tableAdapter.Adapter.Fill(dataTable);

            // The query has no ORDER BY, so if several rows match, the one returned depends on the
            // database's row order.
            DatabaseDataSet.tblLocationConfigRow row = dataTable.FirstOrDefault();

            tableAdapter.Connection.Close();
            dataTable.Dispose();
            tableAdapter.Dispose();
            return row;
        }

        /// <summary>
        /// Looks up a config by LOCATION_NAME. The Where below repeats the filter in memory with
        /// ordinal, case-sensitive string equality, so only an exact name match is returned, or
        /// null if none.
        /// </summary>
        public DatabaseDataSet.tblLocationConfigRow GetSensorConfig(string SensorName)
        {
            DatabaseDataSet.tblLocationConfigDataTable dataTable = new DatabaseDataSet.tblLocationConfigDataTable();
            Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter();

            tableAdapter.Connection = CreateConnection(_dbPath);
            OleDbCommand ocmd = new OleDbCommand("SELECT * FROM tblLocationConfig WHERE (LOCATION_NAME = ?)", tableAdapter.Connection);
            ocmd.Parameters.Add(new OleDbParameter("LOCATION_NAME", SensorName));
            tableAdapter.Adapter.SelectCommand = ocmd;
            tableAdapter.Adapter.Fill(dataTable);
            
            DatabaseDataSet.tblLocationConfigRow row = dataTable.Where(r => r.LOCATION_NAME == SensorName).FirstOrDefault();

            tableAdapter.Connection.Close();
            dataTable.Dispose();
            tableAdapter.Dispose();
            return row;
        }

        /// <summary>
        /// Saves a config keyed by Config.LOCATION_ID. The first loaded row for that id is edited;
        /// if there is none, a new row is added carrying Config's SENSOR_ID. The stored SENSOR_ID
        /// must equal Config.SENSOR_ID, or an exception is thrown before anything is written. Every
        /// column except LOCATION_ID is copied from Config, and null text columns are stored as
        /// empty strings.
        /// </summary>
        public DatabaseDataSet.tblLocationConfigRow WriteSensorConfig(DatabaseDataSet.tblLocationConfigRow Config)
        {
            DatabaseDataSet.tblLocationConfigDataTable dataTable = new DatabaseDataSet.tblLocationConfigDataTable();
            Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter();

            tableAdapter.Connection = CreateConnection(_dbPath);
            // DESC ordering makes FirstOrDefault pick the newest DATE_TIME when the id matches
            // more than one row.
            OleDbCommand ocmd = new OleDbCommand("SELECT * FROM tblLocationConfig WHERE (LOCATION_ID = ?) ORDER BY DATE_TIME DESC", tableAdapter.Connection);
            ocmd.Parameters.Add(new OleDbParameter("LOCATION_ID", Config.LOCATION_ID));
            tableAdapter.Adapter.SelectCommand = ocmd;
            tableAdapter.Adapter.Fill(dataTable);

            DatabaseDataSet.tblLocationConfigRow row = dataTable.FirstOrDefault();

            if (row == null)
            {
                row = dataTable.NewtblLocationConfigRow();
                row.SENSOR_ID = Config.SENSOR_ID;
                dataTable.AddtblLocationConfigRow(row);
            }
            // Stops an existing location from being reassigned to a different sensor; for a newly
            // added row this check always passes, because SENSOR_ID was just copied from Config.
            if (row.SENSOR_ID != Config.SENSOR_ID)
                throw new Exception("SensorId does not match sensor configuration location");

            // BeginEdit and EndEdit group the column changes into a single edit of the row.
            row.BeginEdit();
            row.LOCATION_NAME = Config.LOCATION_NAME;
            row.DEPTH = Config.DEPTH;
            row.COMMENT = Config.COMMENT == null ? string.Empty : Config.COMMENT;
            row.DATE_TIME = Config.DATE_TIME;
            row.SENSOR_ID = Config.SENSOR_ID;
            row.METER_ID = Config.METER_ID;
            row.SOIL_TYPE_ID = Config.SOIL_TYPE_ID;
            row.CAL_TYPE = Config.CAL_TYPE;
            row.CAL_UNITS = Config.CAL_UNITS == null ? string.Empty : Config.CAL_UNITS;
            row.CAL_READING_1 = Config.CAL_READING_1;
            row.CAL_READING_2 = Config.CAL_READING_2;
            row.CAL_DISPLAY_1 = Config.CAL_DISPLAY_1;
            row.CAL_DISPLAY_2 = Config.CAL_DISPLAY_2;
            row.FILL_LINE_VALUE_1 = Config.FILL_LINE_VALUE_1;
            row.FILL_LINE_COMMENT_1 = Config.FILL_LINE_COMMENT_1 == null ? string.Empty : Config.FILL_LINE_COMMENT_1;
            row.FILL_LINE_ENABLED_1 = Config.FILL_LINE_ENABLED_1;
            row.FILL_LINE_VALUE_2 = Config.FILL_LINE_VALUE_2;
            row.FILL_LINE_COMMENT_2 = Config.FILL_LINE_COMMENT_2 == null ? string.Empty : Config.FILL_LINE_COMMENT_2;
            row.FILL_LINE_ENABLED_2 = Config.FILL_LINE_ENABLED_2;
            row.Type = Config.Type;
            row.EndEdit();


            try
            {
                // Update sends an INSERT for an added row or an UPDATE for a modified one, using
                // the adapter's generated commands.
                tableAdapter.Update(dataTable);

                // A negative LOCATION_ID is treated as a row still holding a temporary key. The
                // table is refilled, and the row with the highest LOCATION_ID for this SENSOR_ID
                // is taken as the inserted one, so the caller receives the database-assigned key.
                if (row.LOCATION_ID < 0) //new row
                {
                    tableAdapter.Fill(dataTable);
                    row = dataTable.AsEnumerable().Where(row1 => row1.SENSOR_ID == Config.SENSOR_ID).OrderByDescending(row1 => row1.LOCATION_ID).FirstOrDefault();
                    //set the returnable configration row to one that was fetched after the update so that correct keys are present
                    if (row == null)
                        throw new Exception("Config was not added to database");
                }
            }
            catch(Exception e) { throw e; }
            tableAdapter.Dispose();
            // Reached only when no exception was thrown above, so a failed save raises no event.
            if (OnAquaflexDatabaseSensorConfigChanged != null)
                OnAquaflexDatabaseSensorConfigChanged(row.SENSOR_ID);
            return row;
        }

        /// <summary>
        /// Loads only DATE_TIME and SENSOR_ID for rows matching SENSOR_ID, not LOCATION_ID, so
        /// readings from every location sharing that sensor id are returned together. The SQL sorts
        /// descending; the list is then re-sorted ascending in memory and returned as a deferred
        /// OrderBy over the loaded rows.
        /// </summary>
        public IEnumerable<DatabaseDataSet.tblLocationDataRow> GetSensorDataTimestamps(int sensorId)
        {
            List<DatabaseDataSet.tblLocationDataRow> tslist = new List<DatabaseDataSet.tblLocationDataRow>();
            DatabaseDataSet.tblLocationDataDataTable dataTable = new DatabaseDataSet.tblLocationDataDataTable();
            Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationDataTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationDataTableAdapter();

            tableAdapter.Connection = CreateConnection(_dbPath);
            OleDbCommand ocmd = new OleDbCommand("SELECT DATE_TIME, SENSOR_ID FROM tblLocationData WHERE (SENSOR_ID = ?) ORDER BY DATE_TIME DESC", tableAdapter.Connection);
            ocmd.Parameters.Add(new OleDbParameter("SENSOR_ID", sensorId));
            tableAdapter.Adapter.SelectCommand = ocmd;
            tableAdapter.Adapter.Fill(dataTable);
            // A typed DataTable enumerates as its typed rows, so AddRange copies them straight
            // into the list.
            tslist.AddRange(dataTable);

            tableAdapter.Dispose();
            return tslist.OrderBy(d => d.DATE_TIME);
        }

        /// <summary>
        /// Reads full rows for one SENSOR_ID, ordered by DATE_TIME. The adapter keeps its own
        /// connection object and only its connection string is replaced. Fill opens and closes that
        /// connection, and the using disposes the adapter after the rows are copied out.
        /// </summary>
        public IEnumerable<DatabaseDataSet.tblLocationDataRow> GetSensorData(int sensorId)
        {
            List<DatabaseDataSet.tblLocationDataRow> dlist;
            using (Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationDataTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationDataTableAdapter())
            {
                DatabaseDataSet.tblLocationDataDataTable dataTable = new DatabaseDataSet.tblLocationDataDataTable();
                tableAdapter.Connection.ConnectionString = BuildAquaflexDatabaseConnectionString(_dbPath);
                tableAdapter.Adapter.SelectCommand = new OleDbCommand(string.Format("SELECT * FROM tblLocationData WHERE (SENSOR_ID = {0}) ORDER BY DATE_TIME", sensorId), tableAdapter.Connection);
                tableAdapter.Adapter.Fill(dataTable);
                dlist = dataTable.ToList();
            }
            return dlist;
        }

        /// <summary>
        /// Same as the previous overload, limited to a date range that includes both bounds. The
        /// bounds go into the SQL as #...# date literals formatted to whole seconds, so any
        /// fraction of a second in from or to is dropped.
        /// </summary>
        public IEnumerable<DatabaseDataSet.tblLocationDataRow> GetSensorData(int sensorId, DateTime from, DateTime to)
        {
            List<DatabaseDataSet.tblLocationDataRow> dlist = new List<DatabaseDataSet.tblLocationDataRow>();

            using (Velsavel.Windows.Aquaflex.DatabaseDataSetTableAdapters.tblLocationDataTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationDataTableAdapter())
            {
                DatabaseDataSet.tblLocationDataDataTable dataTable = new DatabaseDataSet.tblLocationDataDataTable();
                tableAdapter.Connection.ConnectionString = BuildAquaflexDatabaseConnectionString(_dbPath);
                tableAdapter.Adapter.SelectCommand = new OleDbCommand(string.Format("SELECT * FROM tblLocationData WHERE (SENSOR_ID = {0} AND DATE_TIME BETWEEN #{1}# AND #{2}#) ORDER BY DATE_TIME",
                            sensorId, from.ToString("yyyy-MM-dd HH:mm:ss"), to.ToString("yyyy-MM-dd HH:mm:ss")), tableAdapter.Connection);
                tableAdapter.Adapter.Fill(dataTable);
                dlist = dataTable.ToList();
            }
            return dlist;
        }

        /// <summary>
        /// Reads rows for one LOCATION_ID in a date range that includes both ends, as
        /// AquaflexAccessData in DATE_TIME order. LOCATION_ID and DATE_TIME are cast directly and
        /// must not be NULL. The other columns use 'as', so NULL or a value of another boxed type
        /// becomes null instead of throwing; a VERSION stored as Int32, for instance, reads as
        /// null.
        /// </summary>
        public IEnumerable<AquaflexAccessData> GetSensorDataAsClass(int locationId, DateTime from, DateTime to)
        {
            List<AquaflexAccessData> dlist = new List<AquaflexAccessData>();
            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                c.Open();
                OleDbCommand cmd = c.CreateCommand();
                cmd.CommandText = String.Format("SELECT * FROM tblLocationData WHERE (LOCATION_ID = {0} AND DATE_TIME BETWEEN #{1}# AND #{2}#) ORDER BY DATE_TIME",
                    locationId, from.ToString("yyyy-MM-dd HH:mm:ss"), to.ToString("yyyy-MM-dd HH:mm:ss"));
                OleDbDataReader r = cmd.ExecuteReader();
                while (r.Read())
                {
                    dlist.Add(new AquaflexAccessData()
                    {
                        LOCATION_ID = (int)r["LOCATION_ID"],
                        DATE_TIME = (DateTime)r["DATE_TIME"],
                        SENSOR_ID = r["SENSOR_ID"] as int?,
                        MOISTURE_RAW = r["MOISTURE_RAW"] as double?,
                        CONDUCTIVITY = r["CONDUCTIVITY"] as double?,
                        TEMPERATURE_RAW = r["TEMPERATURE_RAW"] as double?,
                        VERSION = r["VERSION"] as Int16?,
                        CONNECTION = r["CONNECTION"] as Int16?
                    });
                }
            }
            return dlist;
        }

        /// <summary>
        /// Fetches the 40 newest rows by DATE_TIME, then reverses them so callers get oldest first.
        /// With fewer than 40 rows, all of them are returned, also oldest first.
        /// </summary>
        public IEnumerable<AquaflexAccessData> GetSensorDataLast40(int locationId)
        {
            List<AquaflexAccessData> dlist = new List<AquaflexAccessData>();
            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                c.Open();
                OleDbCommand cmd = c.CreateCommand();
                cmd.CommandText = "SELECT TOP 40 * FROM tblLocationData WHERE (LOCATION_ID = @locationId) ORDER BY DATE_TIME DESC";
                cmd.Parameters.Add(new OleDbParameter("@locationId", locationId));
                using (OleDbDataReader r = cmd.ExecuteReader())
                {
                    if (r.HasRows)
                    {
                        while (r.Read())
                            dlist.Add(AquaflexAccessData.FromReader(r));
                        // The reversal runs only inside the HasRows branch; with no rows, the list
                        // stays empty.
                        dlist.Reverse();
                    }
                }
            }
            return dlist;
        }

        /// <summary>
        /// Scans every row for the location and keeps the latest DATE_TIME whose MOISTURE_RAW is
        /// non-zero; negative values count, while NULL and zero are skipped. Returns null when no
        /// row qualifies. The result holds only DATE_TIME, MOISTURE_RAW and LOCATION_ID.
        /// </summary>
        public AquaflexAccessData GetSensorDataLastPositiveReading(int locationId)
        {
            AquaflexAccessData last = null;
            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                c.Open();
                OleDbCommand cmd = c.CreateCommand();
                cmd.CommandText = "SELECT DATE_TIME, MOISTURE_RAW FROM tblLocationData WHERE (LOCATION_ID = @locationId)";
                cmd.Parameters.Add(new OleDbParameter("@locationId", locationId));
                using (OleDbDataReader r = cmd.ExecuteReader())
                {
                    if (r.HasRows)
                    {
                        while (r.Read())
                        {
                            // 'as double?' yields null for DBNull, and '?? 0' then turns that into
                            // 0, so NULL readings are treated like zero.
                            double raw = r["MOISTURE_RAW"] as double? ?? 0;
                            if (raw != 0)
                            {
                                DateTime dt = (DateTime)r["DATE_TIME"];
                                // The strict comparison means that when two qualifying rows share
                                // a timestamp, the one read first is kept.
                                if ((last == null) || (last.DATE_TIME < dt))
                                {
                                    last = new AquaflexAccessData() { DATE_TIME = dt, MOISTURE_RAW = raw, LOCATION_ID = locationId };
                                }
                            }
                        }
                    }
                }
            }
            return last;
        }

        /// <summary>
        /// Returns a detached row from a throwaway table with every column set, so the typed
        /// accessors do not throw on DBNull. The row is not added to any table.
        /// </summary>
        public DatabaseDataSet.tblLocationConfigRow CreateConfigRow()
        {
            DatabaseDataSet.tblLocationConfigDataTable table = new DatabaseDataSet.tblLocationConfigDataTable();
            DatabaseDataSet.tblLocationConfigRow row = table.NewtblLocationConfigRow();
            row.DATE_TIME = new DateTime(1970, 1, 1);
            row.Type = 1; //aq5-typical
            row.CAL_DISPLAY_1 = 0;
            row.CAL_DISPLAY_2 = 0;
            row.CAL_READING_1 = 0;
            row.CAL_READING_2 = 0;
            row.CAL_TYPE = 0;
            row.CAL_UNITS = string.Empty;
            row.COMMENT = string.Empty;
            row.DEPTH = 0.0;
            row.FILL_LINE_COMMENT_1 = string.Empty;
            row.FILL_LINE_COMMENT_2 = string.Empty;
            row.FILL_LINE_ENABLED_1 = false;
            row.FILL_LINE_ENABLED_2 = false;
            row.FILL_LINE_VALUE_1 = 0;
            row.FILL_LINE_VALUE_2 = 0;
            row.LOCATION_NAME = string.Empty;
            row.METER_ID = 0;
            row.SENSOR_ID = 0;
            row.SOIL_TYPE_ID = 1;
            // This later assignment overrides the Type = 1 above, so rows from this factory start
            // with Type 0.
            row.Type = 0;
            return row;
        }

        /// <summary>
        /// The row's table is disposed right away and the row is never added to it; the caller gets
        /// a detached row with only LOCATION_ID set apart from column defaults.
        /// </summary>
        public DatabaseDataSet.tblLocationDataRow CreateDataRow(int locationId)
        {
            DatabaseDataSet.tblLocationDataDataTable table = new DatabaseDataSet.tblLocationDataDataTable();
            DatabaseDataSet.tblLocationDataRow row = CreateDataRowFromTable(table, locationId);
            table.Dispose();
            return row;
        }

        /// <summary>
        /// Builds one detached row per reading, each filled by CopyISensorDataToDataRow. That
        /// call's bool result is ignored, so a reading of an unmapped type still yields a row
        /// holding only LOCATION_ID.
        /// </summary>
        public List<DatabaseDataSet.tblLocationDataRow> CreateDataRows(int locationId, SensorProfile profile, IEnumerable<ISensorData> sensordata)
        {
            DatabaseDataSet.tblLocationDataDataTable table = new DatabaseDataSet.tblLocationDataDataTable();
            List<DatabaseDataSet.tblLocationDataRow> tablerows = new List<DatabaseDataSet.tblLocationDataRow>();
            foreach (ISensorData newdata in sensordata)
            {
                DatabaseDataSet.tblLocationDataRow row = CreateDataRowFromTable(table, locationId);
                CopyISensorDataToDataRow(profile, newdata, row);
                tablerows.Add(row);
            }
            table.Dispose();
            return tablerows;
        }

        /// <summary>
        /// Every AddSensorData overload funnels into WriteSensorData; single rows are wrapped in a
        /// one-element array, and the config-row overloads pass that row's LOCATION_ID.
        /// </summary>
        public bool AddSensorData(int ConfigRowId, DatabaseDataSet.tblLocationDataRow data)
        {
            return WriteSensorData(ConfigRowId, new DatabaseDataSet.tblLocationDataRow[] { data });
        }
        public bool AddSensorData(int ConfigRowId, IEnumerable<DatabaseDataSet.tblLocationDataRow> data)
        {
            return WriteSensorData(ConfigRowId, data);
        }
        public bool AddSensorData(DatabaseDataSet.tblLocationConfigRow ConfigRow, DatabaseDataSet.tblLocationDataRow data)
        {
            return WriteSensorData(ConfigRow.LOCATION_ID, new DatabaseDataSet.tblLocationDataRow[] { data });
        }
        public bool AddSensorData(DatabaseDataSet.tblLocationConfigRow ConfigRow, IEnumerable<DatabaseDataSet.tblLocationDataRow> data)
        {
            return WriteSensorData(ConfigRow.LOCATION_ID, data);
        }

        public bool CheckDataTableHasKeys()
        {
            bool removeDuplicates = false;
            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                c.Open();
                OleDbCommand cmd = c.CreateCommand();
                cmd.CommandText = "SELECT MSysObjects.* FROM MSysObjects";
                OleDbDataReader reader = cmd.ExecuteReader();
            }

            return removeDuplicates;
        }

        /// <summary>
        /// Upserts each row into tblLocationData for one location inside a single ReadCommitted
        /// transaction on its own connection. The config row supplies LOCATION_ID and SENSOR_ID for
        /// every written row, overriding the data rows' own values. A missing config throws before
        /// the transaction starts. A failing row is logged, stored in LastErrorMessage and makes
        /// the result false, but the loop continues and the transaction still commits, so the rows
        /// that succeeded are kept.
        /// </summary>
        private bool WriteSensorData(int locationId, IEnumerable<DatabaseDataSet.tblLocationDataRow> data)
        {
            bool success = true;

            DatabaseDataSet.tblLocationConfigDataTable config = new DatabaseDataSet.tblLocationConfigDataTable();

            // configAdapter's connection serves only the config lookup; the upserts below run on
            // ConnectionDays.
            DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter configAdapter = new DatabaseDataSetTableAdapters.tblLocationConfigTableAdapter();
            configAdapter.Connection = CreateConnection(_dbPath);

            DatabaseDataSetTableAdapters.tblLocationDataTableAdapter tableAdapter = new DatabaseDataSetTableAdapters.tblLocationDataTableAdapter();
            tableAdapter.Connection = CreateConnection(_dbPath);
            OleDbConnection ConnectionDays = CreateConnection(_dbPath);

            tableAdapter.Adapter.ContinueUpdateOnError = true; //dirty hack to try and skip error rows

            //get the configuration for the constant values
            OleDbCommand ocmd = new OleDbCommand("SELECT * FROM tblLocationConfig WHERE (LOCATION_ID = ?)", configAdapter.Connection);
            ocmd.Parameters.Add(new OleDbParameter("LOCATION_ID", locationId));
            configAdapter.Adapter.SelectCommand = ocmd;
            // Fill opens and closes configAdapter's connection itself, so it is not held during
            // the upserts.
            configAdapter.Adapter.Fill(config);
            
            DatabaseDataSet.tblLocationConfigRow cfg = config.FirstOrDefault();
            if (cfg == null)
                throw new Exception(String.Format("Sensor UID {0} does not have a configuration in the database.", locationId.ToString()));

            tableAdapter.Adapter.SelectCommand = ocmd;

            ConnectionDays.Open();
            // All three commands below are enlisted in this transaction, as OLE DB requires for
            // commands on a connection with an active transaction.
            OleDbTransaction transaction = ConnectionDays.BeginTransaction(IsolationLevel.ReadCommitted);

            OleDbCommand SelectCommand = ConnectionDays.CreateCommand();
            OleDbCommand InsertCommand = ConnectionDays.CreateCommand();
            OleDbCommand UpdateCommand = ConnectionDays.CreateCommand();
            SelectCommand.CommandType = CommandType.Text;
            InsertCommand.CommandType = CommandType.Text;
            UpdateCommand.CommandType = CommandType.Text;
            SelectCommand.Transaction = transaction;
            InsertCommand.Transaction = transaction;
            UpdateCommand.Transaction = transaction;
            SelectCommand.CommandText = "SELECT * FROM tblLocationData WHERE LOCATION_ID = ? AND DATE_TIME = ?";
            SelectCommand.Parameters.Add("DATE_TIME", OleDbType.DBTimeStamp);
            SelectCommand.Parameters.Add("LOCATION_ID", OleDbType.Integer);
            // The parameter order must match the column list: DATE_TIME, LOCATION_ID, SENSOR_ID,
            // the three doubles, then VERSION and CONNECTION, the same order as the
            // Parameters[0..7] assignments below.
            InsertCommand.CommandText = "INSERT INTO `tblLocationData` (`DATE_TIME`, `LOCATION_ID`, `SENSOR_ID`, `MOISTURE_RAW`, `CONDUCTIVITY`, `TEMPERATURE_RAW`, `VERSION`, `CONNECTION`) VALUES (?, ?, ?, ?, ?, ?, ?, ?)";
            InsertCommand.Parameters.Add("DATE_TIME", OleDbType.DBTimeStamp);
            InsertCommand.Parameters.Add("LOCATION_ID", OleDbType.Integer);
            InsertCommand.Parameters.Add("SENSOR_ID", OleDbType.Integer);
            InsertCommand.Parameters.Add("MOISTURE_RAW", OleDbType.Double);
            InsertCommand.Parameters.Add("CONDUCTIVITY", OleDbType.Double);
            InsertCommand.Parameters.Add("TEMPERATURE_RAW", OleDbType.Double);
            InsertCommand.Parameters.Add("VERSION", OleDbType.Integer);
            InsertCommand.Parameters.Add("CONNECTION", OleDbType.Integer);
            // The first eight parameters fill the SET list, and the last two fill the WHERE
            // clause; with positional binding, those two must stay after the SET values.
            UpdateCommand.CommandText = "UPDATE `tblLocationData` SET `DATE_TIME` = ?, `LOCATION_ID` = ?, `SENSOR_ID` = ?, `MOISTURE_RAW` = ?, `CONDUCTIVITY` = ?, `TEMPERATURE_RAW` = ?, `VERSION` = ?, `CONNECTION` = ? WHERE ((`DATE_TIME` = ?) AND (`LOCATION_ID` = ?))";
            UpdateCommand.Parameters.Add("DATE_TIME", OleDbType.DBTimeStamp);
            UpdateCommand.Parameters.Add("LOCATION_ID", OleDbType.Integer);
            UpdateCommand.Parameters.Add("SENSOR_ID", OleDbType.Integer);
            UpdateCommand.Parameters.Add("MOISTURE_RAW", OleDbType.Double);
            UpdateCommand.Parameters.Add("CONDUCTIVITY", OleDbType.Double);
            UpdateCommand.Parameters.Add("TEMPERATURE_RAW", OleDbType.Double);
            UpdateCommand.Parameters.Add("VERSION", OleDbType.Integer);
            UpdateCommand.Parameters.Add("CONNECTION", OleDbType.Integer);
            UpdateCommand.Parameters.Add("DATE_TIME", OleDbType.DBTimeStamp);
            UpdateCommand.Parameters.Add("LOCATION_ID", OleDbType.Integer);

            foreach (DatabaseDataSet.tblLocationDataRow row in data)
            {
                try
                {
                    bool dataexists = false;
                    // Rebuilds the existence check per row with the location and the timestamp as
                    // a #...# literal to whole seconds, so sub-second parts do not affect the
                    // match.
                    SelectCommand.CommandText = String.Format("SELECT DATE_TIME, LOCATION_ID FROM tblLocationData WHERE LOCATION_ID = {0} AND DATE_TIME = #{1}#", cfg.LOCATION_ID, row.DATE_TIME.ToString("yyyy-MM-dd HH:mm:ss"));

                    // SingleRow is enough because only HasRows is read.
                    using (OleDbDataReader reader = SelectCommand.ExecuteReader(CommandBehavior.SingleRow))
                        dataexists = reader.HasRows;

                    if (dataexists)
                    {
                        // SENSOR_ID and LOCATION_ID come from cfg rather than from the row, so all
                        // written readings belong to this config.
                        UpdateCommand.Parameters[0].Value = row.DATE_TIME;
                        UpdateCommand.Parameters[1].Value = cfg.LOCATION_ID;
                        UpdateCommand.Parameters[2].Value = cfg.SENSOR_ID;
                        UpdateCommand.Parameters[3].Value = row.MOISTURE_RAW;
                        UpdateCommand.Parameters[4].Value = row.CONDUCTIVITY;
                        UpdateCommand.Parameters[5].Value = row.TEMPERATURE_RAW;
                        UpdateCommand.Parameters[6].Value = row.VERSION;
                        UpdateCommand.Parameters[7].Value = row.CONNECTION;
                        UpdateCommand.Parameters[8].Value = row.DATE_TIME;
                        UpdateCommand.Parameters[9].Value = cfg.LOCATION_ID;

                        using (OleDbDataReader reader = UpdateCommand.ExecuteReader(CommandBehavior.Default))
                        {
                            // do not need to so much as touch this
                        }
                    }
                    else
                    {
                        InsertCommand.Parameters[0].Value = row.DATE_TIME;
                        InsertCommand.Parameters[1].Value = cfg.LOCATION_ID;
                        InsertCommand.Parameters[2].Value = cfg.SENSOR_ID;
                        InsertCommand.Parameters[3].Value = row.MOISTURE_RAW;
                        InsertCommand.Parameters[4].Value = row.CONDUCTIVITY;
                        InsertCommand.Parameters[5].Value = row.TEMPERATURE_RAW;
                        InsertCommand.Parameters[6].Value = row.VERSION;
                        InsertCommand.Parameters[7].Value = row.CONNECTION;

                        using (OleDbDataReader reader = InsertCommand.ExecuteReader(CommandBehavior.Default))
                        {
                            // do not need to so much as touch this
                        }
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    // The message keeps only the latest failure; earlier row failures in the same
                    // call are overwritten here and remain only in the trace output.
                    LastErrorMessage = string.Format("Data insert error for UID {0} at {1}, message: {2}", cfg.SENSOR_ID.ToString(), row.DATE_TIME.ToString(), e.Message);
                    AquaflexDatabase.DebugTrace.WriteLine(string.Format("Data insert error for UID {0} at {1}, message: {2}", cfg.SENSOR_ID.ToString(), row.DATE_TIME.ToString(), e.Message));
                }
            }

            // Commits every row that succeeded, whether or not others failed.
            transaction.Commit();
            ConnectionDays.Close();


            transaction.Dispose();
            ConnectionDays.Dispose();
            configAdapter.Dispose();
            tableAdapter.Dispose();

            // Raised once per call with cfg.SENSOR_ID, even when some rows failed.
            if (OnAquaflexDatabaseSensorDataChanged != null)
                OnAquaflexDatabaseSensorDataChanged(cfg.SENSOR_ID);
            return success;
        }

        private void InsertSensorData(SensorProfile sprofile, IEnumerable<ISensorData> data, SensorSource src = null, bool overwrite = false)
        {
            int Uid = 0;
            if (!int.TryParse(sprofile.Uid, out Uid))
                throw new Exception("Failed to parse Sensor UID");
        }

        /// <summary>
        /// Writes each item as a literal INSERT, one statement per item, on one connection and
        /// without a transaction. Nullable fields become NULL, and doubles use invariant
        /// formatting, so 12.5 is written as "12.5" even under a comma-decimal culture. A statement
        /// that throws stops the loop and leaves earlier inserts in place.
        /// </summary>
        public bool InsertSensorData(IEnumerable<AquaflexAccessData> data)
        {
            int count = 0;
            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                c.Open();
                OleDbCommand cmd = c.CreateCommand();
                string sql = "INSERT INTO tblLocationData";
                sql += " (LOCATION_ID,DATE_TIME,SENSOR_ID,MOISTURE_RAW,CONDUCTIVITY,TEMPERATURE_RAW,[VERSION],[CONNECTION])";
                sql += " VALUES ({0},#{1}#,{2},{3},{4},{5},{6},{7});";
                foreach (AquaflexAccessData r in data)
                {
                    // Positions follow the column list: {0} LOCATION_ID, {1} the #...# timestamp,
                    // then SENSOR_ID, MOISTURE_RAW, CONDUCTIVITY, TEMPERATURE_RAW, VERSION and
                    // CONNECTION.
                    cmd.CommandText = string.Format(sql, r.LOCATION_ID, r.DATE_TIME.ToString("yyyy-MM-dd HH:mm:ss"),
                            r.SENSOR_ID == null ? "NULL" : r.SENSOR_ID.Value.ToString(),
                            r.MOISTURE_RAW == null ? "NULL" : r.MOISTURE_RAW.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            r.CONDUCTIVITY == null ? "NULL" : r.CONDUCTIVITY.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            r.TEMPERATURE_RAW == null ? "NULL" : r.TEMPERATURE_RAW.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            r.VERSION == null ? "NULL" : r.VERSION.Value.ToString(),
                            r.CONNECTION == null ? "NULL" : r.CONNECTION.Value.ToString());

                    count += cmd.ExecuteNonQuery();
                }
            }
            // Enumerates data a second time, so a lazy sequence must yield the same items again.
            // Returns true when the total of affected rows equals the item count.
            return count == data.Count();
        }

        /// <summary>
        /// Deletes by LOCATION_ID and timestamp literal, one statement per item, and compares the
        /// total deleted with the item count. Totals can balance out: if item A matches no row and
        /// item B matches two, 2 equals 2 and the result is true.
        /// </summary>
        public bool DeleteSensorData(IEnumerable<AquaflexAccessData> data)
        {
            int count = 0;
            using (OleDbConnection c = CreateConnection(_dbPath))
            {
                c.Open();
                OleDbCommand cmd = c.CreateCommand();
                string sql = "DELETE * FROM tblLocationData WHERE (LOCATION_ID = {0} AND DATE_TIME = #{1}#)";
                foreach (AquaflexAccessData r in data)
                {
                    cmd.CommandText = string.Format(sql, r.LOCATION_ID, r.DATE_TIME.ToString("yyyy-MM-dd HH:mm:ss"));
                    count += cmd.ExecuteNonQuery();
                }
            }
            return count == data.Count();
        }

        /// <summary>
        /// No connection or other resource is held between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The new row is not added to dataTable; it stays detached, and storing it is left to the
        /// caller.
        /// </summary>
        private static DatabaseDataSet.tblLocationDataRow CreateDataRowFromTable(DatabaseDataSet.tblLocationDataDataTable dataTable, int LocationId)
        {
            DatabaseDataSet.tblLocationDataRow newRow = dataTable.NewtblLocationDataRow();
            newRow.LOCATION_ID = LocationId;
            return newRow;
        }

        /// <summary>
        /// Returns an unopened connection; the caller opens it and is responsible for disposing it.
        /// </summary>
        public static OleDbConnection CreateConnection(string filePath)
        {
            return new OleDbConnection(BuildAquaflexDatabaseConnectionString(filePath));
        }

        /// <summary>
        /// The caller owns the returned open connection and must close or dispose it.
        /// </summary>
        public static OleDbConnection OpenConnection(string filePath)
        {
            OleDbConnection connection = CreateConnection(filePath);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Chooses the OLE DB provider by process bitness: IntPtr.Size 8 means a 64-bit process,
        /// which uses the ACE provider; otherwise the Jet provider is used. The path is wrapped in
        /// double quotes so spaces or semicolons in it stay part of one value.
        /// </summary>
        public static string BuildAquaflexDatabaseConnectionString(string filePath)
        {
            if (IntPtr.Size == 8)
                return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=\"" + filePath + "\";;Persist Security Info=True;Jet OLEDB:Database Password=DATABASE_PASSWORD";
            else
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + filePath + "\";;Persist Security Info=True;Jet OLEDB:Database Password=DATABASE_PASSWORD";
        }


        #region Commonly used methods

        /// <summary>
        /// Converts two string integers which represent an AQ7 'NetworkCode' and 'StationNumber' to an integer that can be used as a SensorId
        /// </summary>
        /// <param name="networkCode"></param>
        /// <param name="stationNumber"></param>
        /// <returns></returns>
        public static int SensorIdFromStationNumberAndType(int networkCode, int stationNumber)
        {
            // networkCode 12 and stationNumber 34 give 1234. stationNumber must stay below 100 for
            // the result to be unique, because 12 and 100 also give 1300, the same as 13 and 0.
            return networkCode * 100 + stationNumber;
        }

        /// <summary>
        /// Maps channel numbers to database sensor types. Channels 1 to 6 all map to Aquaflex, and
        /// the pairs 8/10, 9/11, 15/17 and 16/18 share flow meter inputs 1 to 4. Any unlisted
        /// number, such as 0 or 23, stays Other.
        /// </summary>
        public static AquaflexDatabaseSensorType AquaflexDatabaseSensorTypeFromStationChannelType(int channelType)
        {
            AquaflexDatabaseSensorType dbSensorType = AquaflexDatabaseSensorType.Other;
            switch (channelType)
            {
                case 1: case 2: case 3: dbSensorType = AquaflexDatabaseSensorType.Aquaflex; break;
                case 4: case 5: case 6: dbSensorType = AquaflexDatabaseSensorType.Aquaflex; break;
                case 7: dbSensorType = AquaflexDatabaseSensorType.AirTemperture; break;
                case 8: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput1; break;
                case 9: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput2; break;
                case 15: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput3; break;
                case 16: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput4; break;
                case 10: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput1; break;
                case 11: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput2; break;
                case 17: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput3; break;
                case 18: dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput4; break;
                case 12: dbSensorType = AquaflexDatabaseSensorType.Analog; break;
                case 13: dbSensorType = AquaflexDatabaseSensorType.Hydrologger; break;
                case 14: dbSensorType = AquaflexDatabaseSensorType.Other; break;
                case 19: dbSensorType = AquaflexDatabaseSensorType.SonTekFlow; break;
                case 20: dbSensorType = AquaflexDatabaseSensorType.SonTekStage; break;
                case 21: dbSensorType = AquaflexDatabaseSensorType.SonTekVelocity; break;
                case 22: dbSensorType = AquaflexDatabaseSensorType.AirForce; break;
            }

            return dbSensorType;
        }

        public static string ConstructSensorUid(int sensorid, int afType, int meterId)
        {
            // sensorid 123, afType 5 and meterId 2 give "0001230502"; meterId 0 drops the last
            // part, giving "00012305". D6 and D2 only pad, so larger values make the string
            // longer.
            return sensorid.ToString("D6") + afType.ToString("D2") + (meterId > 0 ? meterId.ToString("D2") : "");
        }

        /// <summary>
        /// Type 5 with meterid 2 gives enum value 502, while meterid 0 or a negative meterid gives
        /// 5. The cast does not check that the result is a defined enum member.
        /// </summary>
        public static AquaflexDatabaseSensorType GetAquaflexDatabaseSensorType(int type, int meterid)
        {
            if (meterid <= 0)
                return (AquaflexDatabaseSensorType)type;
            else
               return (AquaflexDatabaseSensorType)(type * 100 + meterid);
        }

        /// <summary>
        /// Reverses the numbering: 502 gives Type 5 and METER_ID 2, and 7 gives Type 7 and METER_ID
        /// 0. Exact hundreds do not round-trip: 100 splits into Type 1 and METER_ID 0, which
        /// GetAquaflexDatabaseSensorType rebuilds as 1.
        /// </summary>
        public static void GetAquaflexDatabaseSensorTypeAndMeterId(AquaflexDatabaseSensorType sensorType, out int type, out int meterid)
        {
            meterid = 0;
            int id = (int)sensorType;
            type = id;
            if (id >= 100)
            {
                meterid = id % 100;
                type = id / 100;
            }
        }

        /// <summary>
        /// Maps a sensor type to the data class used for its readings, plus a tag for rain gauge
        /// types only. Any value not listed falls back to SensorData with an empty tag.
        /// </summary>
        public static Type AquaflexDbSensorTypeToDataType(AquaflexDatabaseSensorType typeid, out string dataTypeTag)
        {
            Type dataType = null;
            dataTypeTag = string.Empty;
            switch (typeid)
            {
                case AquaflexDatabaseSensorType.Aquaflex: dataType = typeof(AquaflexData); break;
                case AquaflexDatabaseSensorType.AirTemperture: dataType = typeof(TemperatureData); break;
                case AquaflexDatabaseSensorType.AirTempertureImmediate: dataType = typeof(TemperatureData); break;
                case AquaflexDatabaseSensorType.Analog: dataType = typeof(AnalogData); break;
                case AquaflexDatabaseSensorType.BatteryVoltage: dataType = typeof(VoltageData); break;
                case AquaflexDatabaseSensorType.FlowMeterInput1: dataType = typeof(VolumeData); break;
                case AquaflexDatabaseSensorType.FlowMeterInput2: dataType = typeof(VolumeData); break;
                case AquaflexDatabaseSensorType.FlowMeterInput3: dataType = typeof(VolumeData); break;
                case AquaflexDatabaseSensorType.FlowMeterInput4: dataType = typeof(VolumeData); break;
                case AquaflexDatabaseSensorType.Hydrologger: dataType = typeof(DepthData); break;
                case AquaflexDatabaseSensorType.Other: dataType = typeof(SensorData); break;
                case AquaflexDatabaseSensorType.PT12: dataType = typeof(DepthData); break;
                //raingauge variants will all become DepthData
                case AquaflexDatabaseSensorType.RaingaugeManual: dataType = typeof(DepthData); dataTypeTag = "raingaugemanual"; break;
                case AquaflexDatabaseSensorType.RainGaugeInput1: dataType = typeof(DepthData); dataTypeTag = "raingauge"; break;
                case AquaflexDatabaseSensorType.RainGaugeInput2: dataType = typeof(DepthData); dataTypeTag = "raingauge"; break;
                case AquaflexDatabaseSensorType.RainGaugeInput3: dataType = typeof(DepthData); dataTypeTag = "raingauge"; break;
                case AquaflexDatabaseSensorType.RainGaugeInput4: dataType = typeof(DepthData); dataTypeTag = "raingauge"; break;
                case AquaflexDatabaseSensorType.ActiveTimeInput1: dataType = typeof(DigitalActiveTimeData); break;
                case AquaflexDatabaseSensorType.ActiveTimeInput2: dataType = typeof(DigitalActiveTimeData); break;
                case AquaflexDatabaseSensorType.ActiveTimeInput3: dataType = typeof(DigitalActiveTimeData); break;
                case AquaflexDatabaseSensorType.ActiveTimeInput4: dataType = typeof(DigitalActiveTimeData); break;
                case AquaflexDatabaseSensorType.StateInput1: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.StateInput2: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.StateInput3: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.StateInput4: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.AlarmInput1: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.AlarmInput2: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.AlarmInput3: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.AlarmInput4: dataType = typeof(DigitalStateData); break;
                case AquaflexDatabaseSensorType.SystemTemperature: dataType = typeof(TemperatureData); break;
                case AquaflexDatabaseSensorType.ActiveTimeInput1Immediate: dataType = typeof(DigitalActiveTimeData); break;
                case AquaflexDatabaseSensorType.ActiveTimeInput2Immediate: dataType = typeof(DigitalActiveTimeData); break;
                case AquaflexDatabaseSensorType.SonTekFlow: dataType = typeof(SensorData); break;
                case AquaflexDatabaseSensorType.SonTekStage: dataType = typeof(SensorData); break;
                case AquaflexDatabaseSensorType.SonTekVelocity: dataType = typeof(SensorData); break;
                case AquaflexDatabaseSensorType.AirForce: dataType = typeof(SensorData); break;
                default: dataType = typeof(SensorData); break;
            }
            return dataType;
        }

        /// <summary>
        /// Same mapping for callers that do not need the tag.
        /// </summary>
        public static Type AquaflexDbSensorTypeToDataType(AquaflexDatabaseSensorType typeid)
        {
            string dataTypeTag = string.Empty;
            return AquaflexDbSensorTypeToDataType(typeid, out dataTypeTag);
        }

        /// <summary>
        /// Reverse of AquaflexDbSensorTypeToDataType, and it loses information. TemperatureData,
        /// DigitalActiveTimeData and DigitalStateData always give the first member of their group.
        /// Hydrologger tags all give Hydrologger. A RainGaugeInput3 profile from GetSensorProfiles,
        /// tagged "raingauge", maps back to RainGaugeInput1.
        /// </summary>
        public static AquaflexDatabaseSensorType SensorDataTypeTypeAquaflexType(Type type, string dataTypeTag)
        {
            AquaflexDatabaseSensorType dbSensorType = AquaflexDatabaseSensorType.Other;

            // Matches on the exact full type name, so a subclass of one of these types falls
            // through to Other.
            switch (type.FullName)
            {
                case "Velsavel.Data.Types.AquaflexData": dbSensorType = AquaflexDatabaseSensorType.Aquaflex; break;
                case "Velsavel.Data.Types.VoltageData": dbSensorType = AquaflexDatabaseSensorType.BatteryVoltage; break;
                case "Velsavel.Data.Types.TemperatureData": dbSensorType = AquaflexDatabaseSensorType.AirTemperture; break;
                case "Velsavel.Data.Types.VolumeData":
                    {
                        // Flow meter profiles from GetSensorProfiles carry an empty tag, so they
                        // come back here as Other; only the tags flowmeter1 to flowmeter4 select
                        // an input.
                        if (string.IsNullOrEmpty(dataTypeTag)) dbSensorType = AquaflexDatabaseSensorType.Other;
                        else
                        {
                            if (dataTypeTag == "flowmeter1") dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput1;
                            else if (dataTypeTag == "flowmeter2") dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput2;
                            else if (dataTypeTag == "flowmeter3") dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput3;
                            else if (dataTypeTag == "flowmeter4") dbSensorType = AquaflexDatabaseSensorType.FlowMeterInput4;
                        }
                    }
                    break;
                case "Velsavel.Data.Types.DepthData":
                    {
                        // An empty tag or any tag not listed below leaves DepthData as Other.
                        if (string.IsNullOrEmpty(dataTypeTag)) dbSensorType = AquaflexDatabaseSensorType.Other;
                        else
                        {
                            if (dataTypeTag == "raingauge") dbSensorType = AquaflexDatabaseSensorType.RainGaugeInput1;
                            else if (dataTypeTag == "raingauge1") dbSensorType = AquaflexDatabaseSensorType.RainGaugeInput1;
                            else if (dataTypeTag == "raingauge2") dbSensorType = AquaflexDatabaseSensorType.RainGaugeInput2;
                            else if (dataTypeTag == "raingauge3") dbSensorType = AquaflexDatabaseSensorType.RainGaugeInput3;
                            else if (dataTypeTag == "raingauge4") dbSensorType = AquaflexDatabaseSensorType.RainGaugeInput4;
                            else if (dataTypeTag == "raingaugemanual") dbSensorType = AquaflexDatabaseSensorType.RaingaugeManual;
                            else if (dataTypeTag == "welldepth") dbSensorType = AquaflexDatabaseSensorType.Hydrologger;
                            else if (dataTypeTag == "hydrologger") dbSensorType = AquaflexDatabaseSensorType.Hydrologger;
                            else if (dataTypeTag == "pt12") dbSensorType = AquaflexDatabaseSensorType.Hydrologger;
                        }
                    }
                    break;
                case "Velsavel.Data.Types.DigitalActiveTimeData": dbSensorType = AquaflexDatabaseSensorType.ActiveTimeInput1; break;
                case "Velsavel.Data.Types.DigitalStateData": dbSensorType = AquaflexDatabaseSensorType.StateInput1; break;
                case "Velsavel.Data.Types.AnalogData": dbSensorType = AquaflexDatabaseSensorType.Analog; break;
                default:
                    break;
            }

            return dbSensorType;
        }

        /// <summary>
        /// Dispatches on the exact runtime type name to the matching CopyToDataRow overload. A type
        /// not listed, including SensorData itself and subclasses, returns false and leaves the row
        /// untouched.
        /// </summary>
        public static bool CopyISensorDataToDataRow(SensorProfile profile, ISensorData ddi, DatabaseDataSet.tblLocationDataRow row)
        {
            bool success = true;
            switch (ddi.GetType().FullName)
            {
                case "Velsavel.Data.Types.AquaflexData": CopyToDataRow(profile, (ddi as AquaflexData), row); break;
                case "Velsavel.Data.Types.VoltageData": CopyToDataRow(profile, (ddi as VoltageData), row); break;
                case "Velsavel.Data.Types.TemperatureData": CopyToDataRow(profile, (ddi as TemperatureData), row); break;
                case "Velsavel.Data.Types.VolumeData": CopyToDataRow(profile, (ddi as VolumeData), row); break;
                case "Velsavel.Data.Types.DepthData": CopyToDataRow(profile, (ddi as DepthData), row); break;
                case "Velsavel.Data.Types.DigitalActiveTimeData": CopyToDataRow(profile, (ddi as DigitalActiveTimeData), row); break;
                case "Velsavel.Data.Types.DigitalStateData": CopyToDataRow(profile, (ddi as DigitalStateData), row); break;
                case "Velsavel.Data.Types.AnalogData": CopyToDataRow(profile, (ddi as AnalogData), row); break;
                default: success = false; break;
            }
            return success;
        }

        /// <summary>
        /// Aquaflex readings spread over the shared columns: Corner goes to MOISTURE_RAW and Level
        /// to CONDUCTIVITY. Moisture is scaled by 100 and truncated into the Int16 CONNECTION
        /// column, so 0.257 becomes 25. VERSION 4 marks this layout.
        /// </summary>
        public static void CopyToDataRow(SensorProfile profile, AquaflexData ddi, DatabaseDataSet.tblLocationDataRow row)
        {
            row.MOISTURE_RAW = ddi.Corner;
            row.CONDUCTIVITY = ddi.Level;
            row.CONNECTION = (Int16)(ddi.Moisture * 100);
            row.DATE_TIME = ddi.DataTimestamp;
            row.TEMPERATURE_RAW = ddi.Temperature;
            row.VERSION = 4;
        }

		/// <summary>
		/// Single-value readings put Value in MOISTURE_RAW, zero CONDUCTIVITY, CONNECTION and
		/// TEMPERATURE_RAW, and use VERSION 1; the analog, temperature, digital and volume
		/// overloads below follow the same layout.
		/// </summary>
		public static void CopyToDataRow(SensorProfile profile, VoltageData ddi, DatabaseDataSet.tblLocationDataRow row)
		{
			row.MOISTURE_RAW = ddi.Value;
			row.CONDUCTIVITY = 0;
			row.CONNECTION = 0;
			row.DATE_TIME = ddi.DataTimestamp;
			row.TEMPERATURE_RAW = 0;
			row.VERSION = 1;
		}

		public static void CopyToDataRow(SensorProfile profile, AnalogData ddi, DatabaseDataSet.tblLocationDataRow row)
		{
			row.MOISTURE_RAW = ddi.Value;
			row.CONDUCTIVITY = 0;
			row.CONNECTION = 0;
			row.DATE_TIME = ddi.DataTimestamp;
			row.TEMPERATURE_RAW = 0;
			row.VERSION = 1;
		}

		/// <summary>
		/// Depth readings use the single-value layout, except that the profile tag decides the
		/// scaling of MOISTURE_RAW.
		/// </summary>
		public static void CopyToDataRow(SensorProfile profile, DepthData ddi, DatabaseDataSet.tblLocationDataRow row)
		{
			row.CONDUCTIVITY = 0;
			row.CONNECTION = 0;
			row.DATE_TIME = ddi.DataTimestamp;
			row.TEMPERATURE_RAW = 0;
			row.VERSION = 1;
            // Rain gauge tags store Value multiplied by 1000, so 0.0125 becomes 12.5; any other
            // tag, including null, stores Value unchanged.
            switch (profile.DataTypeTag)
            {
                case "raingauge":
                case "raingauge1":
                case "raingauge2":
                case "raingauge3":
                case "raingauge4":
                case "raingaugemanual":
                    row.MOISTURE_RAW = ddi.Value * 1000;
                    break;
                default:
                    row.MOISTURE_RAW = ddi.Value;
                    break;
            }
        }

        /// <summary>
        /// Air or system temperature is stored in MOISTURE_RAW, not TEMPERATURE_RAW, which is set
        /// to 0.
        /// </summary>
        public static void CopyToDataRow(SensorProfile profile, TemperatureData ddi, DatabaseDataSet.tblLocationDataRow row)
        {
            row.MOISTURE_RAW = ddi.Value;
            row.CONDUCTIVITY = 0;
            row.CONNECTION = 0;
            row.DATE_TIME = ddi.DataTimestamp;
            row.TEMPERATURE_RAW = 0;
            row.VERSION = 1;
        }

        /// <summary>
        /// Stores the active-time value in MOISTURE_RAW with the VERSION 1 layout.
        /// </summary>
        public static void CopyToDataRow(SensorProfile profile, DigitalActiveTimeData ddi, DatabaseDataSet.tblLocationDataRow row)
        {
            row.MOISTURE_RAW = ddi.Value;
            row.CONDUCTIVITY = 0;
            row.CONNECTION = 0;
            row.DATE_TIME = ddi.DataTimestamp;
            row.TEMPERATURE_RAW = 0;
            row.VERSION = 1;
        }

        /// <summary>
        /// Stores the state value in MOISTURE_RAW with the VERSION 1 layout.
        /// </summary>
        public static void CopyToDataRow(SensorProfile profile, DigitalStateData ddi, DatabaseDataSet.tblLocationDataRow row)
        {
            row.MOISTURE_RAW = ddi.Value;
            row.CONDUCTIVITY = 0;
            row.CONNECTION = 0;
            row.DATE_TIME = ddi.DataTimestamp;
            row.TEMPERATURE_RAW = 0;
            row.VERSION = 1;
        }

        /// <summary>
        /// Stores the volume in MOISTURE_RAW with the VERSION 1 layout.
        /// </summary>
        public static void CopyToDataRow(SensorProfile profile, VolumeData ddi, DatabaseDataSet.tblLocationDataRow row)
        {
            row.MOISTURE_RAW = ddi.Value;
            row.CONDUCTIVITY = 0;
            row.CONNECTION = 0;
            row.DATE_TIME = ddi.DataTimestamp;
            row.TEMPERATURE_RAW = 0;
            row.VERSION = 1;
        }
        #endregion
    }
}
