/*
 * Turns one stored reading row into a typed sensor-data object. FromReader or
 * FromtblLocationDataRow copies the columns into nullable properties, and the instance
 * ToSensorData then picks the output class from a numeric type code, with code 14 further split by
 * meter id. The static ToSensorData runs the reader path and the mapping in one call. Every code
 * except 1 takes its single value from MOISTURE_RAW. A trace listener that discards all writes
 * sits alongside.
 */
using System;
using System.Data.OleDb;
using Velsavel.Data.Types;
using Velsavel.Data.Enumerations;

namespace Velsavel.Windows.Aquaflex
{
public class AquaflexAccessData
{
        public DateTime DATE_TIME { get; set; }
        public int LOCATION_ID{ get; set; }
        public int? SENSOR_ID{ get; set; }
        public double? MOISTURE_RAW { get; set; }
        public double? CONDUCTIVITY { get; set; }
        public double? TEMPERATURE_RAW { get; set; }
        public short? VERSION{ get; set; }
        public short? CONNECTION{ get; set; }
        /// <summary>
        /// Any null column is read as 0, and the result's SensorId is always profileId, never
        /// SENSOR_ID or LOCATION_ID. Codes with no case, such as 3 or anything above 23, reach the
        /// default and give null, so callers must handle a null result. meterid is looked at only
        /// when type is 14.
        /// </summary>
        public ISensorData ToSensorData(int type, int meterid, int profileId)
        {
            // Converted once here and shared by every branch below.
            var timestamp = SensorData.ToUtcTimestamp(this.DATE_TIME);

            switch (type)
            {
                // Aquaflex Single
                case 1:
                    var aq = new AquaflexData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Moisture = (CONNECTION ?? 0) / 100.00,
                        Corner = MOISTURE_RAW ?? 0,
                        Level = CONDUCTIVITY ?? 0,
                        Temperature = TEMPERATURE_RAW ?? 0
                    };

                    // A zero moisture, whether CONNECTION was null or truly 0, makes the object
                    // work moisture out itself with the sandy loam soil type, so a real reading of
                    // exactly 0 is replaced too.
                    if (aq.Moisture == 0)
                        aq.CalculateMoisture(AquaflexSoilType.SANDY_LOAM);

                    return aq;

                    // Temperature Radionics
                case 4:
                    return new TemperatureData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = MOISTURE_RAW ?? 0
                    };

                    // Volume In
                case 5:
                case 6:

                    return new VolumeData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = MOISTURE_RAW ?? 0
                    };

                    // Analog In
                case 7:
                case 8:

                    return new DigitalActiveTimeData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = MOISTURE_RAW ?? 0
                    };

                    // Temperature AW
                case 9:

                    return new TemperatureData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = MOISTURE_RAW ?? 0
                    };

                    // Analog Out / DDD
                case 10:
                case 11:

                    return new DigitalActiveTimeData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = MOISTURE_RAW ?? 0
                    };



                    // Jemon 4 Electrode
                case 2:
                    return new DepthData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,

                        Value = (MOISTURE_RAW ?? 0) / 1000.00
                    };


                    // External sensors
                case 12:
                case 13:
                case 22:
                case 23:

                    return new DepthData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = (MOISTURE_RAW ?? 0) / 1000.00
                    };

                case 14:

                    // Meter 15 gives depth scaled by 1000, 16 gives voltage and 17 gives depth
                    // both unscaled, and any other meter id falls back to AnalogData with the raw
                    // value.
                    switch (meterid)
                    {
                        // Meter 3: used as transformer. Gets converted to correct type
                        // downstream.
                        case 15:
                            return new DepthData
                            {
                                SensorId = profileId,
                                Timestamp = timestamp,
                                Value = (MOISTURE_RAW ?? 0) / 1000.00
                            };

                        // Meter 4: Radionics digital input (rain)
                        case 16:
                            return new VoltageData
                            {
                                SensorId = profileId,
                                Timestamp = timestamp,
                                Value = MOISTURE_RAW ?? 0
                            };

                        // Meter 5: temperature
                        case 17:
                            // Unlike meter 15 there is no division here, so 1250 stays 1250.
                            return new DepthData
                            {
                                SensorId = profileId,
                                Timestamp = timestamp,
                                Value = MOISTURE_RAW ?? 0
                            };

                        default:
                            return new AnalogData
                            {
                                SensorId = profileId,
                                Timestamp = timestamp,
                                Value = MOISTURE_RAW ?? 0
                            };
                    }

                    // Volume in
                case 18:
                case 19:

                    return new VolumeData
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = MOISTURE_RAW ?? 0
                    };



                    // Analog in
                case 20:
                case 21:

                    return new DigitalActiveTimeData()
                    {
                        SensorId = profileId,
                        Timestamp = timestamp,
                        Value = MOISTURE_RAW ?? 0
                    };
                default:break;
            }

           
            // Reached only for type codes without a case above.
            return null;
        }

        public static ISensorData ToSensorData(OleDbDataReader reader, int type, int meterid, int profileId)
        {
            // The reader must already be positioned on a row, and any cast failure in FromReader
            // surfaces here before mapping starts.
            return FromReader(reader).ToSensorData(type, meterid, profileId);
        }

        public static AquaflexAccessData FromReader(OleDbDataReader reader)
        {
            // LOCATION_ID and DATE_TIME are hard casts, so DBNull or a differently typed value
            // there throws InvalidCastException. The other columns use as, so DBNull or a column
            // of another type, such as single instead of double, quietly becomes null. VERSION is
            // looked up only when the reader has more than seven columns, so a seven-column query
            // leaves it null instead of failing the name lookup.
            var d = new AquaflexAccessData()
            {
                LOCATION_ID = (int)reader["LOCATION_ID"],
                DATE_TIME = (DateTime)reader["DATE_TIME"],
                SENSOR_ID = reader["SENSOR_ID"] as int?,
                MOISTURE_RAW = reader["MOISTURE_RAW"] as double?,
                CONDUCTIVITY = reader["CONDUCTIVITY"] as double?,
                TEMPERATURE_RAW = reader["TEMPERATURE_RAW"] as double?,
                CONNECTION = reader["CONNECTION"] as short?,
                VERSION = (reader.FieldCount > 7 ? reader["VERSION"] : null) as short?
            };

            return d;
        }



        /// <summary>
        /// Each nullable column is checked with IsNull before its typed property is read, since a
        /// typed dataset getter throws on DBNull. LOCATION_ID and DATE_TIME are read unchecked, and
        /// VERSION is always read here, with no column-count check as in FromReader.
        /// </summary>
        public static AquaflexAccessData FromtblLocationDataRow(DatabaseDataSet.tblLocationDataRow Row)
        {
            var d = new AquaflexAccessData()
            {
                LOCATION_ID = Row.LOCATION_ID,
                SENSOR_ID = Row.IsNull("SENSOR_ID") ? null : Row.SENSOR_ID,
                DATE_TIME = Row.DATE_TIME,

                VERSION = Row.IsNull("VERSION") ? null : Row.VERSION,
                MOISTURE_RAW = Row.IsNull("MOISTURE_RAW") ? null : Row.MOISTURE_RAW,
                TEMPERATURE_RAW = Row.IsNull("TEMPERATURE_RAW") ? null : Row.TEMPERATURE_RAW,
                CONDUCTIVITY = Row.IsNull("CONDUCTIVITY") ? null : Row.CONDUCTIVITY,
                CONNECTION = Row.IsNull("CONNECTION") ? null : Row.CONNECTION
            };

            return d;
        }
}   

    

/// <summary>
    /// Used to 'hide' nasty tracing messages that cannot be suppressed via routine method calls
    /// Search for the issue raised on Codeproject: search for the 'default.aspx' initialisation performed by the NETMDBDataAdapater...argh
    /// </summary>
    public class AquaflexDatabaseDefaultTrace : System.Diagnostics.TraceListener
    {
        /// <summary>
        /// Both abstract writes of TraceListener are overridden with empty bodies, so anything sent
        /// to a listener of this type is dropped.
        /// </summary>
        public override void Write(string message)
        {
        
        }

        public override void WriteLine(string message)
        {
          
        }
    }
}
