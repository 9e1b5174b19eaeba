/*
 * Tests of reading an Access database through AquaflexDatabaseManager and the
 * AquaflexDatabaseConnection it opens. Each test builds its own TestDatabase and fills it through
 * the TestDatabase helpers or plain OleDb commands. It then opens a manager connection and checks
 * the listed tables, the .NET types of their columns, and rows read into the classes declared at
 * the end of this file. Filters are given as lambdas over those classes, and the tests check which
 * rows they let through.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using Xunit;
using static Velsavel.Windows.Aquaflex.Tests.TestDatabase;

namespace Velsavel.Windows.Aquaflex.Tests
{
    public sealed class AquaflexDatabaseManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test starts with its own
        /// empty database, and Dispose removes it afterwards.
        /// </summary>
        private readonly TestDatabase _db = new TestDatabase();

        public void Dispose() => _db.Dispose();

        [Fact]
        public void OpenConnection_lists_the_tables_and_their_typed_columns()
        {
            AquaflexDatabaseManager manager = new AquaflexDatabaseManager(_db.Path);

            using (AquaflexDatabaseConnection connection = manager.OpenConnection())
            {
                // The provider name shows the manager reads the file through the mdbtools-style
                // reader, which gives every value as text that the manager must convert.
                Assert.Equal("MdbTools", manager.ProviderName);
                // Tables come back ordered by name, so the config table comes before the data
                // table.
                Assert.Equal(new[] { "tblLocationConfig", "tblLocationData" }, connection.Tables.Select(t => t.Name));
                // The eight expected types match, one for one, the property types of
                // tblLocationData below with the nullability taken off.
                Assert.Equal(new[] { typeof(DateTime), typeof(int), typeof(int), typeof(double), typeof(double), typeof(double), typeof(short), typeof(short) },
                    connection.Tables.Last().Columns.Select(c => c.SystemType));
                Assert.Equal(typeof(bool), connection.Tables.First().Columns.Last().SystemType);
            }
        }

        [Fact]
        public void Select_Limit_FirstOrDefault_and_Count_read_the_rows_into_the_callers_class()
        {
            DatabaseDataSet.tblLocationConfigRow soil = _db.AddSensor(1001);
            DatabaseDataSet.tblLocationConfigRow rain = _db.AddSensor(1002, AquaflexDatabaseSensorType.RainGaugeInput1);
            _db.AddReadings(soil, (600, 3150), (610, 3200));
            _db.AddReadings(rain, (1500, 0));

            using (AquaflexDatabaseConnection connection = new AquaflexDatabaseManager(_db.Path).OpenConnection())
            {
                // With no filter, all three readings come back, in the order they were added: the
                // two soil readings and then the rain reading.
                List<tblLocationData> all = connection.Select<tblLocationData>();
                tblLocationData rainRow = Assert.Single(connection.Select<tblLocationData>(q => q.SENSOR_ID == 1002));

                Assert.Equal(new double?[] { 600, 610, 1500 }, all.Select(r => r.MOISTURE_RAW));
                // Each AddReadings call starts at Start and steps one hour per reading, so the
                // rain reading is also at Start.
                Assert.Equal(new DateTime?[] { Start, Start.AddHours(1), Start }, all.Select(r => r.DATE_TIME));
                // The second item of each reading tuple lands in CONNECTION; the first lands in
                // MOISTURE_RAW.
                Assert.Equal(new short?[] { 3150, 3200, 0 }, all.Select(r => r.CONNECTION));
                // CONDUCTIVITY 2 and TEMPERATURE_RAW 15 are not given by the test, so they come
                // from the AddReadings helper.
                Assert.Equal((rain.LOCATION_ID, 1500, 2, 15, Start), (rainRow.LOCATION_ID.Value, rainRow.MOISTURE_RAW.Value, rainRow.CONDUCTIVITY.Value, rainRow.TEMPERATURE_RAW.Value, rainRow.DATE_TIME.Value));
                // Two soil rows match the filter, and the limit of 1 keeps one of them.
                Assert.Single(connection.Limit<tblLocationData>(q => q.SENSOR_ID == 1001, 1));
                // Only the 610 soil reading is above 605, so it is the first match.
                Assert.Equal(610, connection.FirstOrDefault<tblLocationData>(q => q.MOISTURE_RAW > 605 && q.SENSOR_ID == 1001).MOISTURE_RAW);
                // The same filter with the constant on the left of == must give the same row, so
                // both operand orders of a comparison are expected to work.
                Assert.Equal(610, connection.FirstOrDefault<tblLocationData>(q => q.MOISTURE_RAW > 605 && 1001 == q.SENSOR_ID).MOISTURE_RAW);
                // No row has sensor 5, so FirstOrDefault gives null rather than throwing.
                Assert.Null(connection.FirstOrDefault<tblLocationData>(q => q.SENSOR_ID == 5));
                Assert.Equal(3, connection.Count<tblLocationData>());
            }
        }

        [Fact]
        public void Select_reads_OLE_object_and_replication_id_columns()
        {
            Guid uid = Guid.NewGuid();
            using (OleDbConnection connection = AquaflexDatabase.OpenConnection(_db.Path))
            {
                // The table is made through OleDb with a LONGBINARY and a GUID column so the
                // manager meets the OLE object and replication id types.
                new OleDbCommand("CREATE TABLE tblPicture (PICTURE LONGBINARY, UID GUID)", connection).ExecuteNonQuery();
                // The GUID is written in braces and upper case, as the "B" format gives it. The
                // second row is all NULL, which the reader hands over as empty text.
                new OleDbCommand("INSERT INTO tblPicture VALUES (X'01FF', '" + uid.ToString("B").ToUpperInvariant() + "'), (NULL, NULL)", connection).ExecuteNonQuery();
            }

            using (AquaflexDatabaseConnection connection = new AquaflexDatabaseManager(_db.Path).OpenConnection())
            {
                List<tblPicture> rows = connection.Select<tblPicture>();

                // The two bytes come back as written. The NULL picture becomes an empty array, not
                // null.
                Assert.Equal(new[] { new byte[] { 1, 255 }, new byte[0] }, rows.Select(r => r.PICTURE));
                // The NULL replication id becomes null, while the braced text is parsed back into
                // the same Guid.
                Assert.Equal(new Guid?[] { uid, null }, rows.Select(r => r.UID));
            }
        }

        /// <summary>
        /// A caller's class for the rows of a table with an OLE object and a replication id.
        /// </summary>
        public class tblPicture
        {
            /// <summary>
            /// Property names equal the column names; the test expects each property to be filled
            /// from the column of that name.
            /// </summary>
            public byte[] PICTURE { get; set; }
            public Guid? UID { get; set; }
        }

        /// <summary>
        /// A caller's class for the rows of tblLocationData.
        /// </summary>
        public class tblLocationData
        {
            /// <summary>
            /// Every property is nullable, so a NULL in any column can be held.
            /// </summary>
            public DateTime? DATE_TIME { get; set; }
            public int? LOCATION_ID { get; set; }
            public int? SENSOR_ID { get; set; }
            public double? MOISTURE_RAW { get; set; }
            public double? CONDUCTIVITY { get; set; }
            public double? TEMPERATURE_RAW { get; set; }
            public short? VERSION { get; set; }
            public short? CONNECTION { get; set; }
        }
    }
}
