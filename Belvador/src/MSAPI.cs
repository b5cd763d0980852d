/*
 * Wraps a serial frame laid out as delimiter, length, options, command, data and CRC, and both
 * builds outbound frames and decodes inbound ones. A received buffer passes through the first
 * constructor, which checks and copies it; RX_SHandler then switches on Command to build a log
 * line and raise the matching event. Outbound frames come from the second constructor or the
 * static frameFormate, which lay out the same bytes and append the CRC, and TX_SHandler describes
 * them. Every property reads the shared frame array, and CommandIndex moves all field offsets when
 * the options byte has the encryption bit. GlobalAPN is shared too: ProtocolVersion falls back to
 * it, and sector-read responses write its CID.
 */
using System;
using System.Text;

namespace Belvador
{
    public class MSAPI
    {

        /// <summary>
        /// Written at index 0 of every frame built here; index 1 holds the length, which counts the
        /// options, command and data bytes.
        /// </summary>
        public const byte START_FRAME_DELIMINATOR = 0xC5;

        // received frame defines
        public const byte OPTIONS_NONE = 0x00;
        /// <summary>
        /// When this bit is set, CommandIndex becomes 10 instead of 3 and DataLength subtracts 10
        /// instead of 2; both frame builders throw on it.
        /// </summary>
        public const byte OPTIONS_ENCRYPTION = 0x01;
        public const byte OPTIONS_URGENT = 0x02;
        public const byte OPTIONS_SENSORWAITING = 0x04;
        /// <summary>
        /// The four power bits are checked in the order quiet, low, medium, full when a data
        /// message is described, so only the first set bit is reported.
        /// </summary>
        public const byte OPTIONS_QUIET_POWER = 0x10;
        public const byte OPTIONS_LOW_POWER = 0x20;
        public const byte OPTIONS_MED_POWER = 0x40;
        public const byte OPTIONS_FULL_POWER = 0x80;

        /// <summary>
        /// For the data-sector, application-command, registered-list, firmware and bootloader
        /// pairs, each response code is its request code plus one; isAck2Command matches three of
        /// these pairs.
        /// </summary>
        public const byte CMD_FORM_NETWORK_REQUEST = 0x20;
        public const byte CMD_UPDATE_NETWORK_STATE = 0x21;
        public const byte CMD_REGISTER_SENSOR_REQUEST = 0x22;
        public const byte CMD_NETWORK_STATUS_MESSAGE = 0x23;
        public const byte CMD_MESSAGE_QUEUED_NOTIFY = 0x24;
        public const byte CMD_SENSOR_STATUS_INTICATOR = 0x25;
        public const byte CMD_REGISTERED_SENSOR_REQUEST = 0x26;
        public const byte CMD_REGISTERED_SENSOR_RESPONSE = 0x27;
        public const byte CMD_READ_DATASECTOR_REQUEST = 0x70;
        public const byte CMD_READ_DATASECTOR_RESPONSE = 0x71;
        public const byte CMD_WRITE_DATASECTOR_REQUEST = 0x72;
        public const byte CMD_WRITE_DATASECTOR_RESPONSE = 0x73;
        public const byte CMD_APPCMD_REQUEST = 0x74;
        public const byte CMD_APPCMD_RESPONSE = 0x75;

        public const byte CMD_PARENT_MSG = 0x52;
        /// <summary>
        /// The DL variant carries a 4-byte time value at CommandIndex+5, so every later
        /// data-message field sits 4 bytes further on than in the plain variant.
        /// </summary>
        public const byte CMD_DATA_MESSAGE = 0x55;
        public const byte CMD_DATA_MESSAGE_DL = 0x56;

        public const byte CMD_SENSORFIRMWAREUPDATE_REQUEST = 0xD4;
        public const byte CMD_SENSORFIRMWAREUPDATE_RESPONSE = 0xD5;

        public const byte CMD_BOOTLOADER_REQUEST = 0xD6;
        public const byte CMD_BOOTLOADER_RESPONSE = 0xD7;

        public const byte CMD_BSNFIRMWAREUPDATE_REQUEST = 0xF4;
        public const byte CMD_BSNFIRMWAREUPDATE_RESPONSE = 0xF5;

        public const byte CMD_SPURIOUS_MESSAGE = 0x91;

        //frame processing events
        public event EventHandler<DataMessageEventArgs> ProcessData;
        public event EventHandler<ParentMessageEventArgs> ParentMsg;
        public event EventHandler<WriteConfigEventArgs> WriteDataAck;
        public event EventHandler<ReadConfigEventArgs> ReadDataAck;
        public event EventHandler<ActionCtrlEventArgs> ACTLAck;
        public event EventHandler<BootloaderEventArgs> BLoaderAck;
        public event EventHandler<SensorStatusEventArgs> SensorStatus;
        public event EventHandler<NetworkStatusEventArgs> NetworkStatus;
        public event EventHandler<SensorFirmwareUpdateEventArgs> fwLoaderAck;
        public event EventHandler<BSNFirmwareUpdateEventArgs> bsnFwLoaderAck;
        /// <summary>
        /// Raised only when a network status frame has 1 in the low nibble of its status byte; in
        /// that case NetworkStatus is not raised for the frame.
        /// </summary>
        public event EventHandler<EventArgs> NoNetworkFound;

        // frame
        public byte[] frame;
        /// <summary>
        /// Set to the UTC time the object was created; DM_MessageDate returns it for plain data
        /// messages, which carry no time of their own.
        /// </summary>
        private DateTime _MessageDate = DateTime.UtcNow;
        /// <summary>
        /// Int64.MinValue marks it as not set; RX_SHandler passes it as the gateway ID in the data
        /// event whether or not a caller has set it.
        /// </summary>
        private Int64 _APNID = Int64.MinValue;
        /// <summary>
        /// Int32.MinValue marks it as unset, which makes the ProtocolVersion getter fall back to
        /// the GlobalAPN value.
        /// </summary>
        private int _ProtocolVersion = Int32.MinValue;

        /// <summary>
        /// Throws a plain Exception, with no message, on a null buffer, a buffer under 5 bytes, a
        /// buffer shorter than its declared length plus 3, or a declared length too small to reach
        /// the command byte.
        /// </summary>
        public MSAPI(byte[] formatted_frame)
        {
            // ensure the passed buffer is at least minimum length for a useful frame
            if (formatted_frame == null)
                throw new Exception();
            // The buffer must also hold the declared length plus the delimiter, length and CRC
            // bytes; for example, a length byte of 4 needs at least 7 bytes.
            if (formatted_frame.Length < 5)
                throw new Exception();
            // the buffer must hold the declared length plus delimiter, length and crc bytes
            if (formatted_frame.Length < formatted_frame[1] + 3)
                throw new Exception();

            // make local copy of the received frame...
            frame = new byte[formatted_frame.Length];
            // The copy must happen before the length-versus-CommandIndex check below, because
            // Length and CommandIndex read the frame field. For an unencrypted frame, that check
            // needs Length of at least 2 (options plus command); for an encrypted one, at least 9.
            Array.Copy(formatted_frame, frame, frame.Length);

            // the declared length must at least cover options and command
            if (Length + 2 <= CommandIndex)
                throw new Exception();

        }


        // if API is being used to create response frames to send to sensors
        // the constructor can be used to automatically format the frame.
        // cmdNdata = Command+Data (i.e. only what is between OPTIONS and CRC) as byte array
        // options = the OPTIONS byte to use (obviously no security support here
        public MSAPI(byte[] cmdNdata, byte options)
        {
            // A null or empty command-and-data array throws, so every frame built here has at
            // least a command byte.
            if (cmdNdata == null) throw new Exception();
            if (cmdNdata.Length == 0) throw new Exception();
            if ((options & OPTIONS_ENCRYPTION) == 0)
            {

                // Four extra bytes hold the delimiter, the length, the options and the CRC. For
                // example, 3 command-and-data bytes give a 7-byte frame with the CRC at index 6.
                frame = new byte[cmdNdata.Length + 4];

                frame[0] = START_FRAME_DELIMINATOR;
                // The length counts the options byte plus the command and data, so 3
                // command-and-data bytes give a length of 4.
                frame[1] = (byte)(cmdNdata.Length + 1);
                frame[2] = options;

                // Command and data start at index 3, which matches CommandIndex for an unencrypted
                // frame.
                Array.Copy(cmdNdata, 0, frame, 3, cmdNdata.Length);

                // This must follow the length write, because both CalcFrameCRC and the FrameCRC
                // setter find their range and slot through frame[1].
                FrameCRC = CalcFrameCRC();
            }
            else throw new Exception();

        }

        // used to format a frame to send to sensor where cmdNdata is the Command and Data from 
        // the command processor and options is the options byte
        // THIS GENERATES THE FRAME BUT DOES NOT SET THE API FRAME BUFFER!
        public static byte[] frameFormate(byte[] cmdNdata, byte options)
        {
            // Applies the same checks and layout as the formatting constructor, but returns a new
            // array and leaves this class's frame field untouched.
            if (cmdNdata == null) throw new Exception();
            if (cmdNdata.Length == 0) throw new Exception();
            if ((options & OPTIONS_ENCRYPTION) == 0)
            {
                byte[] fr = new byte[cmdNdata.Length + 4];
                fr[0] = START_FRAME_DELIMINATOR;
                fr[1] = (byte)(cmdNdata.Length + 1);
                fr[2] = options;

                Array.Copy(cmdNdata, 0, fr, 3, cmdNdata.Length);

                // calc crc
                byte crc = 0;
                // Folds in the bytes from index 2 (options) up to index Length+1; for a length of
                // 4, that is indices 2 through 5.
                for (int i = 2; i < (fr[1] + 2); i++)
                {
                    crc = CRC8.AddStep2CRC(crc, fr[i]);
                }
                // The CRC goes in the last byte, which is index Length+2 because the array is
                // exactly cmdNdata.Length+4 long.
                fr[fr.Length - 1] = crc;
                return fr;
            }
            else
            {
                throw new Exception();
            }
        }

        #region header properties
        /// <summary>
        /// Defaults to the creation time in UTC; DM_MessageDate returns it for plain data messages.
        /// </summary>
        public DateTime MessageDate
        {
            get { return _MessageDate; }
            set { _MessageDate = value; }
        }

        /// <summary>
        /// A caller sets this to tag the frame with a gateway ID; RX_SHandler passes it on to
        /// ProcessData for data messages.
        /// </summary>
        public Int64 APNID
        {
            get { return _APNID; }
            set { _APNID = value; }
        }

        /// <summary>
        /// Until a value is assigned, each read returns GlobalAPN.ProtocolVersion, so a change
        /// there affects how RX_SHandler sizes sector-read payloads.
        /// </summary>
        public int ProtocolVersion
        {
            get
            {
                // Int32.MinValue is the unset marker; assigning that value explicitly also brings
                // back the fallback.
                if (_ProtocolVersion == Int32.MinValue) return GlobalAPN.ProtocolVersion;
                return _ProtocolVersion;
            }
            set { _ProtocolVersion = value; }
        }

        #endregion

        #region frame properties

        /// <summary>
        /// This is the raw byte at index 1; it counts the options, command and data bytes but not
        /// the delimiter, the length byte itself or the CRC.
        /// </summary>
        public byte Length
        {
            get { return frame[1]; }
            set { frame[1] = value; }
        }

        /// <summary>
        /// Gives the bytes after the command. Length 4 unencrypted gives 4 - 2 = 2; in an encrypted
        /// frame 10 is subtracted instead. The cast wraps a negative result into the 0–255 range.
        /// </summary>
        public byte DataLength
        {
            get
            {
                int l = Length;
                // The 2 removed here are the options and command bytes; the encrypted case removes
                // 10, which matches CommandIndex moving from 3 to 10.
                l -= ((Options & OPTIONS_ENCRYPTION) == 0 ? 2 : 10);
                return (byte)l;
            }
        }

        public byte Options
        {
            get { return frame[2]; }
        }

        public bool IsSensorWaiting
        {
            get { return ((Options & OPTIONS_SENSORWAITING) != 0); }
        }

        /// <summary>
        /// Every field offset in the handlers is relative to this index, so the same decoding code
        /// serves encrypted and unencrypted frames.
        /// </summary>
        public int CommandIndex
        {
            get
            {
                if ((Options & OPTIONS_ENCRYPTION) == 0) return 3;
                return 10;
            }
        }

        /// <summary>
        /// Reads through CommandIndex, so its position depends on the options byte.
        /// </summary>
        public byte Command
        {
            get { return frame[CommandIndex]; }
        }

        /// <summary>
        /// The CRC sits right after the last counted byte, at index Length+2; with length 4, that
        /// is index 6. A Length change moves the slot.
        /// </summary>
        public byte FrameCRC
        {
            get { return frame[Length + 2]; }
            set { frame[Length + 2] = value; }
        }

        /// <summary>
        /// Recomputes the CRC over the current frame with the same range as frameFormate, so
        /// comparing it with FrameCRC shows whether a received frame's checksum matches.
        /// </summary>
        public byte CalcFrameCRC()
        {
            byte temp_crc = 0;

            // Starts at index 2, so the delimiter and length byte are not folded into the CRC.
            for (int i = 2; i < (frame[1] + 2); i++) temp_crc = CRC8.AddStep2CRC(temp_crc, frame[i]);

            return temp_crc;
        }
        #endregion

        #region frame processing

        // is passed command an known APN command??
        public bool isAPNCommand()
        {
            // These six network-level commands make ExtractCMDAddress return 0 instead of reading
            // a device address.
            switch (Command)
            {
                case CMD_UPDATE_NETWORK_STATE:
                case CMD_NETWORK_STATUS_MESSAGE:
                case CMD_FORM_NETWORK_REQUEST:
                case CMD_REGISTER_SENSOR_REQUEST:
                case CMD_MESSAGE_QUEUED_NOTIFY:
                case CMD_REGISTERED_SENSOR_REQUEST:
                    return true;
            }
            return false;
        }

        // is passed command ACK2 of the command in this message class?
        public bool isAck2Command(MSAPI cmdmsg)
        {
            // This instance is treated as the response and the argument as the request. The
            // argument is only read when this command is one of the three listed responses, and
            // then a null argument throws.
            switch (Command)
            {
                case CMD_READ_DATASECTOR_RESPONSE:
                    if (cmdmsg.Command == CMD_READ_DATASECTOR_REQUEST) return true;
                    break;

                case CMD_WRITE_DATASECTOR_RESPONSE:
                    if (cmdmsg.Command == CMD_WRITE_DATASECTOR_REQUEST) return true;
                    break;

                case CMD_APPCMD_RESPONSE:
                    if (cmdmsg.Command == CMD_APPCMD_REQUEST) return true;
                    break;
            }
            return false;
        }

        // is passed command a queued command response??
        public bool isQueuedNotificationResponse()
        {
            // Reads the status byte at CommandIndex+7, the same byte that RX_SHandler decodes for
            // status indications, where 0x02 is described as a handled queued-message
            // notification.
            if (Command == CMD_SENSOR_STATUS_INTICATOR)
            {
                // Calling this on a frame too short to hold that byte throws
                // IndexOutOfRangeException.
                if (frame[CommandIndex + 6 + 1] == 0x02) return true;
            }
            return false;
        }

        // is passed command a undelivered network message??
        public bool isUndelivered()
        {

            // Uses the same status byte as isQueuedNotificationResponse, with 0x04, which
            // RX_SHandler describes as a message not delivered.
            if (Command == CMD_SENSOR_STATUS_INTICATOR)
            {
                if (frame[CommandIndex + 6 + 1] == 0x04) return true;
            }
            return false;
        }

        // extracts the address from a serial command message
        public UInt32 ExtractCMDAddress()
        {
            // Network-level commands have no device ID after the command byte, so 0 stands in for
            // them.
            if (isAPNCommand()) return 0;
            // Reads the 4 bytes after the command with BitConverter, which uses the host's byte
            // order.
            return BitConverter.ToUInt32(frame, CommandIndex + 1);
        }
        #endregion

        #region message logging and console debug output

        // formatter for TX/RX message strings
        string MessagePrefix(bool isTX)
        {
            // Uses local time to the millisecond, formatted as month/day/year, so log lines differ
            // from the UTC MessageDate.
            string tmp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff: ");
            if (isTX) tmp += "TX: "; else tmp += "RX: ";
            return tmp;
        }

        /// <summary>
        /// Only 0, 1 and 2 have names; any other value maps to the unknown marker. The result
        /// includes the surrounding quote marks.
        /// </summary>
        public string NetworkStateDecode(int State)
        {
            string str = string.Empty;
            if (State == 0) str += "\"RESET/IDLE\"";
            else if (State == 1) str += "\"ACTIVE/RESUME\"";
            else if (State == 2) str += "\"FACTORY/FULLFILLMENT\"";
            else str += "\"!!!UNKNOWN STATE!!!\"";
            return str;
        }

        // hex print of data in frame from idex to end index
        public string HexPrint(int idx, int end)
        {
            // Starts with "0x" even when the range is empty, so idx >= end returns just "0x".
            string s = "0x";

            // The end index is exclusive; the caller must keep it within the frame, or the array
            // read throws.
            while (idx < end)
            {
                // Writes the high and low nibbles as one hex digit each, so 0xAB becomes "AB " and
                // each byte is followed by a space.
                s += ((frame[idx] / 16).ToString("X1") + (frame[idx] % 16).ToString("X1") + " ");
                idx++;
            }
            return s;
        }

        // get readable string for frame TX
        public string TX_SHandler()
        {
            // Commands not handled below, including every response code, clear the prefix and
            // return an empty string, so an empty result means the command is not described.
            string s = MessagePrefix(true);

            // For most request commands, a 4-byte device ID follows the command byte, with a
            // 1-byte field at CommandIndex+5.
            switch (Command)
            {
                case CMD_UPDATE_NETWORK_STATE:
                    s += "Set Network State to " + NetworkStateDecode(frame[CommandIndex + 1]);
                    break;
                case CMD_FORM_NETWORK_REQUEST:
                    // The channel mask is the 4 bytes after the command, printed as 8 hex digits.
                    s += "Form Network Request: ChanMask: 0x" + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString("X8");
                    s += " Requested Network ID: ";
                    // A requested network ID of 0 prints as "Random"; any other value prints as a
                    // number.
                    if (frame[CommandIndex + 5] == 0x00) s += "Random";
                    else s += frame[CommandIndex + 5].ToString();
                    break;
                case CMD_REGISTER_SENSOR_REQUEST:
                    s += "Add Device to Network: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    break;
                case CMD_MESSAGE_QUEUED_NOTIFY:
                    // The byte after the device ID picks the wording: only 0x01 counts as a
                    // waiting message, and every other value prints the no-waiting text.
                    if (frame[CommandIndex + 5] == 0x01) s += "Sending Waiting Message for " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    else s += "Sending No Waiting Message for " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    break;
                case CMD_REGISTERED_SENSOR_REQUEST:
                    s += "Sending RSL Request to Index " + frame[CommandIndex + 1].ToString();
                    break;
                case CMD_READ_DATASECTOR_REQUEST:
                    s += "Request Read (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Sector: " + frame[CommandIndex + 5].ToString() + ")";
                    break;
                case CMD_WRITE_DATASECTOR_REQUEST:
                    s += "Request Write (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Sector: " + frame[CommandIndex + 5].ToString() + ")";
                    break;
                case CMD_APPCMD_REQUEST:
                    s += "Application Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Type: " + frame[CommandIndex + 5].ToString() + ")";
                    // Prints DataLength - 6 bytes starting at CommandIndex+6; for example,
                    // DataLength 9 prints the three bytes at offsets 6 through 8.
                    if (DataLength > 6) s += " Data: " + HexPrint(CommandIndex + 6, CommandIndex + 6 + (DataLength - 6));
                    break;
                case CMD_SENSORFIRMWAREUPDATE_REQUEST:
                    s += "Sensor Firmware upgrage Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    // The firmware ID and size are 4 bytes each at offsets 5 and 9, followed by a
                    // flag byte at offset 13; the BSN request below uses the same layout.
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    s += " FirmwareSize: " + BitConverter.ToUInt32(frame, CommandIndex + 9).ToString();
                    s += " Flag: " + frame[CommandIndex + 13].ToString() + ")";
                    break;
                case CMD_BSNFIRMWAREUPDATE_REQUEST:
                    s += "Gateway BSN Firmware upgrage Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    s += " FirmwareSize: " + BitConverter.ToUInt32(frame, CommandIndex + 9).ToString();
                    s += " Flag: " + frame[CommandIndex + 13].ToString() + ")";
                    break;

                case CMD_BOOTLOADER_REQUEST:
                    s += "Bootloader Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Command: " + frame[CommandIndex + 5].ToString();
                    // The sector is a 2-byte value at offset 6, read in host byte order.
                    s += " Sector: " + BitConverter.ToUInt16(frame, CommandIndex + 6).ToString() + ")";
                    break;

                default:
                    // Clears the timestamp prefix as well, so unknown commands produce no text at
                    // all.
                    s = string.Empty;
                    break;
            }
            return s;
        }

        // get readable string for RX frame
        public string RX_SHandler()
        {
            // Each event raised below runs its subscribers synchronously inside the matching try
            // block, so an exception thrown by a subscriber is caught, logged and appended to the
            // returned text.
            string s = MessagePrefix(false);

            byte[] appret, dta;

            switch (Command)
            {
                case CMD_NETWORK_STATUS_MESSAGE:

                    // The status byte at offset 10 is checked by its low nibble. A value of 1
                    // replaces the whole string, dropping the timestamp prefix, raises
                    // NoNetworkFound and skips the NetworkStatus event.
                    if ((frame[CommandIndex + 10] & 0x0F) == 1)
                    {
                        s = "Network Status: No network found, forming new network";
                        OnNoNetworkFound();
                        break;
                    }
                    s += "Network Status: ";
                    // Only a low nibble of 0 prints the network details; any other nonzero value
                    // prints as an error code.
                    if ((frame[CommandIndex + 10] & 0x0F) == 0)
                    {
                        s += "APN: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                        s += ", NetCNT: " + BitConverter.ToUInt16(frame, CommandIndex + 5).ToString();
                        s += ", Channel: " + frame[CommandIndex + 7].ToString();
                        s += ", NetID: " + frame[CommandIndex + 8].ToString();
                        s += ", MODE: " + NetworkStateDecode(frame[CommandIndex + 9]);
                    }
                    else
                    {
                        // The error shown is the masked nibble; for example, a status byte of 0x23
                        // prints as 3.
                        s += "ERROR [" + (frame[CommandIndex + 10] & 0x0F).ToString() + "]";
                    }
                    try
                    {
                        // The event gets the full status byte, high nibble included, unlike the
                        // masked value in the text, and is raised for both the success and the
                        // error branches.
                        OnNetworkStatus(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(BitConverter.ToUInt16(frame, CommandIndex + 5)), Convert.ToInt32(frame[CommandIndex + 7]), Convert.ToInt32(frame[CommandIndex + 8]), Convert.ToInt32(frame[CommandIndex + 9]), Convert.ToInt32(frame[CommandIndex + 10]));
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting Network Status - SID:{0} Status:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 10].ToString());
                        // After any failure, the exception goes to the shared log writer and the
                        // returned text gains a line naming the ID and raw status.
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                case CMD_SENSOR_STATUS_INTICATOR:
                    s += "Status Indication: ";
                    s += "Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    // Status codes 0 to 4 have wording; any other code adds no text, but the event
                    // below is still raised with it.
                    if (frame[CommandIndex + 7] == 0) s += " has joined network";
                    else if (frame[CommandIndex + 7] == 1) s += " has failed to join network";
                    else if (frame[CommandIndex + 7] == 2) s += " has handled queued message notification";
                    else if (frame[CommandIndex + 7] == 3) s += " address not found in network";
                    else if (frame[CommandIndex + 7] == 4) s += " message not delivered";
                    try
                    {
                        // The 2-byte value at offset 5 is passed as the sensor type; the 1-byte
                        // status at offset 7 is widened to int.
                        OnSensorStatus(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), BitConverter.ToUInt16(frame, CommandIndex + 5), Convert.ToInt32(frame[CommandIndex + 7]));
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting Sensor Status - SID:{0} Status:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 7].ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                // An index byte is followed by four 4-byte values; no event is raised for this
                // response, so only the log text carries it.
                case CMD_REGISTERED_SENSOR_RESPONSE:
                    s += "RSL Response Index[" + frame[CommandIndex + 1].ToString() + "]: ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 2).ToString() + ", ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 6).ToString() + ", ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 10).ToString() + ", ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 14).ToString() + ", ";
                    break;

                case CMD_READ_DATASECTOR_RESPONSE:
                    s += "Read: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += ", Sector: " + frame[CommandIndex + 5].ToString();
                    s += ", Status: ";
                    // A nonzero status byte at offset 6 marks failure; in that case no payload is
                    // printed, CID is not updated and ReadDataAck is not raised.
                    if (frame[CommandIndex + 6] != 0) s += "Failed!";
                    else
                    {
                        // The payload is 32 bytes below protocol version 2 and 16 bytes from
                        // version 2 on; the same test sizes the copy for the event.
                        if (ProtocolVersion < 2)
                        {
                            s += "Success, Data: ";
                            // Sectors 0 to 3 are printed as ASCII text; every other sector is
                            // printed in hex.
                            if ((frame[CommandIndex + 5] == 0) || (frame[CommandIndex + 5] == 1) || (frame[CommandIndex + 5] == 2) || (frame[CommandIndex + 5] == 3))
                            {
                                s += Encoding.ASCII.GetString(frame, CommandIndex + 7, 32);
                            }
                            else
                            {
                                s += HexPrint(CommandIndex + 7, (CommandIndex + 7 + 32));
                            }
                            // Reading sector 10 under the older protocol also stores the 4 bytes
                            // at payload offset 4 into GlobalAPN.CID, a side effect of building
                            // the log text.
                            if (frame[CommandIndex + 5] == 10)
                                GlobalAPN.CID = BitConverter.ToUInt32(frame, (CommandIndex + 7 + 4));
                        }
                        else
                        {
                            s += "Success, Data: ";
                            if ((frame[CommandIndex + 5] == 0) || (frame[CommandIndex + 5] == 1) || (frame[CommandIndex + 5] == 2) || (frame[CommandIndex + 5] == 3))
                            {
                                s += Encoding.ASCII.GetString(frame, CommandIndex + 7, 16);
                            }
                            else
                            {
                                s += HexPrint(CommandIndex + 7, (CommandIndex + 7 + 16));
                            }
                            // Under the newer protocol, sector 20 triggers the same CID update
                            // from payload offset 4.
                            if (frame[CommandIndex + 5] == 20)
                                GlobalAPN.CID = BitConverter.ToUInt32(frame, (CommandIndex + 7 + 4));

                        }
                    }
                    try
                    {
                        // ProtocolVersion is read again here; if GlobalAPN's value changes between
                        // the two reads, the text and the event can use different payload sizes.
                        if (ProtocolVersion < 2)
                        {
                            dta = new byte[32];
                            // The payload is copied into a new array, so handlers do not share the
                            // frame buffer.
                            if (frame[CommandIndex + 6] == 0)
                            {
                                Array.Copy(frame, (CommandIndex + 7), dta, 0, 32);
                                OnReadDataAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5]), dta);
                            }
                        }
                        else
                        {
                            dta = new byte[16];
                            if (frame[CommandIndex + 6] == 0)
                            {
                                Array.Copy(frame, (CommandIndex + 7), dta, 0, 16);
                                OnReadDataAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5]), dta);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting Sector Read - SID:{0} Sector:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 5].ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                case CMD_WRITE_DATASECTOR_RESPONSE:
                    s += "Write: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Sector: " + frame[CommandIndex + 5].ToString();
                    // A nonzero status at offset 6 shows as a failure code; WriteDataAck is raised
                    // only when the status is 0.
                    if (frame[CommandIndex + 6] == 0) s += " Status: Success";
                    else s += " Status: Failed (" + frame[CommandIndex + 6].ToString() + ")";
                    try
                    {
                        if (frame[CommandIndex + 6] == 0)
                        {
                            OnWriteDataAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5]));
                        }
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting Sector Written - SID:{0} Sector:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 5].ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                case CMD_APPCMD_RESPONSE:

                    s += "AppCommand: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Command: " + frame[CommandIndex + 5].ToString();
                    if (frame[CommandIndex + 6] == 0) s += " Status: Success ";
                    else s += " Status: Failed (" + frame[CommandIndex + 6].ToString() + ") ";
                    // Here the ID, command and status use 6 bytes, so DataLength - 6 is the reply
                    // payload that starts at offset 7.
                    if (DataLength > 6) s += "Data: " + HexPrint(CommandIndex + 7, CommandIndex + 7 + (DataLength - 6));

                    // The copy length is clamped to both the declared payload and the bytes left
                    // in the frame, and never goes below 0. For example, DataLength 10 gives 4
                    // bytes; DataLength 6 or less gives an empty array, not null.
                    appret = new byte[Math.Max(0, Math.Min(DataLength - 6, frame.Length - (CommandIndex + 7)))];
                    Array.Copy(frame, (CommandIndex + 7), appret, 0, appret.Length);

                    try
                    {
                        // Unlike sector writes, ACTLAck is raised for failed replies too, with the
                        // success flag telling the two apart.
                        OnACTLAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5]), frame[CommandIndex + 6] == 0, appret);
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting Action/Control Command - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                case CMD_PARENT_MSG:
                    s += "Parent-Link: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString() + " --> " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    try
                    {
                        dta = null;
                        // The payload starts at offset 9 and stops one byte before the end of the
                        // buffer, leaving out the final byte. For example, a 20-byte frame with
                        // CommandIndex 3 gives 7 bytes from index 12; with nothing after the two
                        // IDs, null is passed instead.
                        if (frame.Length > (CommandIndex + 9 + 1))
                        {
                            // The size comes from the buffer length rather than DataLength, so
                            // extra trailing bytes beyond the declared frame would be included.
                            dta = new byte[frame.Length - (CommandIndex + 9 + 1)];
                            Array.Copy(frame, CommandIndex + 9, dta, 0, dta.Length);
                        }
                        OnParentMsg(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 5)), dta);
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting Parent Message - SID:{0} PID:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), BitConverter.ToUInt32(frame, CommandIndex + 5).ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                case CMD_DATA_MESSAGE:
                case CMD_DATA_MESSAGE_DL:
                    // GetMessageString is called outside the try block, so an exception it throws
                    // reaches the caller of RX_SHandler.
                    s = GetMessageString(s);
                    // The first power bit that is set, in order quiet, low, medium, full, is
                    // appended; if none is set, nothing is added.
                    if ((Options & OPTIONS_QUIET_POWER) > 0) s += " Quiet";
                    else if ((Options & OPTIONS_LOW_POWER) > 0) s += " Low";
                    else if ((Options & OPTIONS_MED_POWER) > 0) s += " Medium";
                    else if ((Options & OPTIONS_FULL_POWER) > 0) s += " High";

                    try
                    {
                        // Any exception here is discarded without logging or text, unlike the
                        // other cases.
                        OnProcessData(DM_SensorID, DM_Voltage, DM_RssiInbound, DM_RssiOutbound, DM_State, APNID, DM_RawData, DM_MessageDate);
                    }
                    catch { }
                    break;

                case CMD_SENSORFIRMWAREUPDATE_RESPONSE:
                    s += "sensor firmware update command: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    // The length is read as a 2-byte value at offset 9, though the matching
                    // request writes a 4-byte size there.
                    s += " FW-LEN: " + BitConverter.ToUInt16(frame, CommandIndex + 9).ToString();

                    try
                    {
                        OnSensorFirmwareUpdateAck(BitConverter.ToUInt32(frame, CommandIndex + 1), BitConverter.ToUInt32(frame, CommandIndex + 5), BitConverter.ToUInt16(frame, CommandIndex + 9));
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting sensor firmware update Command - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                case CMD_BSNFIRMWAREUPDATE_RESPONSE:
                    s += "gateway BSN Firmware update command: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    s += " FW-LEN: " + BitConverter.ToUInt16(frame, CommandIndex + 9).ToString();

                    try
                    {
                        OnBSNFirmwareUpdatedAck(BitConverter.ToUInt32(frame, CommandIndex + 1), BitConverter.ToUInt32(frame, CommandIndex + 5), BitConverter.ToUInt16(frame, CommandIndex + 9));
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting BSN firmware update Command - GID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;


                case CMD_BOOTLOADER_RESPONSE:
                    s += "BLCommand: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Command: " + frame[CommandIndex + 5].ToString();
                    s += " Sector: " + BitConverter.ToUInt16(frame, CommandIndex + 6).ToString();
                    // The bootloader status is at offset 8, after the 2-byte sector; 0 means
                    // success, and the event gets the raw status in either case.
                    if (frame[CommandIndex + 8] == 0) s += " Status: Success ";
                    else s += " Status: Failed (" + frame[CommandIndex + 8].ToString() + ") ";


                    try
                    {
                        // The command byte is widened to UInt16 to fit OnBootloaderAck's
                        // parameter.
                        OnBootloaderAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), frame[CommandIndex + 5], BitConverter.ToUInt16(frame, CommandIndex + 6), frame[CommandIndex + 8]);
                    }
                    catch (Exception ex)
                    {
                        s += string.Format("\r\nError Reporting Bootloader Command - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, ex);
                    }
                    break;

                case CMD_SPURIOUS_MESSAGE:
                    // The word shown depends on the sensor-waiting options bit rather than on any
                    // data byte.
                    s += "Spurious Message Detected!: " + (IsSensorWaiting ? "Valid" : "InValid");
                    break;

                default:
                    // Unknown commands return an empty string and raise no event.
                    s = string.Empty;
                    break;
            }
            return s;
        }

        // processing of sensor datamessage
        // this can be called repeatably and will result in same output where applicable
        public Int64 DM_SensorID
        {
            get
            {
                // Both data-message variants keep the 4-byte device ID right after the command;
                // every other command gives 0.
                if ((Command == CMD_DATA_MESSAGE) || (Command == CMD_DATA_MESSAGE_DL))
                {
                    return BitConverter.ToUInt32(frame, (CommandIndex + 1));
                }
                return 0;
            }
        }
        /// <summary>
        /// The byte at offset 5 (plain) or 9 (DL) is treated as signed: values 129 to 255 become
        /// -127 to -1, while 128 stays 128. Other commands give 0.
        /// </summary>
        public int DM_RssiInbound
        {
            get
            {
                int ss = 0;
                if (Command == CMD_DATA_MESSAGE) ss = Convert.ToInt32(frame[CommandIndex + 5]);
                else if (Command == CMD_DATA_MESSAGE_DL) ss = Convert.ToInt32(frame[CommandIndex + 9]);
                // GetMessageString treats an inbound value of exactly 128 as a reason to show the
                // outbound value instead.
                if (ss > 128) ss = ss - 256; // push value back to a signed byte values
                return ss;
            }
        }
        /// <summary>
        /// Reads the byte after the inbound value, at offset 6 or 10, with the same signed mapping,
        /// in which 128 stays positive.
        /// </summary>
        public int DM_RssiOutbound
        {
            get
            {
                int lq = 0;
                if (Command == CMD_DATA_MESSAGE) lq = Convert.ToInt32(frame[CommandIndex + 6]);
                else if (Command == CMD_DATA_MESSAGE_DL) lq = Convert.ToInt32(frame[CommandIndex + 10]);
                if (lq > 128) lq = lq - 256; // push value back to a signed byte values
                return lq;
            }
        }
        /// <summary>
        /// Reads one byte at offset 7 (plain) or 11 (DL) and maps it to volts. A raw 0 stays 0, and
        /// other commands give 0.
        /// </summary>
        public double DM_Voltage
        {
            get
            {
                int vv = 0;
                if (Command == CMD_DATA_MESSAGE) vv = frame[CommandIndex + 7];
                else if (Command == CMD_DATA_MESSAGE_DL) vv = frame[CommandIndex + 11];

                if (vv == 0) return 0;
                // Adds 150 and divides by 100; for example, a raw 180 gives (180 + 150) / 100 =
                // 3.3.
                return (Convert.ToDouble(vv + 150) / 100);
            }
        }

        // returns sensor descriptor (external sensor type)
        private int _DM_NodeDesc = ushort.MaxValue;
        /// <summary>
        /// Caches the 2-byte type at offset 8 or 12 on first read. The ushort.MaxValue sentinel
        /// means a frame holding 0xFFFF is re-read on each call, and a non-data command keeps
        /// returning ushort.MaxValue.
        /// </summary>
        public int DM_NodeDesc
        {
            get
            {
                // A value assigned through the setter, other than ushort.MaxValue, replaces
                // whatever the frame holds.
                if (_DM_NodeDesc == ushort.MaxValue)
                {
                    if (Command == CMD_DATA_MESSAGE) _DM_NodeDesc = Convert.ToInt32(BitConverter.ToUInt16(frame, CommandIndex + 8));
                    else if (Command == CMD_DATA_MESSAGE_DL) _DM_NodeDesc = Convert.ToInt32(BitConverter.ToUInt16(frame, CommandIndex + 12));
                }
                return _DM_NodeDesc;
            }
            set { _DM_NodeDesc = value; } // legacy support
        }

        /// <summary>
        /// The state byte comes after the 2-byte type, at offset 10 (plain) or 14 (DL); other
        /// commands give 0.
        /// </summary>
        public int DM_State
        {
            get
            {
                if (Command == CMD_DATA_MESSAGE) return Convert.ToInt32(frame[CommandIndex + 10]);
                else if (Command == CMD_DATA_MESSAGE_DL) return Convert.ToInt32(frame[CommandIndex + 14]);
                return 0;
            }
        }

        /// <summary>
        /// Plain data messages use MessageDate. DL messages add the 4-byte seconds count at offset
        /// 5 to a fixed epoch in the code. Other commands give DateTime.MinValue.
        /// </summary>
        public DateTime DM_MessageDate
        {
            get
            {
                if (Command == CMD_DATA_MESSAGE) return MessageDate;
                else if (Command == CMD_DATA_MESSAGE_DL) return new DateTime(2010, 1, 1, 0, 0, 0, 0).AddSeconds(Convert.ToDouble(BitConverter.ToUInt32(frame, (CommandIndex + 5))));
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns a fresh copy each call, or null for commands that are not data messages.
        /// </summary>
        public byte[] DM_RawData
        {
            get
            {
                byte[] dd = null;
                if (Command == CMD_DATA_MESSAGE)
                {
                    // The 10 bytes subtracted are the ID, the two signal bytes, the voltage, the
                    // 2-byte type and the state. For example, DataLength 16 gives 6 raw bytes from
                    // offset 11, clamped to what the buffer holds.
                    dd = new byte[Math.Max(0, Math.Min(DataLength - (4 + 1 + 1 + 1 + 2 + 1), frame.Length - (CommandIndex + 11)))];
                    Array.Copy(frame, (CommandIndex + 11), dd, 0, dd.Length);
                }
                else if (Command == CMD_DATA_MESSAGE_DL)
                {
                    // The DL variant also subtracts its 4-byte time, so raw data starts at offset
                    // 15 and is DataLength - 14 bytes.
                    dd = new byte[Math.Max(0, Math.Min(DataLength - (4 + 4 + 1 + 1 + 1 + 2 + 1), frame.Length - (CommandIndex + 15)))];
                    Array.Copy(frame, (CommandIndex + 15), dd, 0, dd.Length);
                }
                return dd;
            }
        }

        /// <summary>
        /// Builds the data-message text on top of the given prefix, reading the DM_ properties, so
        /// it also serves a caller that does not want events raised.
        /// </summary>
        public string GetMessageString(string s)
        {
            // for data message (0x55) generate PC friendly string
            s += "Sensor Data: Device: " + DM_SensorID.ToString();
            s += ", SensorType: " + DM_NodeDesc;
            // When the inbound reading is exactly 128, the outbound reading is printed in its
            // place.
            s += ", RSSI: " + (DM_RssiInbound == 128 ? DM_RssiOutbound.ToString() : DM_RssiInbound.ToString());
            s += "dBm, Volts: " + DM_Voltage.ToString();
            // On the next lines, type 0x22 decodes the raw data as three signed 2-byte values: the
            // first divided by 10 as degrees with one decimal, then two ppm figures. That needs at
            // least 6 raw bytes, or BitConverter throws. Other types print the raw bytes as hex
            // with no separators.
            s += "V, STS: 0x" + DM_State.ToString("X2");
            // special handler for sensor types
            if (DM_NodeDesc == 0x22) s += String.Format(", Data: {0:#0.#° C}, {1} ppm, {2} ppm-TWA", Convert.ToDouble(BitConverter.ToInt16(DM_RawData, 0)) / 10, BitConverter.ToInt16(DM_RawData, 2), BitConverter.ToInt16(DM_RawData, 4));
            else s += ", Data: " + BitConverter.ToString(DM_RawData).Replace("-", String.Empty);
            // Only the DL variant shows its own time, formatted without milliseconds.
            if (Command == CMD_DATA_MESSAGE_DL) s += ", DLTIME: " + DM_MessageDate.ToString("MM/dd/yyyy HH:mm:ss");
            return s;
        }

        #region API event methods
        /// <summary>
        /// Each On method raises its event only when a handler is attached, running the handlers
        /// synchronously on the calling thread.
        /// </summary>
        protected virtual void OnProcessData(Int64 sensorID, double voltage, int signalStrength, int linkQuality, int state, Int64 gatewayID, byte[] data, DateTime messageDate)
        {
            if (ProcessData != null)
                ProcessData(this, new DataMessageEventArgs(sensorID, voltage, signalStrength, linkQuality, state, gatewayID, data, messageDate));
        }
        protected virtual void OnParentMsg(Int64 sensorID, Int64 parentID, byte[] payload)
        {
            if (ParentMsg != null)
                ParentMsg(this, new ParentMessageEventArgs(sensorID, parentID, payload));
        }
        protected virtual void OnWriteDataAck(Int64 sensorID, int configSection)
        {
            if (WriteDataAck != null)
                WriteDataAck(this, new WriteConfigEventArgs(sensorID, configSection));
        }
        protected virtual void OnReadDataAck(Int64 sensorID, int configSection, byte[] data)
        {
            if (ReadDataAck != null)
                ReadDataAck(this, new ReadConfigEventArgs(sensorID, configSection, data));
        }
        protected virtual void OnACTLAck(Int64 sensorID, int actionCommand, bool isSuccess, byte[] data)
        {
            if (ACTLAck != null)
                ACTLAck(this, new ActionCtrlEventArgs(sensorID, actionCommand, isSuccess, data));
        }
        /// <summary>
        /// The command arrives widened to UInt16, while the status arrives as the raw byte widened
        /// to int.
        /// </summary>
        protected virtual void OnBootloaderAck(Int64 sid, UInt16 cmd, UInt16 sector, int status)
        {
            if (BLoaderAck != null)
                BLoaderAck(this, new BootloaderEventArgs(sid, cmd, sector, status));
        }

        /// <summary>
        /// The firmware length comes from a 2-byte field, though the parameter is an int.
        /// </summary>
        protected virtual void OnSensorFirmwareUpdateAck(Int64 sid, Int64 fwID, int fwLen)
        {
            if (fwLoaderAck != null)
                fwLoaderAck(this, new SensorFirmwareUpdateEventArgs(sid, fwID, fwLen));
        }
        protected virtual void OnBSNFirmwareUpdatedAck(Int64 gid, Int64 fwID, int fwLen)
        {
            if (bsnFwLoaderAck != null)
                bsnFwLoaderAck(this, new BSNFirmwareUpdateEventArgs(gid, fwID, fwLen));
        }

        /// <summary>
        /// The sensor type is the 2-byte value that RX_SHandler reads at offset 5 of a status
        /// indication.
        /// </summary>
        protected virtual void OnSensorStatus(Int64 sensorID, UInt16 sensorType, int status)
        {
            if (SensorStatus != null)
                SensorStatus(this, new SensorStatusEventArgs(sensorID, sensorType, status));
        }
        /// <summary>
        /// The status argument carries the whole status byte, so handlers must mask the low nibble
        /// themselves to match the text in RX_SHandler.
        /// </summary>
        protected virtual void OnNetworkStatus(Int64 apsid, int devcount, int chan, int nid, int mode, int status)
        {
            if (NetworkStatus != null)
                NetworkStatus(this, new NetworkStatusEventArgs(apsid, devcount, chan, nid, mode, status));
        }
        /// <summary>
        /// Raised before any NetworkStatus handling, and only from the no-network branch of
        /// RX_SHandler.
        /// </summary>
        protected virtual void OnNoNetworkFound()
        {
            if (NoNetworkFound != null)
                NoNetworkFound(this, new EventArgs());
        }
        #endregion
    }
}
#endregion
