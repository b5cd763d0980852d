/*
 * Turns a sensor's settings into write-data-sector commands and reads them back from returned
 * sector data. ConfigSection packs one of four sections into a 22-byte command, converting
 * intervals from minutes to whole seconds, and FillConfig decodes the 16 settings bytes of the
 * same section into the inherited properties. A section written by one and read by the other gives
 * back the same values, as long as they fit the encoding. The inherited Dirty flags are not
 * touched here.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador.Mine
{
    /// <summary>
    /// A sensor registered with the server. Each configuration section is sent to the sensor as
    /// a write-data-sector command and comes back the same way in a read-data-sector ack.
    /// </summary>
    public class Sensor : BaseApplication.Sensor
    {
        public Sensor(uint sensorID, eSensorApplication application, string firmwareVersion, string generationType)
        {
            SensorID = sensorID;
            BelvadorApplication = application;
            FirmwareVersion = firmwareVersion;
            GenerationType = generationType;
            // Starts empty, so the command list is never null.
            ActionControlCommands = new List<byte[]>();
        }

        public uint SensorID { get; private set; }
        public eSensorApplication BelvadorApplication { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string GenerationType { get; set; }
        public byte[] SensorPrint { get; set; }

        public List<byte[]> ActionControlCommands { get; private set; }
        public bool PendingActionControlCommand { get; set; }
        public bool ActionControlCommandIsUrgent { get; set; }

        /// <summary>
        /// Command and data of the write-data-sector request for the section: the command byte,
        /// the 4-byte sensor ID, the sector, then 16 bytes of settings. Intervals go in seconds.
        /// </summary>
        public byte[] ConfigSection(eConfigSection section)
        {
            // Bytes a section does not use stay zero; a value outside the four sections sends
            // sixteen zero bytes under its own sector number.
            byte[] settings = new byte[16];
            switch (section)
            {
                case eConfigSection.General_1:
                    // Minutes become seconds, rounded to the nearest whole second: 15 becomes 900,
                    // bytes 84 03 00 00. Negative values, or more than uint.MaxValue seconds,
                    // throw OverflowException.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(ReportInterval * 60)), 0, settings, 0, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(ActiveStateInterval * 60)), 0, settings, 4, 4);
                    // Convert.ToByte throws OverflowException for anything outside 0 to 255.
                    settings[8] = Convert.ToByte(TransmitIntervalLink);
                    break;
                case eConfigSection.General_2:
                    settings[0] = Convert.ToByte(Recovery);
                    break;
                case eConfigSection.Profile_1:
                    // The cast keeps only the low 32 bits, so -1 is sent as 0xFFFFFFFF and reads
                    // back as 4294967295.
                    Array.Copy(BitConverter.GetBytes((uint)MinimumThreshold), 0, settings, 0, 4);
                    Array.Copy(BitConverter.GetBytes((uint)MaximumThreshold), 0, settings, 4, 4);
                    break;
                case eConfigSection.Profile_2:
                    Array.Copy(BitConverter.GetBytes((uint)Calibration1), 0, settings, 0, 4);
                    Array.Copy(BitConverter.GetBytes((uint)Calibration2), 0, settings, 4, 4);
                    Array.Copy(BitConverter.GetBytes((uint)Calibration3), 0, settings, 8, 4);
                    Array.Copy(BitConverter.GetBytes((uint)Calibration4), 0, settings, 12, 4);
                    break;
            }
            // Layout: byte 0 is the command, bytes 1 to 4 the sensor ID, byte 5 the sector and
            // bytes 6 to 21 the settings, 22 bytes in all.
            byte[] command = new byte[6 + settings.Length];
            command[0] = MSAPI.CMD_WRITE_DATASECTOR_REQUEST;
            Array.Copy(BitConverter.GetBytes(SensorID), 0, command, 1, 4);
            command[5] = (byte)section;
            Array.Copy(settings, 0, command, 6, settings.Length);
            return command;
        }

        /// <summary>
        /// Reads back the settings of a section as ConfigSection writes them.
        /// </summary>
        public void FillConfig(eConfigSection section, byte[] data)
        {
            // Expects only the settings bytes, with offsets from 0 and without the 6-byte header.
            // Profile_2 reads 16 bytes, and a shorter array throws. A section outside the four
            // changes nothing.
            switch (section)
            {
                case eConfigSection.General_1:
                    // Seconds go back to minutes as a fraction: 90 becomes 1.5.
                    ReportInterval = BitConverter.ToUInt32(data, 0) / 60.0;
                    ActiveStateInterval = BitConverter.ToUInt32(data, 4) / 60.0;
                    TransmitIntervalLink = data[8];
                    break;
                case eConfigSection.General_2:
                    Recovery = data[0];
                    break;
                case eConfigSection.Profile_1:
                    MinimumThreshold = BitConverter.ToUInt32(data, 0);
                    MaximumThreshold = BitConverter.ToUInt32(data, 4);
                    break;
                case eConfigSection.Profile_2:
                    Calibration1 = BitConverter.ToUInt32(data, 0);
                    Calibration2 = BitConverter.ToUInt32(data, 4);
                    Calibration3 = BitConverter.ToUInt32(data, 8);
                    Calibration4 = BitConverter.ToUInt32(data, 12);
                    break;
            }
        }
    }

    // The data sector that holds each configuration section on the sensor.
    public enum eConfigSection
    {
        General_1 = 4,
        General_2 = 5,
        Profile_1 = 6,
        Profile_2 = 7
    }

    public enum eMineListenerProtocol
    {
        TCPAndUDP,
        TCP,
        UDP
    }
}
