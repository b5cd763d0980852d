/*
 * Holds one sensor reading with its raw payload and decodes the payload on demand. Data looks up
 * the application class by its numeric ID and hands the state and raw bytes to that class's
 * Create.
 */
using System;
using System.Collections.Generic;

namespace Belvador.Mine
{
    /// <summary>
    /// One data message from a sensor, decoded by the application class that the frame names.
    /// </summary>
    public class SensorMessage
    {
        private long _Application;
        private byte[] _RawData;

        public SensorMessage(uint sensorID, long application, DateTime messageDate, int state, int signalStrength, double voltage, byte[] rawData)
        {
            SensorID = sensorID;
            _Application = application;
            MessageDate = messageDate;
            State = state;
            SignalStrength = signalStrength;
            Voltage = voltage;
            _RawData = rawData;
        }

        public uint SensorID { get; private set; }
        public DateTime MessageDate { get; private set; }
        public int State { get; private set; }
        // dBm
        public int SignalStrength { get; private set; }
        public double Voltage { get; private set; }

        /// <summary>
        /// -100 dBm and below is 0%, -40 dBm and above is 100%.
        /// </summary>
        public int SignalStrengthPercent()
        {
            // Linear over 60 dB with integer division: -70 dBm gives 30 * 100 / 60 = 50, and -30
            // dBm gives 116, which is capped at 100.
            return Math.Max(0, Math.Min(100, (SignalStrength + 100) * 100 / 60));
        }

        public List<Datum> Data
        {
            get
            {
                // Runs the reflection lookup and Create on every read. An unknown ID throws
                // ArgumentNullException, and an exception from Create surfaces unwrapped.
                object reading = _ApplicationBase.GetType(_Application).CallStaticMethod("Create", new object[] { State, _RawData });
                return ((_ApplicationBase)reading).Data;
            }
        }
    }
}
