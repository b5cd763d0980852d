using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Belvador
{
    /// <summary>
    /// Base of the sensor application classes. Each application class declares a static
    /// BelvadorApplicationID, ProfileType and Create(state, rawData); the defaults below are the
    /// ones an application uses unless it declares its own.
    /// </summary>
    public abstract class _ApplicationBase
    {
        // returns the data portion of the class to be sent to the server
        public abstract List<Datum> Data { get; }

        /// <summary>
        /// Finds the application class whose BelvadorApplicationID is the given ID, or null.
        /// </summary>
        public static Type GetType(long applicationID)
        {
            return typeof(_ApplicationBase).Assembly.GetTypes().FirstOrDefault(t =>
            {
                if (!t.IsSubclassOf(typeof(_ApplicationBase))) return false;
                PropertyInfo id = t.GetProperty("BelvadorApplicationID", BindingFlags.Public | BindingFlags.Static);
                return id != null && Convert.ToInt64(id.GetValue(null, null)) == applicationID;
            });
        }

        /// <summary>
        /// Sets the sensor's report interval, keeps its active state interval no larger, and marks
        /// General_1 to be sent when sendSensorUpdate is set.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfig1Dirty = sendSensorUpdate;
        }

        // Application defaults (intervals in minutes)
        public static double DefaultReportInterval { get { return 10; } }
        public static double DefaultActiveStateInterval { get { return 10; } }
        public static long DefaultChannelMask { get { return 0xFFFFFFFF; } }
        public static int DefaultStandardMessageDelay { get { return 0; } }
        public static int DefaultTransmitIntervalLink { get { return 0; } }
        public static int DefaultTransmitIntervalTest { get { return 0; } }
        public static int DefaultTestTransmitCount { get { return 0; } }
        public static int DefaultMaximumNetworkHops { get { return 0; } }
        public static int DefaultRetryCount { get { return 2; } }
        public static int DefaultRecovery { get { return 2; } }
        public static byte[] DefaultTimeOfDayActive { get { return Enumerable.Repeat((byte)0xFF, 6).ToArray(); } }
        public static int DefaultMinimumCommunicationFrequency { get { return 0; } }
        public static int DefaultMeasurementsPerTransmission { get { return 1; } }

        // Sensor defaults
        public static int DefaultTransmitOffset { get { return 0; } }
        public static long DefaultHysteresis { get { return 0; } }
        public static long DefaultMinimumThreshold { get { return 0; } }
        public static long DefaultMaximumThreshold { get { return 0; } }
        public static long DefaultCalibration1 { get { return 0; } }
        public static long DefaultCalibration2 { get { return 0; } }
        public static long DefaultCalibration3 { get { return 0; } }
        public static long DefaultCalibration4 { get { return 0; } }
        public static int DefaultEventDetectionType { get { return 0; } }
        public static int DefaultEventDetectionPeriod { get { return 0; } }
        public static int DefaultEventDetectionCount { get { return 0; } }
        public static int DefaultRearmTime { get { return 0; } }
        public static int DefaultBiStable { get { return 0; } }
    }

    /// <summary>
    /// One named reading of a decoded sensor message.
    /// </summary>
    public class Datum
    {
        public Datum(string description, object data)
        {
            Description = description;
            Data = data;
        }

        public string Description { get; private set; }
        public object Data { get; private set; }
    }

    public enum eApplicationProfileType
    {
        Interval
    }
}
