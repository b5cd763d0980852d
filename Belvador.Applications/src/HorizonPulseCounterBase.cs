using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belvador
{
    // This is the Gateway's internal representation of the Sensor.
    // The only data members that are expected outside of the class are:
    //      BelvadorApplicationID
    //      ProfileType
    //      Data
    //      Create()
    // NOTE: This class inherits from _ApplicationBase (_ApplicationBase.cs)
    public class HorizonPulseCounterBase : _ApplicationBase
    {
        // this is the app id for the Horizon_PulseCounter Application on the server
        public static long BelvadorApplicationID { get { return 90; } }

        // this determines how the Command Processor on the Gateway decides what messages 
        // to process and when to send back MessageAcks. Very few devices will be in
        // any profile other than Interval.
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        #region Properties -------------------------------------------------------------------
        private ulong _count;
        public ulong Count
        {
            get { return _count; }
            set { _count = value; }
        }
        // returns the data portion of the class to be sent to the server
        public override List<Datum> Data
        {
            get
            {
                // A new list is built on every read, so callers cannot change the sensor through
                // it.
                List<Datum> retVal = new List<Datum>();
                retVal.Add(new Datum("Count", Count));
                return retVal;
            }
        }
        #endregion

        // Example Encode (this function is used when sending a calibrate command to the sensor)
        // It may or may not have the same paramters or return type as you need. The return type
        // needs to be a byte[] of the encoded message.
        public static byte[] CalibrateFrame(long sensorID)
        {
            // The length is 1 prefix byte, 4 ID bytes and 1 message type byte.
            int messageLength = 6;
            byte[] frame = new byte[messageLength];
            frame[0] = (byte)'t';

            // BitConverter yields 8 bytes in machine order; only the first 4 are copied, so on a
            // little-endian host bytes 1..4 carry the low 32 bits of sensorID and higher bits are
            // dropped.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4); // gets the Sensor ID into byte 01 -> 04
            // The message type byte must stay at index 5, the last slot of the 6-byte frame, after
            // the 4-byte ID.
            frame[5] = 3;                // gets the Message Type Member into byte 05

            return frame;
        }

        // Example Decode (this function is used when receiving data from a sensor via a normal
        // DataMessage and SensorData bank or when HandleMessageAck is called. It may or may
        // not have the same paramters or return type as you need. Returning any type of class 
        // is recommended but not required in your actual application.
        public static HorizonPulseCounterBase Create(int state, byte[] rawData)
        {
            // The state argument is not used when decoding.
            HorizonPulseCounterBase retVal = new HorizonPulseCounterBase();

            // rawData must hold at least 8 bytes from index 0, or BitConverter throws; a null
            // array also throws. The count is read in machine byte order, and bytes after index 7
            // are ignored.
            retVal.Count = BitConverter.ToUInt64(rawData, 0);

            return retVal;
        }

        // These are your Application defaults for when lots of sensors are loaded or 
        // "Reset to Defaults" is selected allowing you sensors to work as your design
        // dictates.
        public static long DefaultChannelMask { get { return _ApplicationBase.DefaultChannelMask; } }
        public static int DefaultStandardMessageDelay { get { return _ApplicationBase.DefaultStandardMessageDelay; } }
        public static int DefaultTransmitIntervalLink { get { return _ApplicationBase.DefaultTransmitIntervalLink; } }
        public static int DefaultTransmitIntervalTest { get { return _ApplicationBase.DefaultTransmitIntervalTest; } }
        public static int DefaultTestTransmitCount { get { return _ApplicationBase.DefaultTestTransmitCount; } }
        public static int DefaultRetryCount { get { return _ApplicationBase.DefaultRetryCount; } }
        public static int DefaultRecovery { get { return _ApplicationBase.DefaultRecovery; } }
        public static byte[] DefaultTimeOfDayActive { get { return _ApplicationBase.DefaultTimeOfDayActive; } }
        public static int DefaultMeasurementsPerTransmission { get { return _ApplicationBase.DefaultMeasurementsPerTransmission; } }
        public static int DefaultTransmitOffset { get { return _ApplicationBase.DefaultTransmitOffset; } }
        public static long DefaultHysteresis { get { return _ApplicationBase.DefaultHysteresis; } }
        /// <summary>
        /// 0xffffffff is 4294967295, the largest unsigned 32-bit value, held in a long so it stays
        /// positive.
        /// </summary>
        public static long DefaultMinimumThreshold { get { return 0xffffffff; } } // overflow
        public static long DefaultMaximumThreshold { get { return 0xffffffff; } } // overflow
	    public static long DefaultCalibration1 { get { return 0; } }
	    public static long DefaultCalibration2 { get { return 0; } }
	    public static long DefaultCalibration3 { get { return 1; } }
	    public static long DefaultCalibration4 { get { return 2; } }
        public static int DefaultEventDetectionType { get { return _ApplicationBase.DefaultEventDetectionType; } }
        public static int DefaultEventDetectionPeriod { get { return _ApplicationBase.DefaultEventDetectionPeriod; } }
        public static int DefaultEventDetectionCount { get { return _ApplicationBase.DefaultEventDetectionCount; } }
        public static int DefaultRearmTime { get { return _ApplicationBase.DefaultRearmTime; } }
        public static int DefaultBiStable { get { return _ApplicationBase.DefaultBiStable; } }
        // GetDefaults returns a dictionary based on what settings should be loaded based on a version
        // of the application. This method must be maintained as new settings are available
        // and when fixes are made to the Embedded App. Let the version of the application 
        // on the DB dictate the exact value of the application defaults.
        public static Dictionary<string, object> GetDefaults(Version version)
        {
            // Each key is added once; Dictionary.Add throws on a duplicate key, so a new entry
            // must not reuse an existing name.
            Dictionary<string, object> retVal = new Dictionary<string, object>();

            retVal.Add("DefaultReportInterval", DefaultReportInterval);
            retVal.Add("DefaultActiveStateInterval", DefaultActiveStateInterval);
            retVal.Add("DefaultChannelMask", DefaultChannelMask);
            retVal.Add("DefaultStandardMessageDelay", DefaultStandardMessageDelay);
            retVal.Add("DefaultTransmitIntervalLink", version < new Version("2.5.2.0") ? 2 : DefaultTransmitIntervalLink);
            retVal.Add("DefaultTransmitIntervalTest", DefaultTransmitIntervalTest);
            retVal.Add("DefaultTestTransmitCount", DefaultTestTransmitCount);
            retVal.Add("DefaultMaximumNetworkHops", DefaultMaximumNetworkHops);
            retVal.Add("DefaultRetryCount", DefaultRetryCount);
            retVal.Add("DefaultRecovery", DefaultRecovery);
            retVal.Add("DefaultTimeOfDayActive", DefaultTimeOfDayActive);
            retVal.Add("DefaultMinimumCommunicationFrequency", DefaultMinimumCommunicationFrequency);
            retVal.Add("DefaultMeasurementsPerTransmission", DefaultMeasurementsPerTransmission);
            retVal.Add("DefaultTransmitOffset", DefaultTransmitOffset);
            retVal.Add("DefaultHysteresis", DefaultHysteresis);
            retVal.Add("DefaultMinimumThreshold", DefaultMinimumThreshold);
            retVal.Add("DefaultMaximumThreshold", DefaultMaximumThreshold);
	        retVal.Add("DefaultCalibration1", DefaultCalibration1);
                retVal.Add("DefaultCalibration2", version >= new Version("2.4.0.6") ? DefaultCalibration2 : 1200);
	        retVal.Add("DefaultCalibration3", DefaultCalibration3);
	        retVal.Add("DefaultCalibration4", DefaultCalibration4);
            retVal.Add("DefaultEventDetectionType", DefaultEventDetectionType);
            retVal.Add("DefaultEventDetectionPeriod", DefaultEventDetectionPeriod);
            retVal.Add("DefaultEventDetectionCount", DefaultEventDetectionCount);
            retVal.Add("DefaultRearmTime", DefaultRearmTime);
            retVal.Add("DefaultBiStable", DefaultBiStable);

            return retVal;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;

            // The active state interval is kept no larger than the heartbeat. For example, a
            // heartbeat of 60 with an active interval of 120 lowers the active interval to 60.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // The flag is assigned, not OR-ed, so passing false clears a pending send for this
            // config block.
            sens.GeneralConfig1Dirty = sendSensorUpdate;
        }

        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;

            // The heartbeat is applied first, so a larger active state interval is cut down to it
            // rather than the other way round.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // The link interval is clamped to 0..250; for example, 300 becomes 250 and -5 becomes
            // 0.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;

            // Heartbeat, active interval and link interval all share the GeneralConfig1 block, so
            // one flag covers them.
            sens.GeneralConfig1Dirty = sendSensorUpdate;
        }

        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery is clamped to 0..10.
            if (recovery < 0)
                recovery = 0;
            else if (recovery > 10)
                recovery = 10;

            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, long awareOverflowCount, long overflowCount, bool sendSensorUpdate)
        {
            // Negative counts become 0. There is no upper bound here, so any non-negative long is
            // stored as given.
            if (awareOverflowCount < 0)
                awareOverflowCount = 0;
            // The aware overflow count is stored in MinimumThreshold and the overflow count in
            // MaximumThreshold; the two are not ordered against each other.
            sens.MinimumThreshold = awareOverflowCount;

            if (overflowCount < 0)
                overflowCount = 0;
            sens.MaximumThreshold = overflowCount;

            sens.ProfileConfig1Dirty = sendSensorUpdate;
        }

        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, bool accumulate, int edge, int filter, bool sendSensorUpdate)
        {
            // Edge is clamped to 0..2 and stored in Calibration1.
            if (edge > 2)
                edge = 2;
            else if (edge < 0)
                edge = 0;
            sens.Calibration1 = edge;

            // Accumulate is stored as 1 or 0 in Calibration3, matching the default of 1.
            sens.Calibration3 = accumulate ? 1 : 0;


            // Filter is clamped to 0..2 and stored in Calibration4, whose default is 2.
            if (filter > 2)
                filter = 2;
            else if (filter < 0)
                filter = 0;
            sens.Calibration4 = filter;

            // Edge, accumulate and filter share the ProfileConfig2 block, so one flag covers them.
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }
    }
}
