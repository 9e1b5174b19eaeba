using System.ComponentModel;

namespace Velsavel.Windows.Aquaflex
{
    /// <summary>
    /// Proivdes IDs for the supported Aquaflex sensors. Used to identify what 
    /// is present in any processed Aquaflex record.
    /// </summary>
    public enum AquaflexDatabaseSensorType
    {
        #region Values
        /// <summary>
        /// Maps to <c>Aquaflex</c>
        /// </summary>
        [Description("Aquaflex")]  Aquaflex                      = 1,
        /// <summary>
        /// Maps to <c>Raingauge Manual</c>
        /// </summary>
        [Description("Raingauge")] RaingaugeManual               = 2,
        /// <summary>
        /// Maps to <c>Air Temperature</c>
        /// </summary>
        [Description("Air Temperature")] AirTemperture           = 4,
        /// <summary>
        /// Maps to <c>FlowMeter Input 1</c>
        /// </summary>
        [Description("Volume 1")] FlowMeterInput1               = 5,
        /// <summary>
        /// Maps to <c>FlowMeter Input 2</c>
        /// </summary>
        [Description("Volume 2")] FlowMeterInput2               = 6,
        /// <summary>
        /// Maps to <c>ActiveTime Input 1</c>
        /// </summary>
        [Description("Active Time 1")] ActiveTimeInput1            = 7,
        /// <summary>
        /// Maps to <c>ActiveTime Input 2</c>
        /// </summary>
        [Description("Active Time 2")] ActiveTimeInput2            = 8,
        /// <summary>
        /// Maps to <c>Air Temperature</c> but immediate.
        /// </summary>
        [Description("Air Temperature")] AirTempertureImmediate    = 9,
        /// <summary>
        /// Maps to <c>ActiveTime Input 1 Immediate</c>
        /// </summary>
        [Description("State 1")] ActiveTimeInput1Immediate = 10,
        /// <summary>
        /// Maps to <c>ActiveTime Input 2 Immediate</c>
        /// </summary>
        [Description("State 2")] ActiveTimeInput2Immediate = 11,
        /// <summary>
        /// Maps to <c>RainGauge Input 1</c>
        /// </summary>
        [Description("Raingauge")] RainGaugeInput1              = 12,
        /// <summary>
        /// Maps to <c>RainGauge Input 2</c>
        /// </summary>
        [Description("Raingauge")] RainGaugeInput2              = 13,

        /// <summary>
        /// Maps to <c>Analog</c>
        /// </summary>
        [Description("Analog")] Analog  = 14,

        #region PT-12
        /// <summary>
        /// Maps to <c>1415</c> hydrologger sensor typr
        /// </summary>
        [Description("HydroLogger")]  Hydrologger               = 1415, 
        /// <summary>
        /// Maps to <c>1416</c> hydrologger sensor type
        /// </summary>
        [Description("Battery Voltage")] BatteryVoltage         = 1416,
        /// <summary>
        /// Maps to <c>1417</c> hydrologger sensor type
        /// </summary>
        [Description("PT-12")] PT12                             = 1417,
        /// <summary>
        /// Maps to <c>1418</c> hydrologger sensor type
        /// </summary>
        [Description("SonTek Flow")] SonTekFlow                 = 1418,
        /// <summary>
        /// Maps to <c>1419</c> hydrologger sensor type
        /// </summary>
        [Description("SonTek Stage")] SonTekStage               = 1419,
        /// <summary>
        /// Maps to <c>1420</c> hydrologger sensor type
        /// </summary>
        [Description("SonTek Velocity")] SonTekVelocity         = 1420,
        /// <summary>
        /// Maps to <c>1421</c> hydrologger sensor type
        /// </summary>
        [Description("Air Force")] AirForce                     = 1421,
        #endregion PT-12

        /// <summary>
        /// Maps to <c>FlowMeter Input 3</c>
        /// </summary>
        [Description("Pulse 3")] FlowMeterInput3                = 18,
        /// <summary>
        /// Maps to <c>FlowMeter Input 4</c>
        /// </summary>
        [Description("Pulse 4")] FlowMeterInput4                = 19,
        /// <summary>
        /// Maps to <c>ActiveTime Input 3</c>
        /// </summary>
        [Description("Active Time 3")] ActiveTimeInput3            = 20,
        /// <summary>
        /// Maps to <c>ActiveTime Input 4</c>
        /// </summary>
        [Description("Active Time 4")] ActiveTimeInput4            = 21,
        /// <summary>
        /// Maps to <c>RainGauge Input 3</c>
        /// </summary>
        [Description("Raingauge")] RainGaugeInput3              = 22,
        /// <summary>
        /// Maps to <c>RainGauge Input 4</c>
        /// </summary>
        [Description("Raingauge")] RainGaugeInput4              = 23,

        /// <summary>
        /// These four inputs share the Description "State", so that text alone cannot tell the
        /// inputs apart and a reverse lookup by Description would match several members. Only the
        /// numbers 24 to 27 identify them. The immediate variants 10 and 11 use "State 1" and
        /// "State 2" instead. Each member has an explicit value because these numbers identify the
        /// sensor in processed records, so renumbering changes what existing records map to.
        /// </summary>
        [Description( "State" )] StateInput1 = 24,
        [Description( "State" )] StateInput2 = 25,
        [Description( "State" )] StateInput3 = 26,
        [Description( "State" )] StateInput4 = 27,

        /// <summary>
        /// Maps to <c>System Temperature</c>
        /// </summary>
        [Description("System Temperature")] SystemTemperature   = 29,

        /// <summary>
        /// Maps to <c>Alarm Input 1</c>
        /// </summary>
        [Description( "Alarm" )] AlarmInput1 = 30,
        /// <summary>
        /// Maps to <c>Alarm Input 2</c>
        /// </summary>
        [Description( "Alarm" )] AlarmInput2 = 31,
        /// <summary>
        /// Maps to <c>Alarm Input 3</c>
        /// </summary>
        [Description( "Alarm" )] AlarmInput3 = 32,
        /// <summary>
        /// Maps to <c>Alarm Input 4</c>
        /// </summary>
        [Description( "Alarm" )] AlarmInput4 = 33,

        /// <summary>
        /// Coordinate is the only member in this range with no Description attribute, so code that
        /// reads DescriptionAttribute from it finds none and has to handle that case.
        /// </summary>
        Coordinate = 34,

        /// <summary>
        /// Other has the value 35 but is described as "Unknown". The numbers 3, 15 to 17 and 28
        /// have no member. Casting one of them, or any number above 35 other than 1415 to 1421,
        /// produces an unnamed enum value rather than Other, and Enum.IsDefined returns false for
        /// it.
        /// </summary>
        [Description("Unknown")]  Other                         = 35,
        #endregion Values
    }


}
