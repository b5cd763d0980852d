using BaseApplication;
 using System.Collections.Generic;
 using System.Linq;

namespace Belvador.Mine
{
    /// <summary>
    /// Represents a Belvador Gateway Device
    /// </summary>
    public class Gateway
    {

        #region Fields

        private List<uint> _SensorIDs;

        private uint _GatewayID = 0;
        private eGatewayType _GatewayType;
        private string _RadioFirmwareVersion = "";
        private string _GatewayFirmwareVersion = "";
        private string _ExternalIdentifier = "";
        private double _ReportInterval = 0;

        private string _ServerHostAddress = "";
        private int _Port = 0;

        private string _GatewayIP = "0.0.0.0";
        private string _GatewaySubnet = "0.0.0.0";
        private string _DefaultRouterIP = "0.0.0.0";
        private string _GatewayDNS = "0.0.0.0";
        private string _SecondaryDNS = "0.0.0.0";
        private double _NetworkListInterval = 0;

        private bool _ObserveAware = false;
        private bool _IsDirty = false;
        private double _PollInterval = 0;

        private bool _HasUrgentTraffic = false;
        private bool _ResetNetworkFlag = false;
        private int _LastSequence = 0;

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Gateway class.
        /// </summary>
        public Gateway(uint gatewayID, eGatewayType gatewayType, string gatewayFirmwareVersion, string radioFirmwareVersion, string hostAddress, int port)
        {
            GatewayID = gatewayID;
            GatewayType = gatewayType;
            GatewayFirmwareVersion = gatewayFirmwareVersion;
            RadioFirmwareVersion = radioFirmwareVersion;

            ServerHostAddress = hostAddress;
            Port = port;

            ReportInterval = 5.0;
            ObserveAware = true;

            HasUrgentTraffic = false;

            GatewayIP = "0.0.0.0";
            GatewaySubnet = "0.0.0.0";
            DefaultRouterIP = "0.0.0.0";
            GatewayDNS = "0.0.0.0";
            SecondaryDNS = "0.0.0.0";
            LastSequence = 0;

            SendResetNetworkRequest = false;

            ExternalIdentifier = "";
            NetworkListInterval = 720;
        }

        /// <summary>
        /// Initializes a new instance of the Gateway class.
        /// </summary>
        public Gateway(uint gatewayID, eGatewayType gatewayType, string gatewayFirmwareVersion, string radioFirmwareVersion, string hostAddress, int port, double reportInterval = 5.0, bool observeAware = true, double pollInterval = 0, bool hasUrgentTraffic = false, string gatewayIP = "0.0.0.0", string gatewaySubnet = "0.0.0.0", string defaultRouterIP = "0.0.0.0", string gatewayDNS = "0.0.0.0", string secondaryDNS = "0.0.0.0")
            : this(gatewayID, gatewayType, gatewayFirmwareVersion, radioFirmwareVersion, hostAddress, port)
        {
            ReportInterval = reportInterval;
            ObserveAware = observeAware;
            PollInterval = pollInterval;
            HasUrgentTraffic = hasUrgentTraffic;
            GatewayIP = gatewayIP;
            GatewaySubnet = gatewaySubnet;
            DefaultRouterIP = defaultRouterIP;
            GatewayDNS = gatewayDNS;
            SecondaryDNS = secondaryDNS;
        }

        #endregion


        #region Properties
        /// <summary>
        /// Gets the Gateway's Id
        /// </summary>
        public uint GatewayID
        {
            get { return _GatewayID; }
            private set { _GatewayID = value; }
        }

        /// <summary>
        /// Gets the Gateway's type
        /// </summary>
        public eGatewayType GatewayType
        {
            get { return _GatewayType; }
            private set { _GatewayType = value; }
        }

        /// <summary>
        /// Gets the Gateway's Radio's firmware version
        /// </summary>
        public string RadioFirmwareVersion
        {
            get { return _RadioFirmwareVersion; }
            private set { _RadioFirmwareVersion = value; }
        }

        /// <summary>
        /// Gets the Gateway's firmware version
        /// </summary>
        public string GatewayFirmwareVersion
        {
            get { return _GatewayFirmwareVersion; }
            internal set { _GatewayFirmwareVersion = value; }
        }

        /// <summary>
        /// Gets the Gateway's Externl Identifier if EthernetServer is used
        /// </summary>
        public string ExternalIdentifier
        {
            get { return _ExternalIdentifier; }
            internal set { _ExternalIdentifier = value; }
        }

        /// <summary>
        /// Gets the Gateway's wakeup interval in minutes
        /// </summary>
        public double ReportInterval
        {
            get { return _ReportInterval; }
            internal set { _ReportInterval = value; }
        }

        /// <summary>
        /// Gets the Gateway's Server Host Address
        /// </summary>
        public string ServerHostAddress
        {
            get { return _ServerHostAddress; }
            internal set { _ServerHostAddress = value; }
        }

        /// <summary>
        /// Gets the Gateway's Server Port
        /// </summary>
        public int Port
        {
            get { return _Port; }
            internal set { _Port = value; }
        }

        /// <summary>
        /// Gets the IP address of the Gateway
        /// </summary>
        public string GatewayIP
        {
            get { return _GatewayIP; }
            internal set { _GatewayIP = value; }
        }

        /// <summary>
        /// Gets the subnet of the Gateway
        /// </summary>
        public string GatewaySubnet
        {
            get { return _GatewaySubnet; }
            internal set { _GatewaySubnet = value; }
        }

        /// <summary>
        /// Gets the IP address of the Devices Default Router if one is specified
        /// </summary>
        public string DefaultRouterIP
        {
            get { return _DefaultRouterIP; }
            internal set { _DefaultRouterIP = value; }
        }

        /// <summary>
        /// Gets the IP address of the primary DNS of the Gateway
        /// </summary>
        public string GatewayDNS
        {
            get { return _GatewayDNS; }
            internal set { _GatewayDNS = value; }
        }

        /// <summary>
        /// Gets the IP address of the secondary DNS of the Gateway
        /// </summary>
        public string SecondaryDNS
        {
            get { return _SecondaryDNS; }
            internal set { _SecondaryDNS = value; }
        }

        /// <summary>
        /// Gets/Sets the interval at which the Gateway should send a sensor list report to the Server.
        /// </summary>
        internal double NetworkListInterval
        {
            get { return _NetworkListInterval; }
            set { _NetworkListInterval = value; }
        }

        /// <summary>
        /// Gets the ObserveAware setting that the Gateway is configured for. If True, Gateway will recieve and process desired-state settings from the server. Otherwise, settings will not be pushed to the Gateway.
        /// </summary>
        internal bool ObserveAware
        {
            get { return _ObserveAware; }
            set { _ObserveAware = value; }
        }

        /// <summary>
        /// Returns true if there are any changes to the Gateway that has not been pushed to a Gateway
        /// </summary>
        public bool IsDirty
        {
            get { return _IsDirty; }
            internal set { _IsDirty = value; }
        }

        /// <summary>
        /// Gets the poll interval in minutes
        /// </summary>
        public double PollInterval
        {
            get { return (_PollInterval >= 0 && _PollInterval <= 720) ? _PollInterval : 0; }
            internal set { _PollInterval = value; }

        }

        /// <summary>
        /// Returns true if the Gateway has urgent traffic waiting.
        /// </summary>
        public bool HasUrgentTraffic
        {
            get { return _HasUrgentTraffic; }
            internal set { _HasUrgentTraffic = value; }
        }

        /// <summary>
        /// Forces the Gateway to reform its network after 1 minute.
        /// </summary>
        public bool SendResetNetworkRequest
        {
            get { return _ResetNetworkFlag; }
            internal set { _ResetNetworkFlag = value; }
        }

        /// <summary>
        /// Gets the last packet sequence received from this Gateway.
        /// </summary>
        internal int LastSequence
        {
            get { return _LastSequence; }
            set { _LastSequence = value; }
        }

        /// <summary>
        /// Gets the list of ID of the Sensors assigned to the Gateway.
        /// </summary>
        public List<uint> AssignedSensors
        {
            get
            {
                if (_SensorIDs == null)
                    _SensorIDs = new List<uint>();

                return _SensorIDs;
            }
        }


        #endregion


        #region Methods

        /// <summary>
        /// Assigns the Sensor to this Gateway if it is not already assigned to it.
        /// </summary>
        /// <param name="sensorID">The Id of the Sensor to assign.</param>
        public void AssignSensor(uint sensorID)
        {
            if (!AssignedSensors.Exists(s => s == sensorID))
                AssignedSensors.Add(sensorID);

        }

        /// <summary>
        /// Removes the Sensor from this Gateway.
        /// </summary>
        /// <param name="sensorID">The Id of the Sensor to remove.</param>
        public void RemoveSensor(uint sensorID)
        {
            AssignedSensors.Remove(sensorID);
        }

        /// <summary>
        /// Forces the Gateway Configuration to be dirty for the next contact.
        /// </summary>
        public void ForceConfiguration()
        {
            IsDirty = true;
        }

        /// <summary>
        /// Sets the host address and port of the Belvador Mine Server.
        /// </summary>
        /// <param name="host">The host address is the fully qualified domain name or IP address of the Belvador Mine Server.</param>
        /// <param name="port">The port of the Belvador Mine Server.</param>
        public void UpdateServerInformation(string host, ushort port)
        {
            if (ServerHostAddress != host)
                IsDirty = true;

            if (Port != port)
                IsDirty = true;

            ServerHostAddress = host;
            Port = port;
        }

        /// <summary>
        /// Sets the Reporting Interval of the Gateway. The is the frequency at which the Gateway sends heartbeat and sensor data to the Belvador Mine Server.
        /// </summary>
        /// <param name="reportInterval">The Reporting Interval in minutes. Must be between 0 and 720.</param>
        public void UpdateReportInterval(double reportInterval)
        {
            if (reportInterval < 0)
                reportInterval = 0;
            else if (reportInterval > 720)
                reportInterval = 720;

            if (ReportInterval != reportInterval)
                IsDirty = true;

            ReportInterval = reportInterval;
        }

        /// <summary>
        /// Sets the Poll Interval of the Gateway. The is the frequency at which the Gateway poll ihe Belvador Mine Server for changes to the Gateway.
        /// </summary>
        /// <param name="pollInterval">The Poll Interval in minutes. Must be between 0 and 720.</param>
        public void UpdatePollInterval(double pollInterval)
        {
            if (pollInterval < 0)
                pollInterval = 0;
            else if (pollInterval > 720)
                pollInterval = 720;

            if (PollInterval != pollInterval)
                IsDirty = true;

            PollInterval = pollInterval;
        }

        /// <summary>
        /// Sets the IP configuration of the Gateway.
        /// </summary>
        /// <param name="staticIP">The static IP address of the Gateway.</param>
        /// <param name="subnet">The subnet of the Gateway.</param>
        /// <param name="defaultRouter">The IP address of the default router.</param>
        /// <param name="primaryDNS">The IP address of the primary DNS.</param>
        /// <param name="secondaryDNS">The IP address of the secondary DNS.</param>
        public void UpdateGatewayIP(string staticIP, string subnet, string defaultRouter, string primaryDNS, string secondaryDNS)
        {
            if (GatewayIP != staticIP)
                IsDirty = true;

            if (GatewaySubnet != subnet)
                IsDirty = true;

            if (DefaultRouterIP != defaultRouter)
                IsDirty = true;

            if (GatewayDNS != primaryDNS)
                IsDirty = true;

            if (SecondaryDNS != secondaryDNS)
                IsDirty = true;

            GatewayIP = staticIP;
            GatewaySubnet = subnet;
            DefaultRouterIP = defaultRouter;
            GatewayDNS = primaryDNS;
            SecondaryDNS = secondaryDNS;
        }


        /// <summary>
        /// Forces the Gateway to reform its network after 1 minute.
        /// </summary>
        public void ReformNetwork()
        {
            SendResetNetworkRequest = true;
        }

        #endregion
    }
}
