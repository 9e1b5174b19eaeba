// Lays out an Aquaflex database (when the file does not exist yet), stores an Aquaflex sensor and a rain
// gauge with a few readings each, and reads them back through AquaflexDatabase and AquaflexDatabaseManager.
// Usage: dotnet run --project examples/AquaflexExample [database file]
using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Velsavel.Data.Types;
using Velsavel.Windows.Aquaflex;

// Without an argument the database is aquaflex.mdb in the working directory, made absolute before
// it is handed to AquaflexDatabase and AquaflexDatabaseManager.
string path = Path.GetFullPath(args.Length > 0 ? args[0] : "aquaflex.mdb");
// The schema script, read from the program's own directory, runs only when the file is new; an
// existing file is used as it is.
if (!File.Exists(path))
{
    string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AquaflexDatabase.sql"));
    using (OleDbConnection connection = AquaflexDatabase.OpenConnection(path))
    {
        // Pieces that are empty or only whitespace, such as the one after the script's last ';',
        // are dropped, and each remaining statement runs as its own command.
        foreach (string statement in schema.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            new OleDbCommand(statement, connection).ExecuteNonQuery();
    }
}

AquaflexDatabase database = new AquaflexDatabase(path);
DateTime start = DateTime.Today.AddDays(-1);
// For i = 0, 1 and 2 the soil readings are 31.5, 32.5 and 33.5 percent moisture, with raw readings
// 650, 651 and 652.
Store(1001, AquaflexDatabaseSensorType.Aquaflex, "Paddock 1 soil", i => new AquaflexData { Moisture = 31.5 + i, Corner = 650 + i, Level = 1.2, Temperature = 14 });
// The rain gauge's depths are 0, 0.2 and 0.4.
Store(1002, AquaflexDatabaseSensorType.RainGaugeInput1, "Paddock 1 rain", i => new DepthData { Value = 0.2 * i });

foreach (SensorProfile profile in database.GetSensorProfiles())
{
    Console.WriteLine("{0} ({1}, {2})", profile.Name, profile.Uid, profile.DataType);
    // Soil readings print their moisture and other readings print Value. Times print in local time
    // through DataTimestamp.
    foreach (SensorData record in database.ListSensorRecords(profile).Cast<SensorData>())
        Console.WriteLine("  {0:yyyy-MM-dd HH:mm}  {1}", record.DataTimestamp, record is AquaflexData soil ? soil.Moisture + " %" : record.Value.ToString());
}

Console.WriteLine("tblLocationData through mdbtools:");
using (AquaflexDatabaseConnection mdb = new AquaflexDatabaseManager(path).OpenConnection())
{
    foreach (tblLocationData row in mdb.Select<tblLocationData>())
        Console.WriteLine("  {0:yyyy-MM-dd HH:mm}  location {1}  raw {2}  connection {3}", row.DATE_TIME, row.LOCATION_ID, row.MOISTURE_RAW, row.CONNECTION);
}

// Stores the sensor's configuration and three hourly readings from the day before.
void Store(int sensorId, AquaflexDatabaseSensorType type, string name, Func<int, SensorData> reading)
{
    // A configuration already stored for this sensor id and type is reused; otherwise a new row
    // for the type is made and filled in.
    DatabaseDataSet.tblLocationConfigRow config = database.GetSensorConfig(sensorId, type) ?? database.CreateConfigRow(type);
    config.SENSOR_ID = sensorId;
    config.LOCATION_NAME = name;
    // From here on the returned row is used, because its LOCATION_ID is the key for both the
    // profile lookup and the data rows.
    config = database.WriteSensorConfig(config);
    // First throws if no profile has this configuration's id.
    SensorProfile profile = database.GetSensorProfiles().First(p => p.ConfigId == config.LOCATION_ID);
    var readings = Enumerable.Range(0, 3).Select(i =>
    {
        SensorData data = reading(i);
        // With start at local midnight yesterday, i = 2 gives 02:00 local time, which is kept as
        // its UTC equivalent.
        data.Timestamp = SensorData.ToUtcTimestamp(start.AddHours(i));
        return (ISensorData)data;
    });
    database.AddSensorData(config, database.CreateDataRows(config.LOCATION_ID, profile, readings));
}

/// <summary>A row of tblLocationData, read by AquaflexDatabaseManager.</summary>
class tblLocationData
{
    public DateTime? DATE_TIME { get; set; }
    public int? LOCATION_ID { get; set; }
    public int? SENSOR_ID { get; set; }
    public double? MOISTURE_RAW { get; set; }
    public double? CONDUCTIVITY { get; set; }
    public double? TEMPERATURE_RAW { get; set; }
    public short? VERSION { get; set; }
    public short? CONNECTION { get; set; }
}
