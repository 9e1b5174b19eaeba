using System;
using System.Collections.Generic;
using Velsavel.Data.Enumerations;

namespace Velsavel.Data.Enumerations
{
    /// <summary>
    /// Soil types that an Aquaflex moisture reading can be calibrated for.
    /// </summary>
    public enum AquaflexSoilType
    {
        SANDY_LOAM
    }
}

namespace Velsavel.Data.Types
{
    /// <summary>
    /// A reading of a sensor at one time.
    /// </summary>
    public interface ISensorData
    {
        /// <summary>
        /// The time of the reading in UTC.
        /// </summary>
        DateTime Timestamp { get; }
    }

    /// <summary>
    /// A reading of a sensor of no more specific kind: a value at a time.
    /// </summary>
    public class SensorData : ISensorData
    {
        public int SensorId { get; set; }

        public DateTime Timestamp { get; set; }

        public double Value { get; set; }

        /// <summary>
        /// The time of the reading as the logger keeps it: the local time of <see cref="Timestamp"/>.
        /// </summary>
        public DateTime DataTimestamp
        {
            get { return Timestamp.ToLocalTime(); }
        }

        /// <summary>
        /// Turns a logger's local time into the UTC time that <see cref="Timestamp"/> holds.
        /// </summary>
        public static DateTime ToUtcTimestamp(DateTime localTime)
        {
            return localTime.ToUniversalTime();
        }
    }

    /// <summary>
    /// A reading of an Aquaflex soil moisture sensor.
    /// </summary>
    public class AquaflexData : SensorData
    {
        /// <summary>
        /// Moisture (percent) as a straight line of the raw moisture reading, one per soil type.
        /// </summary>
        private static readonly Dictionary<AquaflexSoilType, (double Slope, double Offset)> MoistureCalibrations =
            new Dictionary<AquaflexSoilType, (double Slope, double Offset)>
            {
                { AquaflexSoilType.SANDY_LOAM, (0.1, -5.0) }
            };

        /// <summary>
        /// Soil moisture in percent.
        /// </summary>
        public double Moisture { get; set; }

        /// <summary>
        /// The raw moisture reading.
        /// </summary>
        public double Corner { get; set; }

        public double Level { get; set; }

        public double Temperature { get; set; }

        /// <summary>
        /// Sets <see cref="Moisture"/> from the raw moisture reading by the calibration of the soil type.
        /// </summary>
        public void CalculateMoisture(AquaflexSoilType soilType)
        {
            var calibration = MoistureCalibrations[soilType];
            Moisture = calibration.Slope * Corner + calibration.Offset;
        }
    }

    public class TemperatureData : SensorData { }

    public class VolumeData : SensorData { }

    public class DigitalActiveTimeData : SensorData { }

    public class DepthData : SensorData { }

    public class VoltageData : SensorData { }

    public class AnalogData : SensorData { }

    public class DigitalStateData : SensorData { }

    /// <summary>
    /// Describes a sensor of a data source: its name, its configuration and the type of its data.
    /// </summary>
    public class SensorProfile
    {
        public int Id { get; set; }

        public int ConfigId { get; set; }

        public string ConfigType { get; set; }

        public string Name { get; set; }

        public DateTime? Modified { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// The full name of the sensor's data type, such as Velsavel.Data.Types.AquaflexData.
        /// </summary>
        public string DataType { get; set; }

        public string DataTypeTag { get; set; }

        public string Type { get; set; }

        public string Uid { get; set; }

        public string TypeOfSensor { get; set; }

        /// <summary>
        /// The type named by <see cref="DataType"/>.
        /// </summary>
        public Type GetDataType()
        {
            return System.Type.GetType(DataType);
        }
    }

    /// <summary>
    /// Where sensor data comes from.
    /// </summary>
    public class SensorSource { }
}
