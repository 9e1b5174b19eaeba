namespace Velsavel.Windows.Aquaflex
{
    /// <summary>
    /// Event that occurs when a Sensor is changed.
    /// </summary>
    /// <param name="SensorId"></param>
    public delegate void AquaflexDatabaseSensorChanged(int SensorId);
}
