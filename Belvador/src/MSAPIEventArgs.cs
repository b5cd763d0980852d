/*
 * Carries the fields of incoming frames to event handlers: data messages, parent messages,
 * configuration writes and reads, action control replies, bootloader steps, sensor and network
 * status, and firmware updates. Each class takes all its values in the constructor and exposes
 * them read-only, and byte arrays are kept as the same instances passed in.
 */
using System;

namespace Belvador
{
    public class DataMessageEventArgs : EventArgs
    {
        /// <summary>
        /// LinkQuality and GatewayID arrive beside the reading itself; Data is the raw payload,
        /// left undecoded here.
        /// </summary>
        public DataMessageEventArgs(Int64 sensorID, double voltage, int signalStrength, int linkQuality, int state, Int64 gatewayID, byte[] data, DateTime messageDate)
        {
            SensorID = sensorID;
            Voltage = voltage;
            SignalStrength = signalStrength;
            LinkQuality = linkQuality;
            State = state;
            GatewayID = gatewayID;
            Data = data;
            MessageDate = messageDate;
        }

        /// <summary>
        /// Int64 IDs leave room above the 32-bit uint IDs that the Mine classes use.
        /// </summary>
        public Int64 SensorID { get; private set; }
        public double Voltage { get; private set; }
        public int SignalStrength { get; private set; }
        public int LinkQuality { get; private set; }
        public int State { get; private set; }
        public Int64 GatewayID { get; private set; }
        public byte[] Data { get; private set; }
        public DateTime MessageDate { get; private set; }
    }

    public class ParentMessageEventArgs : EventArgs
    {
        public ParentMessageEventArgs(Int64 sensorID, Int64 parentID, byte[] payload)
        {
            SensorID = sensorID;
            ParentID = parentID;
            Payload = payload;
        }

        public Int64 SensorID { get; private set; }
        public Int64 ParentID { get; private set; }
        public byte[] Payload { get; private set; }
    }

    public class WriteConfigEventArgs : EventArgs
    {
        /// <summary>
        /// The section is a plain int, so any sector number can be carried, not only the four
        /// eConfigSection values.
        /// </summary>
        public WriteConfigEventArgs(Int64 sensorID, int configSection)
        {
            SensorID = sensorID;
            ConfigSection = configSection;
        }

        public Int64 SensorID { get; private set; }
        public int ConfigSection { get; private set; }
    }

    /// <summary>
    /// Adds the sector bytes to the sensor and section of a write, so handlers of both can share
    /// code that reads SensorID and ConfigSection.
    /// </summary>
    public class ReadConfigEventArgs : WriteConfigEventArgs
    {
        public ReadConfigEventArgs(Int64 sensorID, int configSection, byte[] data)
            : base(sensorID, configSection)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public class ActionCtrlEventArgs : EventArgs
    {
        /// <summary>
        /// SID, not SensorID, names the device here, as in the bootloader and firmware classes.
        /// </summary>
        public ActionCtrlEventArgs(Int64 sid, int actionCommand, bool isSuccess, byte[] data)
        {
            SID = sid;
            ActionCommand = actionCommand;
            IsSuccess = isSuccess;
            Data = data;
        }

        public Int64 SID { get; private set; }
        public int ActionCommand { get; private set; }
        public bool IsSuccess { get; private set; }
        public byte[] Data { get; private set; }
    }

    public class BootloaderEventArgs : EventArgs
    {
        /// <summary>
        /// Command and Sector are unsigned 16-bit, so each lies within 0 to 65535.
        /// </summary>
        public BootloaderEventArgs(Int64 sid, UInt16 command, UInt16 sector, int status)
        {
            SID = sid;
            Command = command;
            Sector = sector;
            Status = status;
        }

        public Int64 SID { get; private set; }
        public UInt16 Command { get; private set; }
        public UInt16 Sector { get; private set; }
        public int Status { get; private set; }
    }

    public class SensorStatusEventArgs : EventArgs
    {
        /// <summary>
        /// SensorType is unsigned 16-bit; Status is whatever int the frame reported.
        /// </summary>
        public SensorStatusEventArgs(Int64 sensorID, UInt16 sensorType, int status)
        {
            SensorID = sensorID;
            SensorType = sensorType;
            Status = status;
        }

        public Int64 SensorID { get; private set; }
        public UInt16 SensorType { get; private set; }
        public int Status { get; private set; }
    }

    public class NetworkStatusEventArgs : EventArgs
    {
        public NetworkStatusEventArgs(Int64 apsid, int deviceCount, int channel, int networkID, int mode, int status)
        {
            APSID = apsid;
            DeviceCount = deviceCount;
            Channel = channel;
            NetworkID = networkID;
            Mode = mode;
            Status = status;
        }

        public Int64 APSID { get; private set; }
        public int DeviceCount { get; private set; }
        public int Channel { get; private set; }
        public int NetworkID { get; private set; }
        public int Mode { get; private set; }
        public int Status { get; private set; }
    }

    /// <summary>
    /// Also the base of BSNFirmwareUpdateEventArgs, so a handler taking this type receives both
    /// sensor and gateway firmware updates.
    /// </summary>
    public class SensorFirmwareUpdateEventArgs : EventArgs
    {
        public SensorFirmwareUpdateEventArgs(Int64 sid, Int64 firmwareID, int firmwareLength)
        {
            SID = sid;
            FirmwareID = firmwareID;
            FirmwareLength = firmwareLength;
        }

        public Int64 SID { get; private set; }
        public Int64 FirmwareID { get; private set; }
        public int FirmwareLength { get; private set; }
    }

    public class BSNFirmwareUpdateEventArgs : SensorFirmwareUpdateEventArgs
    {
        /// <summary>
        /// The gateway ID is passed to the base as SID, so handlers read a gateway's ID from the
        /// same SID property as a sensor's.
        /// </summary>
        public BSNFirmwareUpdateEventArgs(Int64 gid, Int64 firmwareID, int firmwareLength)
            : base(gid, firmwareID, firmwareLength)
        {
        }
    }
}
