namespace BaseApplication
{
    // The values are the BelvadorApplicationID of each application class.
    public enum eSensorApplication
    {
        GenericData = 44,
        HorizonPulseCounter = 90
    }

    public enum eGatewayType
    {
        USB,
        Ethernet_3_0,
        CGW2,
        CellularGateway
    }

    public enum eFirmwareGeneration
    {
        Commercial,
        Alta,
        Wifi,
        POEX
    }

    // The response codes of a gateway packet, as MineServer.ProcessPacket handles them.
    public enum eGatewayMessageType
    {
        SensorMessages = 0,
        RequestMessages = 1,
        RequestSensorIDList = 2,
        ConfigurationAck = 3,
        NetworkResetAck = 4,
        Acknowledge = 5,
        SaveConfiguration = 8,
        KeepAlive = 10,
        Startup = 11
    }

    /// <summary>
    /// The settings a sensor holds; each Dirty flag marks a configuration section that waits to
    /// be sent to the sensor. Intervals are in minutes.
    /// </summary>
    public class Sensor
    {
        public double ReportInterval { get; set; }
        public double ActiveStateInterval { get; set; }
        public int TransmitIntervalLink { get; set; }
        public int Recovery { get; set; }
        public long MinimumThreshold { get; set; }
        public long MaximumThreshold { get; set; }
        public long Calibration1 { get; set; }
        public long Calibration2 { get; set; }
        public long Calibration3 { get; set; }
        public long Calibration4 { get; set; }

        public bool GeneralConfig1Dirty { get; set; }
        public bool GeneralConfig2Dirty { get; set; }
        public bool ProfileConfig1Dirty { get; set; }
        public bool ProfileConfig2Dirty { get; set; }
    }
}
