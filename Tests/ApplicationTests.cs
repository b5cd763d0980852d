/*
 * Tests the application lookup and decoding: finding a class by ID, decoding a message through it,
 * the errors for bad input, the calibrate command frame, version-dependent defaults, and how the
 * settings update methods clamp values and set the Dirty flags.
 */
using System;
using System.Collections.Generic;
using BaseApplication;
using Belvador;
using Belvador.Mine;
using Xunit;

namespace Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// ID 7 belongs to no application class, so the lookup returns null.
        /// </summary>
        [Theory]
        [InlineData(44L, typeof(GenericDataBase))]
        [InlineData(90L, typeof(HorizonPulseCounterBase))]
        [InlineData(7L, null)]
        public void Lookup_FindsTheApplicationClassByID(long applicationID, Type expected)
        {
            Assert.Equal(expected, _ApplicationBase.GetType(applicationID));
        }

        [Fact]
        public void SensorMessage_DecodesReadingsThroughTheApplicationClass()
        {
            // Eight bytes holding 1234567, read back whole as the pulse count and passed through
            // unchanged as generic data.
            byte[] raw = BitConverter.GetBytes(1234567UL);
            List<Datum> count = new SensorMessage(5, (long)eSensorApplication.HorizonPulseCounter, DateTime.UtcNow, 0, -60, 3, raw).Data;
            List<Datum> generic = new SensorMessage(5, (long)eSensorApplication.GenericData, DateTime.UtcNow, 0, -60, 3, raw).Data;

            Assert.Equal("Count", Assert.Single(count).Description);
            Assert.Equal(1234567UL, count[0].Data);
            Assert.Equal("Data", Assert.Single(generic).Description);
            Assert.Equal(raw, generic[0].Data);
        }

        [Fact]
        public void SensorMessage_BadReadingOrApplication_Throws()
        {
            // Four bytes are too short for the pulse counter, and the ArgumentException from its
            // Create comes through unwrapped. ID 7 has no class, so CallStaticMethod throws
            // ArgumentNullException.
            Assert.Throws<ArgumentException>(() => new SensorMessage(5, 90, DateTime.UtcNow, 0, -60, 3, new byte[4]).Data);
            Assert.Throws<ArgumentNullException>(() => new SensorMessage(5, 7, DateTime.UtcNow, 0, -60, 3, new byte[8]).Data);
        }

        [Fact]
        public void CalibrateFrame_IsAnApplicationCommandForTheSensor()
        {
            // The ID has a bit set above the low 32, yet the frame's address reads back as 1234,
            // so only the low 32 bits are addressed.
            MSAPI frame = new MSAPI(HorizonPulseCounterBase.CalibrateFrame(0x100000000L + 1234), 0);

            Assert.Equal(MSAPI.CMD_APPCMD_REQUEST, frame.Command);
            Assert.Equal(1234u, frame.ExtractCMDAddress());
            Assert.EndsWith("Application Command Request (Device: 1234 Type: 3)", frame.TX_SHandler());
        }

        [Fact]
        public void GetDefaults_DependOnTheApplicationVersion()
        {
            Dictionary<string, object> old = HorizonPulseCounterBase.GetDefaults(new Version("2.4.0.0"));
            Dictionary<string, object> current = HorizonPulseCounterBase.GetDefaults(new Version("2.5.2.0"));

            Assert.Equal(2, old["DefaultTransmitIntervalLink"]);
            Assert.Equal(1200L, old["DefaultCalibration2"]);
            Assert.Equal(0, current["DefaultTransmitIntervalLink"]);
            Assert.Equal(0L, current["DefaultCalibration2"]);
            Assert.Equal(0xffffffffL, current["DefaultMaximumThreshold"]);
        }

        [Fact]
        public void SensorUpdates_ClampTheirSettingsAndMarkTheirSection()
        {
            Belvador.Mine.Sensor sensor = new Belvador.Mine.Sensor(5, eSensorApplication.HorizonPulseCounter, "2.5.2.0", "Commercial");
            sensor.ActiveStateInterval = 120;

            // A 60-minute heartbeat below the 120-minute active interval pulls the active interval
            // down to 60.
            HorizonPulseCounterBase.UpdateSensorHeartBeat(sensor, 60, true);
            Assert.Equal(60, sensor.ActiveStateInterval);
            Assert.True(sensor.GeneralConfig1Dirty);

            // Per the asserts, a link value of 300 is capped at 250, and false leaves General_1
            // clean.
            HorizonPulseCounterBase.UpdateSensorGeneralConfig1(sensor, 10, 30, 300, false);
            Assert.Equal(10, sensor.ActiveStateInterval);
            Assert.Equal(250, sensor.TransmitIntervalLink);
            Assert.False(sensor.GeneralConfig1Dirty);

            HorizonPulseCounterBase.UpdateSensorGeneralConfig2(sensor, 11, true);
            HorizonPulseCounterBase.UpdateSensorProfileConfig1(sensor, -1, 500, true);
            HorizonPulseCounterBase.UpdateSensorProfileConfig2(sensor, true, 5, -1, true);
            // Recovery 11 is stored as 10 and a minimum threshold of -1 as 0, while a maximum of
            // 500 is kept.
            Assert.Equal(new long[] { 10, 0, 500, 2, 1, 0 }, new long[] { sensor.Recovery, sensor.MinimumThreshold, sensor.MaximumThreshold, sensor.Calibration1, sensor.Calibration3, sensor.Calibration4 });
            Assert.True(sensor.GeneralConfig2Dirty && sensor.ProfileConfig1Dirty && sensor.ProfileConfig2Dirty);
        }

        [Fact]
        public void GenericDataSensor_TakesANewReportInterval()
        {
            Belvador.Mine.Sensor sensor = new Belvador.Mine.Sensor(6, eSensorApplication.GenericData, "2.5.2.0", "Commercial");
            sensor.ActiveStateInterval = 120;

            // Goes through the same reflection path as the form: 20 minutes is below 120, so both
            // intervals become 20.
            _ApplicationBase.GetType((long)sensor.BelvadorApplication).CallStaticMethod("UpdateSensorHeartBeat", new object[] { sensor, 20.0, true });
            Assert.Equal(new object[] { 20.0, 20.0, true }, new object[] { sensor.ReportInterval, sensor.ActiveStateInterval, sensor.GeneralConfig1Dirty });
        }
    }
}
