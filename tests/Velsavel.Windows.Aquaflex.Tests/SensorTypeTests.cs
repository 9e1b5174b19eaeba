/*
 * Unit checks for the Aquaflex mapping helpers, which need no database. One group turns an
 * AquaflexAccessData record into sensor data and checks the data type, sensor id and value it
 * gets. The others check how station numbers, types and meter ids build sensor ids and uids, and
 * the mappings between database sensor types, station channel types, data types and their tags.
 * The only shared item is TestDatabase.Start, used as a record timestamp.
 */
using System;
using Velsavel.Data.Types;
using Xunit;

namespace Velsavel.Windows.Aquaflex.Tests
{
    /// <summary>
    /// The mappings between sensor types, ids and data types, and the data that a record becomes.
    /// </summary>
    public class SensorTypeTests
    {
        /// <summary>
        /// Every case uses a raw reading of 1500. The depth cases expect 1.5, so the raw value is
        /// scaled down by 1000. The other cases expect the raw 1500 unchanged. With type 14, the
        /// meter id picks the data type: 15 and 17 give depth, 16 voltage, and 0 analog.
        /// </summary>
        [Theory]
        [InlineData(2, 0, typeof(DepthData), 1.5)]
        [InlineData(12, 0, typeof(DepthData), 1.5)]
        [InlineData(22, 0, typeof(DepthData), 1.5)]
        [InlineData(23, 0, typeof(DepthData), 1.5)]
        [InlineData(14, 15, typeof(DepthData), 1.5)]
        [InlineData(14, 17, typeof(DepthData), 1500)]
        [InlineData(14, 16, typeof(VoltageData), 1500)]
        [InlineData(14, 0, typeof(AnalogData), 1500)]
        [InlineData(4, 0, typeof(TemperatureData), 1500)]
        [InlineData(9, 0, typeof(TemperatureData), 1500)]
        [InlineData(5, 0, typeof(VolumeData), 1500)]
        [InlineData(19, 0, typeof(VolumeData), 1500)]
        [InlineData(7, 0, typeof(DigitalActiveTimeData), 1500)]
        [InlineData(11, 0, typeof(DigitalActiveTimeData), 1500)]
        [InlineData(21, 0, typeof(DigitalActiveTimeData), 1500)]
        public void ToSensorData_picks_the_data_type_by_sensor_type_and_meter(int type, int meterId, Type dataType, double value)
        {
            // The last argument, 7, is the sensor id, and the record keeps it whatever the type.
            ISensorData data = new AquaflexAccessData { DATE_TIME = TestDatabase.Start, MOISTURE_RAW = 1500 }.ToSensorData(type, meterId, 7);

            // IsType needs an exact type match, so a subclass of the expected type fails.
            Assert.IsType(dataType, data);
            // Comparing one tuple checks the sensor id and the value together and reports both in
            // a failure.
            Assert.Equal((7, value), (((SensorData)data).SensorId, ((SensorData)data).Value));
        }

        [Fact]
        public void ToSensorData_gives_nothing_for_a_sensor_type_it_does_not_know()
        {
            // Type 3 has no data mapping, so ToSensorData returns null rather than throwing.
            Assert.Null(new AquaflexAccessData { MOISTURE_RAW = 1500 }.ToSensorData(3, 0, 7));
        }

        /// <summary>
        /// Both cases share a raw reading of 650. A CONNECTION of 3150 gives a stored moisture of
        /// 31.5, which is CONNECTION divided by 100. A CONNECTION of 0 makes the code calculate
        /// moisture from the raw reading, which gives 60.
        /// </summary>
        [Theory]
        [InlineData(3150, 31.5)]
        [InlineData(0, 60)]
        public void ToSensorData_takes_the_stored_moisture_or_calculates_it_from_the_raw_reading_when_0(short connection, double moisture)
        {
            AquaflexData data = (AquaflexData)new AquaflexAccessData { MOISTURE_RAW = 650, CONNECTION = connection }.ToSensorData(1, 0, 7);

            // The comparison is to 9 decimal places, so a calculated value need not match exactly.
            Assert.Equal(moisture, data.Moisture, 9);
        }

        [Fact]
        public void Sensor_ids_and_uids_are_made_from_their_parts()
        {
            // The station number and type are joined as digits: 12 and 34 give 1234.
            Assert.Equal(1234, AquaflexDatabase.SensorIdFromStationNumberAndType(12, 34));
            // The station is padded to six digits, then the two-digit type and the meter id
            // follow: 42, 14 and 15 give 0000421415.
            Assert.Equal("0000421415", AquaflexDatabase.ConstructSensorUid(42, 14, 15));
            // When the meter id is 0 it is left off, and the type is padded to two digits as 01.
            Assert.Equal("00004201", AquaflexDatabase.ConstructSensorUid(42, 1, 0));
        }

        [Theory]
        [InlineData(14, 15, AquaflexDatabaseSensorType.Hydrologger)]
        [InlineData(12, 0, AquaflexDatabaseSensorType.RainGaugeInput1)]
        public void A_type_and_meter_id_map_to_a_sensor_type_and_back(int type, int meterId, AquaflexDatabaseSensorType sensorType)
        {
            // The reverse mapping must give back exactly the type and meter id that the forward
            // mapping starts from.
            AquaflexDatabase.GetAquaflexDatabaseSensorTypeAndMeterId(sensorType, out int typeBack, out int meterIdBack);

            Assert.Equal(sensorType, AquaflexDatabase.GetAquaflexDatabaseSensorType(type, meterId));
            Assert.Equal((type, meterId), (typeBack, meterIdBack));
        }

        /// <summary>
        /// Any channel type without a mapping, such as 99, falls back to Other.
        /// </summary>
        [Theory]
        [InlineData(3, AquaflexDatabaseSensorType.Aquaflex)]
        [InlineData(10, AquaflexDatabaseSensorType.FlowMeterInput1)]
        [InlineData(13, AquaflexDatabaseSensorType.Hydrologger)]
        [InlineData(22, AquaflexDatabaseSensorType.AirForce)]
        [InlineData(99, AquaflexDatabaseSensorType.Other)]
        public void Station_channel_types_map_to_sensor_types(int channelType, AquaflexDatabaseSensorType sensorType)
        {
            Assert.Equal(sensorType, AquaflexDatabase.AquaflexDatabaseSensorTypeFromStationChannelType(channelType));
        }

        /// <summary>
        /// Types in the same family can have different tags. Some types have no tag, and SonTekFlow
        /// maps only to the base SensorData.
        /// </summary>
        [Theory]
        [InlineData(AquaflexDatabaseSensorType.RaingaugeManual, typeof(DepthData), "raingaugemanual")]
        [InlineData(AquaflexDatabaseSensorType.RainGaugeInput2, typeof(DepthData), "raingauge")]
        [InlineData(AquaflexDatabaseSensorType.Hydrologger, typeof(DepthData), "")]
        [InlineData(AquaflexDatabaseSensorType.StateInput3, typeof(DigitalStateData), "")]
        [InlineData(AquaflexDatabaseSensorType.SonTekFlow, typeof(SensorData), "")]
        public void Sensor_types_map_to_a_data_type_and_tag(AquaflexDatabaseSensorType sensorType, Type dataType, string tag)
        {
            Assert.Equal(dataType, AquaflexDatabase.AquaflexDbSensorTypeToDataType(sensorType, out string dataTypeTag));
            Assert.Equal(tag, dataTypeTag);
        }

        /// <summary>
        /// The tag chooses among the types that share a data type. Depth data with no tag maps to
        /// Other, and so does the base SensorData.
        /// </summary>
        [Theory]
        [InlineData(typeof(AquaflexData), "", AquaflexDatabaseSensorType.Aquaflex)]
        [InlineData(typeof(DepthData), "welldepth", AquaflexDatabaseSensorType.Hydrologger)]
        [InlineData(typeof(DepthData), "raingauge3", AquaflexDatabaseSensorType.RainGaugeInput3)]
        [InlineData(typeof(DepthData), "", AquaflexDatabaseSensorType.Other)]
        [InlineData(typeof(VolumeData), "flowmeter2", AquaflexDatabaseSensorType.FlowMeterInput2)]
        [InlineData(typeof(SensorData), "", AquaflexDatabaseSensorType.Other)]
        public void Data_types_and_tags_map_to_a_sensor_type(Type dataType, string tag, AquaflexDatabaseSensorType sensorType)
        {
            Assert.Equal(sensorType, AquaflexDatabase.SensorDataTypeTypeAquaflexType(dataType, tag));
        }
    }
}
