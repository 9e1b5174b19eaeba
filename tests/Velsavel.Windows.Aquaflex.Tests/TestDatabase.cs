/*
 * Each instance builds a new Aquaflex database file in its own temporary folder. It runs the
 * schema script copied next to the test binaries, then opens an AquaflexDatabase on that file. The
 * helpers add a sensor configuration, store readings against it, and read its profile back. Each
 * helper links to the others through the LOCATION_ID and SENSOR_ID of the config row. Dispose
 * deletes the folder with the file in it.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Velsavel.Data.Types;
using Xunit;

namespace Velsavel.Windows.Aquaflex.Tests
{
    /// <summary>
    /// A new Aquaflex database in a temporary folder, laid out by the shipped schema.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// A fixed start time, so reading timestamps and expected results never depend on the
        /// clock.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 3, 2, 8, 0, 0);

        /// <summary>
        /// The folder is created when the field is initialized, which is before the constructor
        /// body sets Path inside it.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("aquaflex");

        public TestDatabase()
        {
            Path = System.IO.Path.Combine(_folder.FullName, "test.mdb");
            string schema = File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "AquaflexDatabase.sql"));
            using (OleDbConnection connection = AquaflexDatabase.OpenConnection(Path))
            {
                // The script is split on semicolons and each statement runs as its own command.
                // Blank pieces, such as the one after the final semicolon, are dropped.
                foreach (string statement in schema.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    new OleDbCommand(statement, connection).ExecuteNonQuery();
            }
            // The database object is created only after the using block has closed the schema
            // connection.
            Database = new AquaflexDatabase(Path);
        }

        public string Path { get; }

        public AquaflexDatabase Database { get; }

        /// <summary>
        /// Returns the row that WriteSensorConfig gives back. AddReadings and Profile use its
        /// LOCATION_ID and SENSOR_ID.
        /// </summary>
        public DatabaseDataSet.tblLocationConfigRow AddSensor(int sensorId, AquaflexDatabaseSensorType type = AquaflexDatabaseSensorType.Aquaflex)
        {
            DatabaseDataSet.tblLocationConfigRow config = Database.CreateConfigRow(type);
            config.SENSOR_ID = sensorId;
            config.LOCATION_NAME = "Sensor " + sensorId;
            return Database.WriteSensorConfig(config);
        }

        /// <summary>
        /// Stores records an hour apart from <see cref="Start"/>, each with its raw moisture and CONNECTION.
        /// </summary>
        public void AddReadings(DatabaseDataSet.tblLocationConfigRow config, params (double Raw, short Connection)[] readings)
        {
            // The index from Select sets the timestamp, so three readings land at Start, one hour
            // later and two hours later. Conductivity, temperature and version are fixed. The test
            // fails unless InsertSensorData returns true.
            Assert.True(Database.InsertSensorData(readings.Select((r, i) => new AquaflexAccessData
            {
                LOCATION_ID = config.LOCATION_ID,
                SENSOR_ID = config.SENSOR_ID,
                DATE_TIME = Start.AddHours(i),
                MOISTURE_RAW = r.Raw,
                CONDUCTIVITY = 2,
                TEMPERATURE_RAW = 15,
                VERSION = 4,
                CONNECTION = r.Connection
            }).ToList()));
        }

        public SensorProfile Profile(DatabaseDataSet.tblLocationConfigRow config)
        {
            // Single throws if no profile, or more than one, has this config's LOCATION_ID.
            return Database.GetSensorProfiles().Single(p => p.ConfigId == config.LOCATION_ID);
        }

        public void Dispose()
        {
            // The delete is recursive, so the database file goes with the folder.
            _folder.Delete(true);
        }
    }
}
