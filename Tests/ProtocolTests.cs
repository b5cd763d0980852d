/*
 * Tests the frame format and the configuration round trip. A data frame built by
 * Program.DataMessage decodes to its fields with a matching CRC, and each configuration section
 * written by ConfigSection reads back the same through FillConfig.
 */
using System;
using BaseApplication;
using Belvador;
using Belvador.Mine;
using GatewayStandIn;
using Xunit;

namespace Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void DataFrame_CarriesTheReadingAndItsCRC()
        {
            byte[] frame = MSAPI.frameFormate(Program.DataMessage(77, 90, 2, new byte[] { 1, 2, 3 }), 0);
            MSAPI msg = new MSAPI(frame);

            // frameFormate and the MSAPI constructor, given the same arguments, must yield
            // identical bytes.
            Assert.Equal(new MSAPI(Program.DataMessage(77, 90, 2, new byte[] { 1, 2, 3 }), 0).frame, frame);
            Assert.Equal(msg.FrameCRC, msg.CalcFrameCRC());
            Assert.Equal(new object[] { 77L, 90, 2, -60, 3.0 }, new object[] { msg.DM_SensorID, msg.DM_NodeDesc, msg.DM_State, msg.DM_RssiInbound, msg.DM_Voltage });
            Assert.Equal(new byte[] { 1, 2, 3 }, msg.DM_RawData);

            // Changing byte 5 makes the stored and computed CRC disagree.
            frame[5]++;
            Assert.NotEqual(new MSAPI(frame).FrameCRC, new MSAPI(frame).CalcFrameCRC());
            // A frame this short is rejected with an exception.
            Assert.ThrowsAny<Exception>(() => new MSAPI(new byte[] { 0xC5, 20, 0, 0x55, 0 }));
        }

        [Theory]
        [InlineData(eConfigSection.General_1)]
        [InlineData(eConfigSection.General_2)]
        [InlineData(eConfigSection.Profile_1)]
        [InlineData(eConfigSection.Profile_2)]
        public void ConfigSection_IsReadBackByFillConfig(eConfigSection section)
        {
            // The ID 0x01020304 makes byte order visible: the command carries it as 4, 3, 2, 1.
            Belvador.Mine.Sensor sent = new Belvador.Mine.Sensor(0x01020304, eSensorApplication.HorizonPulseCounter, "2.5.2.0", "Commercial");
            HorizonPulseCounterBase.UpdateSensorGeneralConfig1(sent, 15, 5, 3, true);
            HorizonPulseCounterBase.UpdateSensorGeneralConfig2(sent, 4, true);
            HorizonPulseCounterBase.UpdateSensorProfileConfig1(sent, 100, 0xffffffffL, true);
            HorizonPulseCounterBase.UpdateSensorProfileConfig2(sent, true, 1, 2, true);
            // Set after the update call, so the Profile_2 check covers a nonzero second
            // calibration.
            sent.Calibration2 = 1200;

            byte[] command = sent.ConfigSection(section);
            Belvador.Mine.Sensor read = new Belvador.Mine.Sensor(0x01020304, eSensorApplication.HorizonPulseCounter, "2.5.2.0", "Commercial");
            // Drops the 6-byte header, since FillConfig takes only the settings bytes.
            byte[] settings = new byte[command.Length - 6];
            Array.Copy(command, 6, settings, 0, settings.Length);
            read.FillConfig(section, settings);

            Assert.Equal(new byte[] { MSAPI.CMD_WRITE_DATASECTOR_REQUEST, 4, 3, 2, 1, (byte)section }, new ArraySegment<byte>(command, 0, 6));
            Assert.Equal(Settings(sent, section), Settings(read, section));
            // A fresh sensor must differ, so the test cannot pass on default values alone.
            Assert.NotEqual(Settings(new Belvador.Mine.Sensor(1, eSensorApplication.HorizonPulseCounter, "", ""), section), Settings(read, section));
        }

        /// <summary>
        /// Picks the fields the given section carries; Profile_2 is the default case.
        /// </summary>
        private static object[] Settings(Belvador.Mine.Sensor s, eConfigSection section)
        {
            switch (section)
            {
                case eConfigSection.General_1: return new object[] { s.ReportInterval, s.ActiveStateInterval, s.TransmitIntervalLink };
                case eConfigSection.General_2: return new object[] { s.Recovery };
                case eConfigSection.Profile_1: return new object[] { s.MinimumThreshold, s.MaximumThreshold };
                default: return new object[] { s.Calibration1, s.Calibration2, s.Calibration3, s.Calibration4 };
            }
        }
    }
}
