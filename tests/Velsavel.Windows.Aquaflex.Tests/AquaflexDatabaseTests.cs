/*
 * Tests of AquaflexDatabase against a fresh Access test database per test. The database is filled
 * through TestDatabase helpers (AddSensor for configurations, AddReadings for hourly readings from
 * Start) or raw OleDb commands. The tests cover sensor profiles built from configuration rows,
 * reading records back as typed sensor data, and sums and single columns over time spans. They
 * also cover writing and changing configurations with their change events, and storing, updating
 * and deleting data rows. Many expected values are traced from the readings added in each test,
 * with hourly timestamps from Start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Velsavel.Data.Types;
using Xunit;
using static Velsavel.Windows.Aquaflex.Tests.TestDatabase;

namespace Velsavel.Windows.Aquaflex.Tests
{
    public sealed class AquaflexDatabaseTests : IDisposable
    {
        private readonly TestDatabase _db = new TestDatabase();

        /// <summary>
        /// Each test uses the AquaflexDatabase held by its own TestDatabase.
        /// </summary>
        private AquaflexDatabase Database => _db.Database;

        public void Dispose() => _db.Dispose();

        [Fact]
        public void GetSensorProfiles_describes_each_sensor_and_leaves_out_type_3_and_rows_without_a_meter()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            _db.AddSensor(1002, AquaflexDatabaseSensorType.RainGaugeInput1);
            _db.AddSensor(1003, AquaflexDatabaseSensorType.Hydrologger);
            _db.AddSensor(1004, (AquaflexDatabaseSensorType)3);
            _db.AddSensor(1006, AquaflexDatabaseSensorType.RainGaugeInput3);
            using (OleDbConnection connection = AquaflexDatabase.OpenConnection(_db.Path))
                new OleDbCommand("INSERT INTO tblLocationConfig (LOCATION_NAME, SENSOR_ID, [Type]) VALUES ('No meter', 1005, 1)", connection).ExecuteNonQuery();

            List<SensorProfile> profiles = Database.GetSensorProfiles();

            // The Aquaflex sensor keeps its plain id "1001", while the other types get more digits
            // after the sensor id.
            Assert.Equal(new[] { "1001", "100212", "10031415", "100622" }, profiles.Select(p => p.Uid));
            Assert.Equal(new[] { typeof(AquaflexData), typeof(DepthData), typeof(DepthData), typeof(DepthData) }, profiles.Select(p => p.GetDataType()));
            // Only rain gauges carry a tag; the Aquaflex sensor and the hydrologger have an empty
            // one.
            Assert.Equal(new[] { "", "raingauge", "", "raingauge" }, profiles.Select(p => p.DataTypeTag));
            // TypeOfSensor is null for the Aquaflex sensor but "welldepth" for the hydrologger,
            // unlike DataTypeTag, which is empty for both.
            Assert.Equal(new[] { null, "raingauge", "welldepth", "raingauge" }, profiles.Select(p => p.TypeOfSensor));
            // ConfigId holds the configuration's LOCATION_ID, and the name "Sensor 1001" comes
            // from the AddSensor helper.
            Assert.Equal((soil.LOCATION_ID, "Sensor 1001"), (profiles[0].ConfigId, profiles[0].Name));
        }

        [Theory]
        [InlineData(false, "10014")]
        [InlineData(true, "100104")]
        public void GetSensorProfiles_appends_the_sensor_type_in_one_or_two_digits(bool useTwoDigitSensorType, string uid)
        {
            _db.AddSensor(1001, AquaflexDatabaseSensorType.AirTemperture);

            Assert.Equal(uid, Database.GetSensorProfiles(useTwoDigitSensorType).Single().Uid);
        }

        [Fact]
        public void ListSensorRecords_gives_each_record_as_the_data_type_of_its_sensor()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            DatabaseDataSet.tblLocationConfigRow rain = _db.AddSensor(1002, AquaflexDatabaseSensorType.RainGaugeInput1);
            _db.AddReadings(soil, (600, 3150), (610, 3200));
            _db.AddReadings(rain, (1500, 0));

            List<AquaflexData> soilRecords = Database.ListSensorRecords(_db.Profile(soil)).Cast<AquaflexData>().ToList();
            // The rain gauge record is a DepthData, not an AquaflexData, because the profile's
            // data type decides the class.
            DepthData rainRecord = Assert.IsType<DepthData>(Assert.Single(Database.ListSensorRecords(_db.Profile(rain))));

            // Moisture is 31.5 and 32, while Corner below holds the raw 600 and 610, so moisture
            // is not the raw value itself.
            Assert.Equal(new[] { 31.5, 32 }, soilRecords.Select(r => r.Moisture));
            Assert.Equal(new[] { 600.0, 610 }, soilRecords.Select(r => r.Corner));
            // DataTimestamp gives the stored time back as Start, while Timestamp holds it
            // converted to UTC.
            Assert.Equal(new[] { Start, Start.AddHours(1) }, soilRecords.Select(r => r.DataTimestamp));
            Assert.Equal(Start.ToUniversalTime(), soilRecords[0].Timestamp);
            // The raw 1500 of a rain gauge reads back as a depth of 1.5, the inverse of the
            // times-1000 storing tested further down.
            Assert.Equal(1.5, rainRecord.Value);
        }

        [Fact]
        public void ListSensorRecords_keeps_to_the_time_span_and_the_record_limit()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            // Readings are at Start, Start+1h and Start+2h.
            _db.AddReadings(soil, (600, 3000), (610, 3100), (620, 3200));
            SensorProfile profile = _db.Profile(soil);

            // From Start+30m only the +1h and +2h readings remain: 2.
            Assert.Equal(2, Database.ListSensorRecords(profile, Start.AddMinutes(30)).Count);
            // Up to Start+30m only the reading at Start remains.
            Assert.Single(Database.ListSensorRecords(profile, null, Start.AddMinutes(30)));
            Assert.Equal(2, Database.ListSensorRecords(profile, maxRecords: 2).Count);
            using (OleDbConnection connection = AquaflexDatabase.OpenConnection(_db.Path))
            {
                // Both ends are kept: the readings at Start and Start+1h give 600 and 610. In this
                // overload the records come out as VoltageData.
                List<ISensorData> records = Database.ListSensorRecords(connection, profile, soil.LOCATION_ID, 14, 16, Start, Start.AddHours(1));
                Assert.Equal(new[] { 600.0, 610 }, records.Cast<VoltageData>().Select(r => r.Value));
            }
        }

        [Fact]
        public void SumSensorData_and_SumSensorColumn_sum_a_column_over_the_time_span()
        {
            DatabaseDataSet.tblLocationConfigRow rain = _db.AddSensor(1002, AquaflexDatabaseSensorType.RainGaugeInput1);
            // Readings at Start, +1h and +2h: raw 10, 20, 30 with CONNECTION 1, 2, 4.
            _db.AddReadings(rain, (10, 1), (20, 2), (30, 4));
            SensorProfile profile = _db.Profile(rain);

            // All three raw values: 10 + 20 + 30 = 60.
            Assert.Equal(60, Database.SumSensorData(profile));
            // From Start+30m the reading at Start drops out: 20 + 30 = 50.
            Assert.Equal(50, Database.SumSensorData(profile, Start.AddMinutes(30)));
            // Up to Start+90m the +2h reading drops out: CONNECTION 1 + 2 = 3.
            Assert.Equal(3, Database.SumSensorColumn(profile, null, Start.AddMinutes(90), "CONNECTION"));
        }

        [Fact]
        public void GetSensorDataColumn_and_the_timestamps_read_one_column_of_a_sensors_records()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            // Raw values 600, 620, 610 at Start, +1h, +2h; the order of the values differs from
            // the order of the times, so the next check shows what DESC sorts by.
            _db.AddReadings(soil, (600, 0), (620, 0), (610, 0));
            SensorProfile profile = _db.Profile(soil);

            // 620 then 610 is the descending order of the values; descending by time would give
            // 610 then 620.
            Assert.Equal(new[] { 620.0, 610 }, Database.GetSensorDataColumn<double>(profile, "MOISTURE_RAW", orderDir: "DESC", limit: 2));
            // Start+30m to Start+3h takes in the +1h and +2h readings only.
            Assert.Equal(new[] { Start.AddHours(1), Start.AddHours(2) }, Database.GetSensorDataTimestamps(profile, Start.AddMinutes(30), Start.AddHours(3)));
            Assert.Equal(new[] { Start, Start.AddHours(1), Start.AddHours(2) }, Database.GetSensorDataRangeTimestamps(profile));
        }

        [Fact]
        public void GetSensorConfigs_and_GetSensorConfig_find_the_stored_configurations()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            DatabaseDataSet.tblLocationConfigRow rain = _db.AddSensor(1002, AquaflexDatabaseSensorType.RainGaugeInput1);
            DatabaseDataSet.tblLocationConfigRow battery = _db.AddSensor(1003, AquaflexDatabaseSensorType.BatteryVoltage);
            // Two configurations share sensor 1003 and differ only in type.
            DatabaseDataSet.tblLocationConfigRow hydrologger = _db.AddSensor(1003, AquaflexDatabaseSensorType.Hydrologger);

            Assert.Equal(new[] { soil.LOCATION_ID, rain.LOCATION_ID, battery.LOCATION_ID, hydrologger.LOCATION_ID }, Database.GetSensorConfigs().Select(c => c.LOCATION_ID));
            // Filtering by sensor 1002 finds its single configuration.
            Assert.Equal(rain.LOCATION_ID, Assert.Single(Database.GetSensorConfigs(1002)).LOCATION_ID);
            Assert.Equal(rain.LOCATION_ID, Database.GetSensorConfig(1002, AquaflexDatabaseSensorType.RainGaugeInput1).LOCATION_ID);
            // A sensor id with the wrong type gives null.
            Assert.Null(Database.GetSensorConfig(1002, AquaflexDatabaseSensorType.Aquaflex));
            // For sensor 1003 the type picks the hydrologger row over the battery row.
            Assert.Equal(hydrologger.LOCATION_ID, Database.GetSensorConfig(1003, AquaflexDatabaseSensorType.Hydrologger).LOCATION_ID);
            Assert.Equal(soil.LOCATION_ID, Database.GetSensorConfig("Sensor 1001").LOCATION_ID);
        }

        [Fact]
        public void CreateConfigRow_makes_a_new_row_blank_or_for_a_sensor_type_or_profile()
        {
            // A blank row has a negative LOCATION_ID before it is stored, and Type and METER_ID 0.
            DatabaseDataSet.tblLocationConfigRow blank = Database.CreateConfigRow();
            DatabaseDataSet.tblLocationConfigRow hydrologger = Database.CreateConfigRow(AquaflexDatabaseSensorType.Hydrologger);
            DateTime modified = new DateTime(2026, 5, 1);
            // From a profile, Uid gives SENSOR_ID, Name gives LOCATION_NAME and Modified gives
            // DATE_TIME. A DepthData profile tagged "raingaugemanual" gets Type 2 and METER_ID 0.
            DatabaseDataSet.tblLocationConfigRow rain = Database.CreateConfigRow(new SensorProfile
            {
                Name = "Rain",
                Uid = "1002",
                DataType = typeof(DepthData).FullName,
                DataTypeTag = "raingaugemanual",
                Modified = modified
            });
            // With no Modified, DATE_TIME comes from Created. An AquaflexData profile gets Type 1.
            DatabaseDataSet.tblLocationConfigRow unmodified = Database.CreateConfigRow(new SensorProfile { DataType = typeof(AquaflexData).FullName, Created = modified });

            Assert.True(blank.LOCATION_ID < 0);
            Assert.Equal((0, 0), (blank.Type, blank.METER_ID));
            Assert.Equal((14, 15), (hydrologger.Type, hydrologger.METER_ID));
            Assert.Equal((2, 0, 1002, "Rain", modified), (rain.Type, rain.METER_ID, rain.SENSOR_ID, rain.LOCATION_NAME, rain.DATE_TIME));
            Assert.Equal((1, modified), (unmodified.Type, unmodified.DATE_TIME));
        }

        [Fact]
        public void WriteSensorConfig_stores_a_new_configuration_then_a_change_to_it_and_tells_each()
        {
            List<int> told = new List<int>();
            // The handler records each sensor id the database reports as changed.
            Database.OnAquaflexDatabaseSensorConfigChanged += sensorId => told.Add(sensorId);

            DatabaseDataSet.tblLocationConfigRow stored = _db.AddSensor(1001);
            stored.LOCATION_NAME = "Renamed";
            stored.DEPTH = 0.3;
            stored.FILL_LINE_ENABLED_2 = true;
            // The first notice of 1001 comes from AddSensor storing the row, the second from this
            // write of the changed row.
            Database.WriteSensorConfig(stored);

            // A single row after both writes shows the change updated the stored row rather than
            // adding one.
            DatabaseDataSet.tblLocationConfigRow read = Assert.Single(Database.GetSensorConfigs());
            Assert.True(stored.LOCATION_ID > 0);
            Assert.Equal((stored.LOCATION_ID, "Renamed", 0.3, true), (read.LOCATION_ID, read.LOCATION_NAME, read.DEPTH, read.FILL_LINE_ENABLED_2));
            Assert.Equal(new[] { 1001, 1001 }, told);
        }

        [Fact]
        public void WriteSensorConfig_gives_back_the_new_row_of_a_sensor_that_has_another_configuration()
        {
            DatabaseDataSet.tblLocationConfigRow first = _db.AddSensor(1002, AquaflexDatabaseSensorType.RainGaugeInput1);
            DatabaseDataSet.tblLocationConfigRow second = _db.AddSensor(1002, AquaflexDatabaseSensorType.RainGaugeInput2);

            // The row AddSensor gives back for the second configuration has the LOCATION_ID that
            // was stored last, not the first configuration's.
            Assert.Equal(Database.GetSensorConfigs().Last().LOCATION_ID, second.LOCATION_ID);
            Assert.NotEqual(first.LOCATION_ID, second.LOCATION_ID);
            // RainGaugeInput2 is stored with Type 13.
            Assert.Equal(13, second.Type);
        }

        [Fact]
        public void WriteSensorConfig_refuses_a_sensor_id_that_differs_from_the_stored_one()
        {
            DatabaseDataSet.tblLocationConfigRow stored = _db.AddSensor(1001);
            // The row keeps its stored LOCATION_ID but now names another sensor, and the write
            // must refuse that.
            stored.SENSOR_ID = 2002;

            Assert.Throws<Exception>(() => Database.WriteSensorConfig(stored));
            // After the refusal the stored row still holds sensor 1001.
            Assert.Equal(1001, Assert.Single(Database.GetSensorConfigs()).SENSOR_ID);
        }

        [Fact]
        public void GetSensorData_reads_a_sensors_rows_over_all_time_or_a_span()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            _db.AddReadings(soil, (600, 3000), (610, 3100), (620, 3200));

            // GetSensorData selects by sensor id and gives the rows in time order.
            List<DatabaseDataSet.tblLocationDataRow> rows = Database.GetSensorData(1001).ToList();

            Assert.Equal(new[] { 600.0, 610, 620 }, rows.Select(r => r.MOISTURE_RAW));
            Assert.Equal(new short[] { 3000, 3100, 3200 }, rows.Select(r => r.CONNECTION));
            // The span from Start+1h to Start+3h keeps +1h and +2h, so its start is included.
            Assert.Equal(new[] { Start.AddHours(1), Start.AddHours(2) }, Database.GetSensorData(1001, Start.AddHours(1), Start.AddHours(3)).Select(r => r.DATE_TIME));
            Assert.Equal(rows.Select(r => r.DATE_TIME), Database.GetSensorDataTimestamps(1001).Select(r => r.DATE_TIME));
        }

        [Fact]
        public void GetSensorDataAsClass_and_the_last_readings_give_records_as_AquaflexAccessData()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            // Readings 1 to 42 at Start to Start+41h, then a 0 at Start+42h: 43 readings in all.
            _db.AddReadings(soil, Enumerable.Range(1, 42).Select(i => ((double)i, (short)0)).Append((0.0, (short)0)).ToArray());

            List<AquaflexAccessData> span = Database.GetSensorDataAsClass(soil.LOCATION_ID, Start.AddHours(1), Start.AddHours(2)).ToList();
            List<AquaflexAccessData> last40 = Database.GetSensorDataLast40(soil.LOCATION_ID).ToList();
            AquaflexAccessData lastPositive = Database.GetSensorDataLastPositiveReading(soil.LOCATION_ID);
            AquaflexAccessData fromRow = AquaflexAccessData.FromtblLocationDataRow(Database.GetSensorData(1001).First());

            // Both ends of Start+1h to Start+2h are kept: raw 2 and 3.
            Assert.Equal(new double?[] { 2, 3 }, span.Select(r => r.MOISTURE_RAW));
            // The last 40 of 43 readings start at the fourth, raw 4, and stay oldest first.
            Assert.Equal(new double?[] { 4, 5 }, last40.Take(2).Select(r => r.MOISTURE_RAW));
            // The newest reading, the 0 at Start+42h, ends the list of 40.
            Assert.Equal((40, 0), (last40.Count, last40[39].MOISTURE_RAW));
            // The last positive reading skips the trailing 0 and gives raw 42 at Start+41h.
            Assert.Equal((Start.AddHours(41), 42), (lastPositive.DATE_TIME, lastPositive.MOISTURE_RAW));
            // VERSION 4 is not set by the test, so it comes from the AddReadings helper.
            Assert.Equal((soil.LOCATION_ID, 1001, Start, 1.0, (short)4), (fromRow.LOCATION_ID, fromRow.SENSOR_ID.Value, fromRow.DATE_TIME, fromRow.MOISTURE_RAW.Value, fromRow.VERSION.Value));
        }

        [Fact]
        public void Records_with_null_values_are_read_with_those_values_null()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            // The first record has no SENSOR_ID and both have no measurements, so every
            // measurement column is stored as NULL.
            Assert.True(Database.InsertSensorData(new[]
            {
                new AquaflexAccessData { LOCATION_ID = soil.LOCATION_ID, DATE_TIME = Start },
                new AquaflexAccessData { LOCATION_ID = soil.LOCATION_ID, DATE_TIME = Start.AddHours(1), SENSOR_ID = 1001 }
            }));

            List<AquaflexAccessData> span = Database.GetSensorDataAsClass(soil.LOCATION_ID, Start, Start.AddHours(1)).ToList();
            List<AquaflexAccessData> last40 = Database.GetSensorDataLast40(soil.LOCATION_ID).ToList();
            // Only the second record carries sensor id 1001, so selecting by sensor finds just it.
            AquaflexAccessData fromRow = AquaflexAccessData.FromtblLocationDataRow(Assert.Single(Database.GetSensorData(1001)));

            Assert.Equal(new int?[] { null, 1001 }, span.Select(r => r.SENSOR_ID));
            Assert.Equal(2, last40.Count);
            // All five measurement values are null on every record read back.
            Assert.All(span.Concat(last40).Append(fromRow), r => Assert.Equal(new object[5], new object[] { r.MOISTURE_RAW, r.CONDUCTIVITY, r.TEMPERATURE_RAW, r.VERSION, r.CONNECTION }));
            // Both records are listed by profile, including the one with no SENSOR_ID.
            Assert.Equal(2, Database.ListSensorRecords(_db.Profile(soil)).Count);
            // With no raw value stored there is no positive reading, so the result is null.
            Assert.Null(Database.GetSensorDataLastPositiveReading(soil.LOCATION_ID));
        }

        [Fact]
        public void CreateDataRows_and_AddSensorData_store_sensor_data_read_from_the_database_with_its_DATE_TIME()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            // Sensor 1009 is the target that the soil readings are copied to.
            DatabaseDataSet.tblLocationConfigRow copy = _db.AddSensor(1009);
            _db.AddReadings(soil, (600, 3150), (610, 3200));
            List<int> told = new List<int>();
            Database.OnAquaflexDatabaseSensorDataChanged += sensorId => told.Add(sensorId);

            List<ISensorData> records = Database.ListSensorRecords(_db.Profile(soil));
            // The records read from sensor 1001 are turned into rows for 1009's location and
            // stored with their original times.
            Assert.True(Database.AddSensorData(copy, Database.CreateDataRows(copy.LOCATION_ID, _db.Profile(copy), records)));

            List<DatabaseDataSet.tblLocationDataRow> rows = Database.GetSensorData(1009).ToList();
            Assert.Equal(new[] { Start, Start.AddHours(1) }, rows.Select(r => r.DATE_TIME));
            Assert.Equal(new[] { 600.0, 610 }, rows.Select(r => r.MOISTURE_RAW));
            Assert.Equal(new short[] { 3150, 3200 }, rows.Select(r => r.CONNECTION));
            Assert.Equal(new[] { copy.LOCATION_ID, copy.LOCATION_ID }, rows.Select(r => r.LOCATION_ID));
            // Two rows are stored but 1009 is reported once, so the notice is per call, not per
            // row.
            Assert.Equal(new[] { 1009 }, told);
        }

        [Theory]
        [InlineData(AquaflexDatabaseSensorType.RainGaugeInput1, 1500)]
        [InlineData(AquaflexDatabaseSensorType.RaingaugeManual, 1500)]
        [InlineData(AquaflexDatabaseSensorType.Hydrologger, 1.5)]
        public void CreateDataRow_stores_a_rain_gauge_depth_times_1000(AquaflexDatabaseSensorType type, double stored)
        {
            DatabaseDataSet.tblLocationConfigRow config = _db.AddSensor(1002, type);
            DatabaseDataSet.tblLocationDataRow row = Database.CreateDataRow(config.LOCATION_ID);

            Assert.True(AquaflexDatabase.CopyISensorDataToDataRow(_db.Profile(config), new DepthData { Value = 1.5 }, row));
            Assert.Equal((config.LOCATION_ID, stored), (row.LOCATION_ID, row.MOISTURE_RAW));
            // A plain SensorData is not copied, and the copy gives false.
            Assert.False(AquaflexDatabase.CopyISensorDataToDataRow(_db.Profile(config), new SensorData(), row));
        }

        [Fact]
        public void AddSensorData_updates_a_time_already_stored_instead_of_adding_a_row()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            SensorProfile profile = _db.Profile(soil);
            // Builds one data row for the soil location at Start plus the given hour with the
            // given raw value.
            Func<int, double, DatabaseDataSet.tblLocationDataRow> reading = (hour, raw) => Database.CreateDataRows(soil.LOCATION_ID, profile,
                new[] { new AquaflexData { Timestamp = SensorData.ToUtcTimestamp(Start.AddHours(hour)), Corner = raw } }).Single();

            // The three calls use the three AddSensorData overloads: configuration row, location
            // id, and location id with a row list.
            Database.AddSensorData(soil, reading(0, 600));
            Database.AddSensorData(soil.LOCATION_ID, reading(0, 700));
            Database.AddSensorData(soil.LOCATION_ID, new[] { reading(1, 710) });

            // The second write at hour 0 replaced 600 with 700, so only two rows exist.
            Assert.Equal(new[] { 700.0, 710 }, Database.GetSensorData(1001).Select(r => r.MOISTURE_RAW));
        }

        [Fact]
        public void AddSensorData_refuses_a_location_with_no_configuration()
        {
            // Location 99 has no configuration, so storing data there throws.
            Assert.Throws<Exception>(() => Database.AddSensorData(99, Database.CreateDataRow(99)));
        }

        [Fact]
        public void AddSensorData_keeps_the_message_of_a_row_it_could_not_store_and_stores_the_others()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            // This row has only LOCATION_ID and DATE_TIME, and storing it fails.
            DatabaseDataSet.tblLocationDataRow row = Database.CreateDataRow(soil.LOCATION_ID);
            row.DATE_TIME = Start;
            DatabaseDataSet.tblLocationDataRow stored = Database.CreateDataRows(soil.LOCATION_ID, _db.Profile(soil),
                new[] { new AquaflexData { Timestamp = SensorData.ToUtcTimestamp(Start.AddHours(1)), Corner = 600 } }).Single();

            // False reports the failed row, and LastErrorMessage names the sensor's UID.
            Assert.False(Database.AddSensorData(soil, new[] { row, stored }));
            Assert.StartsWith("Data insert error for UID 1001", Database.LastErrorMessage);
            // The good row at Start+1h was stored despite the failure of the other.
            Assert.Equal(Start.AddHours(1), Assert.Single(Database.GetSensorData(1001)).DATE_TIME);
        }

        [Fact]
        public void InsertSensorData_and_DeleteSensorData_add_and_remove_records()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            AquaflexAccessData[] records =
            {
                new AquaflexAccessData { LOCATION_ID = soil.LOCATION_ID, SENSOR_ID = 1001, DATE_TIME = Start, MOISTURE_RAW = 600.5, CONDUCTIVITY = 1.25, TEMPERATURE_RAW = 14, VERSION = 4, CONNECTION = 3000 },
                new AquaflexAccessData { LOCATION_ID = soil.LOCATION_ID, SENSOR_ID = 1001, DATE_TIME = Start.AddHours(1), MOISTURE_RAW = 601, CONDUCTIVITY = 1.5, TEMPERATURE_RAW = 14, VERSION = 4, CONNECTION = 3010 }
            };

            Assert.True(Database.InsertSensorData(records));
            Assert.Equal(new[] { 1.25, 1.5 }, Database.GetSensorData(1001).Select(r => r.CONDUCTIVITY));
            // Deleting the first record leaves only the one at Start+1h.
            Assert.True(Database.DeleteSensorData(records.Take(1)));
            Assert.Equal(Start.AddHours(1), Assert.Single(Database.GetSensorData(1001)).DATE_TIME);
        }

        [Fact]
        public void OpenConnection_opens_the_database_file_named_by_the_connection_string()
        {
            string connectionString = AquaflexDatabase.BuildAquaflexDatabaseConnectionString(_db.Path);

            // The path is quoted in the connection string.
            Assert.Contains("Data Source=\"" + _db.Path + "\"", connectionString);
            Assert.Equal(connectionString, Database.AquaflexDatabaseConnectionString);
            // CreateConnection does not open the connection; OpenConnection below does.
            Assert.Equal(ConnectionState.Closed, AquaflexDatabase.CreateConnection(_db.Path).State);
            using (OleDbConnection connection = AquaflexDatabase.OpenConnection(_db.Path))
            {
                Assert.Equal(ConnectionState.Open, connection.State);
                Assert.Equal(0, Convert.ToInt32(new OleDbCommand("SELECT COUNT(*) FROM tblLocationData", connection).ExecuteScalar()));
            }
        }

        [Fact]
        public void CheckDataTableHasKeys_reads_the_system_table()
        {
            // The test database is expected to report no keys on its data table.
            Assert.False(Database.CheckDataTableHasKeys());
        }
    }
}
