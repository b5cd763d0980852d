/*
 * Receives radio-gateway packets over TCP, UDP or both, decodes the sensor frames they carry, and
 * answers each packet with a binary reply built on a 16-byte header. Callers register gateways and
 * then sensors into two in-memory lists, and one Sensor object may be assigned to several
 * gateways. ProcessPacket dispatches on the packet's response code: uploads go through
 * ProcessMessages and ParseMessage, while downlink requests go through SendDownMessages, which
 * puts gateway configuration or reset ahead of queued sensor configuration and commands. Flags on
 * Gateway and Sensor objects carry pending work from one packet to the next, and results are
 * reported through events raised by RaiseEventHelper.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.IO;
using BaseApplication;

namespace Belvador.Mine
{
    /// <summary>
    /// Holds the registries and builds every reply; the constructor only creates socket objects, so
    /// nothing is received until StartServer is called.
    /// </summary>
    public class MineServer
    {
        #region Fields (2) 

        /// <summary>
        /// Registered gateways; RegisterGateway keeps each GatewayID unique and at least 1, and
        /// every lookup is a linear FirstOrDefault scan.
        /// </summary>
        private List<Gateway> _Gateways = new List<Gateway>();
        /// <summary>
        /// Each registered sensor appears once, however many gateways it is assigned to;
        /// RetrieveMessages, SensorIDList and the ack handlers all look sensors up here by ID.
        /// </summary>
        private List<Sensor> _Sensors = new List<Sensor>();

        /// <summary>
        /// These stay null when the constructor's protocol does not call for them, which is why
        /// StartServer and StopServer test each one before use.
        /// </summary>
        private MineTCPSocket TCPSocket = null;
        private MineUDPSocket UDPSocket = null;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="MineServer"/> class.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="address">The address.</param>
        /// <param name="port">The port.</param>
        public MineServer(eMineListenerProtocol protocol, IPAddress address, int port)
        {
            // TCPAndUDP creates both listeners on the same address and port number, which TCP and
            // UDP can share. A protocol value not listed here leaves both sockets null, so the
            // server never listens.
            switch (protocol)
            {
                case eMineListenerProtocol.TCPAndUDP:
                    TCPSocket = new MineTCPSocket(this, address, port);
                    UDPSocket = new MineUDPSocket(this, address, port);
                    break;
                case eMineListenerProtocol.TCP:
                    TCPSocket = new MineTCPSocket(this, address, port);
                    break;
                case eMineListenerProtocol.UDP:
                    UDPSocket = new MineUDPSocket(this, address, port);
                    break;
            }
        }

        #endregion Constructors 

        #region Methods (25) 

        // Public Methods (12) 

        /// <summary>
        /// Starts the server.
        /// </summary>
        public void StartServer()
        {
            //Start Service
            if (TCPSocket != null) TCPSocket.StartTCPListeners();
            if (UDPSocket != null) UDPSocket.StartUDPListeners();
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void StopServer()
        {
            if (TCPSocket != null)
            {
                TCPSocket.StopTCPListeners();
            }
            if (UDPSocket != null)
            {
                UDPSocket.StopUDPListeners();
            }
        }

        /// <summary>
        /// Registers the gateway.
        /// </summary>
        /// <param name="gateway">The gateway.</param>
        public void RegisterGateway(Gateway gateway)
        {
            // Because IDs below 1 are rejected, a GatewayID of 0 can never match a registered
            // gateway.
            if (gateway == null) throw new ArgumentNullException("gateway");
            if (gateway.GatewayID < 1) throw new ArgumentException("Invalid GatewayID");

            // A duplicate ID is refused rather than replacing the existing entry, so
            // re-registering a gateway requires RemoveGateway first.
            if (FindGateway(gateway.GatewayID) != null)
                throw new ArgumentException(string.Format("GatewayID {0} is already registered", gateway.GatewayID), "gateway");

            _Gateways.Add(gateway);
        }

        /// <summary>
        /// Removes the gateway.
        /// </summary>
        /// <param name="gatewayID">The gateway ID.</param>
        public void RemoveGateway(uint gatewayID)
        {
            // For an unknown ID, FindGateway gives null and List.Remove(null) just returns false,
            // so removing an absent gateway does nothing.
            _Gateways.Remove(FindGateway(gatewayID));
        }

        /// <summary>
        /// Finds the gateway.
        /// </summary>
        /// <param name="gatewayID">The gateway ID.</param>
        /// <returns></returns>
        public Gateway FindGateway(uint gatewayID)
        {
            // Returns null when no gateway matches; every caller in this class either checks for
            // null or tolerates it.
            return _Gateways.FirstOrDefault(o => o.GatewayID == gatewayID);
        }

        /// <summary>
        /// Registers the sensor.
        /// </summary>
        /// <param name="gatewayID">The gateway ID.</param>
        /// <param name="sensor">The sensor.</param>
        /// <exception cref="System.ArgumentNullException">sensor</exception>
        /// <exception cref="System.ArgumentException">
        /// Invalid SensorID
        /// </exception>
        public void RegisterSensor(uint gatewayID, Sensor sensor)
        {
            if (sensor == null) throw new ArgumentNullException("sensor");
            // Rejecting SensorID 0 is what lets the assignment test below treat 0 as "not found".
            if (sensor.SensorID < 1) throw new ArgumentException("Invalid SensorID");

            // The gateway must already be registered; a sensor cannot be registered without one.
            var gateway = FindGateway(gatewayID);
            if (gateway == null)
                throw new ArgumentException(string.Format("GatewayID {0} is not registered", gatewayID), "gatewayID");
            // List.Find returns the default 0 when no element matches, and IDs below 1 were
            // rejected above, so a nonzero result means the sensor is already assigned to this
            // gateway. Assigning it to a different gateway is allowed.
            if (gateway.AssignedSensors.Find(id => id == sensor.SensorID) != 0)
                throw new ArgumentException(string.Format("SensorID {0} is already assigned to gatewayID {1}", sensor.SensorID, gatewayID), "sensor");

            // Only the first Sensor object registered under an ID is kept; a later object with the
            // same ID is ignored, but the assignment to this gateway still happens.
            if (FindSensor(sensor.SensorID) == null)
                _Sensors.Add(sensor);

            // Assignment follows the _Sensors update, so an ID assigned through this method always
            // has a Sensor that RetrieveMessages and SensorIDList can find.
            gateway.AssignSensor(sensor.SensorID);
        }

        /// <summary>
        /// Removes the sensor.
        /// </summary>
        /// <param name="sensorID">The sensor ID.</param>
        public void RemoveSensor(uint sensorID)
        {
            // Unassigning from every gateway before dropping the Sensor keeps gateway lists from
            // naming a sensor that FindSensor can no longer return. For an unknown ID, both steps
            // do nothing.
            foreach (Gateway gateway in _Gateways)
            {
                gateway.RemoveSensor(sensorID);
            }

            _Sensors.Remove(FindSensor(sensorID));
        }

        /// <summary>
        /// Finds the sensor.
        /// </summary>
        /// <param name="sensorID">The sensor ID.</param>
        /// <returns></returns>
        public Sensor FindSensor(uint sensorID)
        {
            // Returns null when the sensor is absent; ProcessMessage relies on that to raise
            // UnknownSensor instead of reporting the reading.
            return _Sensors.FirstOrDefault(o => o.SensorID == sensorID);
        }

        /// <summary>
        /// Enqueues the command.
        /// </summary>
        /// <param name="sensorID">The sensor ID.</param>
        /// <param name="commandFrame">The command frame.</param>
        /// <param name="isUrgent">if set to <c>true</c> [is urgent].</param>
        /// <exception cref="System.ArgumentException">Sensor not found</exception>
        public void EnqueueCommand(uint sensorID, byte[] commandFrame, bool isUrgent)
        {
            var sensor = FindSensor(sensorID);
            if (sensor == null) throw new ArgumentException("Sensor not found");

            // Commands are queued in arrival order. RetrieveMessages sends them from the front,
            // and HandleActionControlAck removes the front one per ack, so each command stays
            // queued until it is acknowledged.
            sensor.ActionControlCommands.Add(commandFrame);
            // Without this flag, RetrieveMessages skips the sensor's queue entirely.
            sensor.PendingActionControlCommand = true;

            // Urgency marks the sensor and every gateway it is assigned to. ProcessPacket clears a
            // gateway's HasUrgentTraffic after sending it down messages, then persists that
            // gateway.
            if (isUrgent)
            {
                if (!sensor.ActionControlCommandIsUrgent)
                    sensor.ActionControlCommandIsUrgent = true;

                foreach (Gateway gateway in _Gateways)
                {
                    if (gateway.AssignedSensors.Contains(sensorID))
                        gateway.HasUrgentTraffic = true;
                }
            }
        }

        /// <summary>
        /// Clears the command queue.
        /// </summary>
        /// <param name="sensorID">The sensor ID.</param>
        /// <exception cref="System.ArgumentException">Sensor not found</exception>
        public void ClearCommandQueue(uint sensorID)
        {
            var sensor = FindSensor(sensorID);
            if (sensor == null) throw new ArgumentException("Sensor not found");

            // Drops every queued frame and the urgent mark; PendingActionControlCommand is left as
            // it is, and with an empty list RetrieveMessages adds nothing for this sensor.
            sensor.ActionControlCommands.Clear();
            sensor.ActionControlCommandIsUrgent = false;
        }

        // Protected and Private Methods (11) 

        internal Gateway FindGatewayByExternalIdentifier(string externalIdentifier)
        {
            // Compares against the identifier RecordGatewayStartup stores: hex MAC text, or, for
            // CGW2, a number, a bar and ten payload characters.
            return _Gateways.FirstOrDefault(o => o.ExternalIdentifier == externalIdentifier);
        }

        /// <summary>
        /// TCP entry point: the reply is written to the client's stream, and no UDP endpoint is
        /// needed.
        /// </summary>
        internal void ProcessPacket(InboundPacket packet, Gateway sensorGateway, NetworkStream clientStream)
        {
            ProcessPacket(packet, sensorGateway, clientStream, null, null);
        }
        /// <summary>
        /// UDP entry point: with no stream, the reply goes back through the listener's socket to
        /// the sender's endpoint.
        /// </summary>
        internal void ProcessPacket(InboundPacket packet, Gateway sensorGateway, IPEndPoint clientEndPoint, UdpClient udpListener)
        {
            ProcessPacket(packet, sensorGateway, null, clientEndPoint, udpListener);
        }
        /// <summary>
        /// Handles one inbound packet from start to finish: build the reply header, dispatch on the
        /// response code, send the reply, then raise the persistence and gateway-message events.
        /// Any exception thrown inside is logged and not rethrown, so it does not reach the calling
        /// socket code.
        /// </summary>
        internal void ProcessPacket(InboundPacket packet, Gateway sensorGateway, NetworkStream clientStream, IPEndPoint clientEndPoint, UdpClient udpListener)
        {
            try
            {
                // Set by the cases that change gateway state that must be stored; PersistGateway
                // is raised only after the reply has been sent.
                bool persistGateway = false;

                // The header echoes the request's response code in byte 14. UpdateResponse,
                // GetNetworkResetCommand and GetGatewayConfiguration overwrite that byte in this
                // same array before it is copied into a reply.
                byte[] ResponseHeader = this.ResponseHeader(packet);
                byte[] ResponseBuffer = null;

                GatewayMessage gatewayMessage = new GatewayMessage();
                // A retransmission is recognised only when the gateway repeats the previous
                // nonzero sequence number. Example: sequences 7 then 7 mark the second packet as a
                // duplicate, but 0 then 0 do not. A duplicate is still answered, but its messages
                // are not processed and no GatewayMessage event is raised.
                bool IsDuplicatePacket = packet.Sequence != 0 && sensorGateway.LastSequence == packet.Sequence;
                if (!IsDuplicatePacket)
                {
                    gatewayMessage.GatewayID = sensorGateway.GatewayID;
                    gatewayMessage.Power = packet.Power;
                    gatewayMessage.MessageType = packet.Response;
                    // For codes 7 and above, the message count is left unset in the event record.
                    if (gatewayMessage.MessageType < 7)
                        gatewayMessage.MessageCount = packet.MessageCount;
                    gatewayMessage.ReceivedDate = DateTime.UtcNow;

                    // Recorded only for new packets, so the next duplicate test compares against
                    // the last packet actually processed.
                    sensorGateway.LastSequence = packet.Sequence;
                }
                switch (packet.Response)
                {
                    // Code 0 uploads sensor messages. While the gateway flags more to come, only
                    // an empty ack goes back; on the last packet the reply becomes a code 1
                    // downlink page.
                    case 0:
                        if (!IsDuplicatePacket)
                        {
                            ProcessMessages(packet, sensorGateway);
                        }
                        if (packet.More)
                        {
                            ResponseBuffer = ReturnEmptyAck(ResponseHeader);
                        }
                        else
                        {
                            UpdateResponse(ResponseHeader, 1);
                            // Zeroing the count makes RetrieveMessages start from the first
                            // pending item, because on a code 0 packet the count described
                            // uploaded messages, not items already delivered.
                            packet.MessageCount = 0;
                            ResponseBuffer = SendDownMessages(packet, sensorGateway, ResponseHeader, ResponseBuffer, clientStream);
                            // Urgent traffic has now been offered, so the flag is cleared and the
                            // gateway is persisted to store that change.
                            if (sensorGateway.HasUrgentTraffic)
                            {
                                sensorGateway.HasUrgentTraffic = false;
                                persistGateway = true;
                            }

                        }
                        break;
                    // Code 1 asks for the next downlink page; packet.MessageCount is left as sent,
                    // and RetrieveMessages skips that many items already delivered.
                    case 1:
                        ResponseBuffer = SendDownMessages(packet, sensorGateway, ResponseHeader, ResponseBuffer, clientStream);
                        if (sensorGateway.HasUrgentTraffic)
                        {
                            sensorGateway.HasUrgentTraffic = false;
                            persistGateway = true;
                        }
                        break;
                    // Code 2 pages through the gateway's sorted sensor IDs, again skipping
                    // packet.MessageCount entries.
                    case 2:
                        ResponseBuffer = SensorIDList(sensorGateway, packet, ResponseHeader);
                        break;
                    // Code 3 acknowledges the configuration page sent by GetGatewayConfiguration,
                    // so the pending-configuration flag is cleared and stored.
                    case 3:
                        sensorGateway.IsDirty = false;
                        ResponseBuffer = ReturnZeroAck(ResponseHeader);
                        persistGateway = true;
                        break;
                    // Code 4 acknowledges the reset sent by GetNetworkResetCommand; clearing the
                    // request stops GatewayUpdates from sending it again.
                    case 4:
                        sensorGateway.SendResetNetworkRequest = false;
                        ResponseBuffer = ReturnZeroAck(ResponseHeader);
                        persistGateway = true;
                        break;
                    // Code 5 needs only an ack, but the gateway is still persisted.
                    case 5:
                        ResponseBuffer = ReturnEmptyAck(ResponseHeader);
                        persistGateway = true;
                        break;
                    // Code 8 carries the gateway's own configuration page, which overwrites the
                    // stored settings.
                    case 8:
                        ResponseBuffer = SaveGatewayConfiguration(sensorGateway, ResponseHeader, packet.Message, packet.Version);
                        persistGateway = true;
                        break;
                    case 10:
                        ResponseBuffer = ReturnEmptyAck(ResponseHeader);
                        break;
                    // Code 11 is a startup: the firmware version and identifier are recorded
                    // before the startup reply is built.
                    case 11:
                        RecordGatewayStartup(sensorGateway, packet);
                        ResponseBuffer = ReturnStartupPacket(sensorGateway, ResponseHeader);
                        persistGateway = true;
                        break;
                    // Any other code is logged and answered with a code 0 ack, so the gateway
                    // still receives a reply.
                    default:
                        OnLogException(new Exception("Unrecognized Command: " + packet.Response), "MineServer.ProcessPacket(InboundPacket packet, Gateway sensorGateway, NetworkStream clientStream, IPEndPoint clientEndPoint, UdpClient udpListener)");
                        ResponseBuffer = ReturnZeroAck(ResponseHeader);
                        break;
                }
                if (ResponseBuffer != null)
                {
                    // A non-null stream means the TCP overload was used; otherwise the UDP
                    // listener and endpoint must both be set.
                    if (clientStream != null)
                    {
                        clientStream.Write(ResponseBuffer, 0, ResponseBuffer.Length);
                        clientStream.Flush();
                    }
                    else
                    {
                        // Sending through the listener's own socket makes the reply leave from the
                        // port the gateway sent to.
                        udpListener.Client.SendTo(ResponseBuffer, clientEndPoint);
                    }
                }
                // Persistence and the message event come after the reply is written, so subscriber
                // work does not delay the gateway's answer; exceptions thrown by subscribers are
                // caught in RaiseEventHelper.
                if (persistGateway) OnPersistGateway(sensorGateway);
                if (!IsDuplicatePacket)
                {
                    OnGatewayMessage(gatewayMessage);
                }
            }
            catch (Exception ex)
            {
                OnLogException(ex, "MineServer.ProcessPacket(InboundPacket packet, Gateway sensorGateway, NetworkStream clientStream, IPEndPoint clientEndPoint, UdpClient udpListener)");
            }
        }


        #region Process Messages
        /// <summary>
        /// Decodes the frames of a data upload and reports the data readings as one batch. Frames
        /// start at byte 16, after the header, and ParseMessage advances index past each one.
        /// messageCount counts parse attempts, including those that return null, so the loop stops
        /// after packet.MessageCount attempts or at the end of the buffer.
        /// </summary>
        private void ProcessMessages(InboundPacket packet, Gateway gateway)
        {
            List<SensorMessage> processedMessages = new List<SensorMessage>();
            try
            {


                //This is to keep track of the messages
                int messageCount = 0;
                //This is the light weight packet data.transactions and supervisory use response codes (the rest of the header should already be parsed out)


                //This is where we start out data
                int index = 16;
                // A radio firmware major version of 1 selects protocol 1; any other major version
                // selects 2, and the value is stamped on each parsed MSAPI.
                int protocolVersion = gateway.RadioFirmwareVersion.ToVersion().Major == 1 ? 1 : 2;
                while (messageCount < packet.MessageCount && index < packet.Message.Length)
                {
                    messageCount++;

                    MSAPI msg = ParseMessage(packet.Message, packet.GatewayID, protocolVersion, ref index);
                    if (msg != null)
                    {
                        ProcessMessage(msg, processedMessages);
                    }
                }
                // One event per packet, and none when no registered sensor sent data.
                if (processedMessages.Count > 0)
                    OnSensorMessages(processedMessages, gateway.GatewayID);
            }
            catch (Exception ex)
            {
                OnLogException(ex, "MineServer.ProcessMessages(InboundPacket packet)");
            }

        }
        /// <summary>
        /// Reads one message at index: four bytes of seconds since the epoch set in the code, then
        /// a modem frame that begins with the start delimiter, whose next byte is the frame length
        /// minus 3. On success, index moves past both parts; on any failure, it moves by one byte,
        /// so the next call tries one byte further on.
        /// </summary>
        private MSAPI ParseMessage(byte[] buffer, long APNID, int protocolVersion, ref int index)
        {
            int length = 0;
            try
            {
                // Loop each frame until BelvadorSensorNET cannot rebuild the frame, or the rebuild is not successful. 
                // Rebuild is not successful if either no minimal modem frame or no checksum at time of rebuild.
                // making sure the messageheader is good

                if (buffer[index + 4] != MSAPI.START_FRAME_DELIMINATOR)
                    length = 0;
                else
                {
                    //the total length of the modem frame
                    length = Convert.ToInt32(buffer[index + 5]) + 3;
                    // Example: a length byte of 10 gives a 13-byte frame copied from index+4;
                    // after a good CRC, index advances by 17, covering the frame plus its
                    // four-byte timestamp.
                    try {
                        byte[] newBuffer = new byte[length];

                        //make sure to just wrap our value we want
                        Array.Copy(buffer, index + 4, newBuffer, 0, length);


                        // The copy holds only this frame, so MSAPI and its CRC check see no bytes
                        // of the following message.
                        MSAPI msg = new MSAPI(newBuffer);
                        // A frame whose CRC does not match is logged in hex and skipped by a
                        // single byte rather than by its declared length.
                        if (msg.CalcFrameCRC() != msg.FrameCRC)
                        {
                            string hexFrame = BitConverter.ToString(newBuffer);
                            hexFrame = hexFrame.Replace("-", "");
                            OnLogException(new Exception("CRC failed for packet- " + hexFrame), "MineServer.ParseMessage(byte[] message, int StartIndex, long APNID)");
                            //increment index for next message
                            index++;
                            return null;
                        }

                        // The timestamp occupies the four bytes before the delimiter and is read
                        // in the machine's byte order. Example: 86400 seconds gives midnight one
                        // day after the epoch.
                        UInt32 SDate = BitConverter.ToUInt32(buffer, index);
                        msg.MessageDate = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(SDate);

                        // APNID is the packet's gateway ID; ProcessMessage converts it back to
                        // uint to check that acks belong to sensors of this gateway.
                        msg.APNID = APNID;
                        msg.ProtocolVersion = protocolVersion;
                        //increment index for next message
                        index += length + 4;
                        return msg;
                    }catch(Exception ex)
                    {
                        // An inner failure, such as a declared length running past the end of the
                        // buffer, falls through to the one-byte step below.
                        OnLogException(ex, "MineServer.ParseMessage(byte[] message, int StartIndex, long APNID) -> Inner || ");
                    }


                }
            }
            catch(Exception ex)
            {
                OnLogException(ex, string.Format("MineServer.ParseMessage(byte[] message, int StartIndex, long APNID) || Index({0}) || APNID({1}) || Message{2} || ", index, APNID, buffer.ToString()));
            }
            //increment index for next message
            index++;
            return null;
        }
        /// <summary>
        /// Routes one decoded frame: data messages become SensorMessage records for registered
        /// sensors, and all other commands go to the frame's own handler, with ack callbacks
        /// attached only for the duration of that call.
        /// </summary>
        private void ProcessMessage(MSAPI msg, List<SensorMessage> messageList)
        {
            //Gateway Noise message breaks regular process MSG - should not have to add this if parser was working properly
            if (msg.frame[0] == MSAPI.START_FRAME_DELIMINATOR && msg.frame[1] == 0x03 && msg.frame[3] == 0xff)
                return;

            try
            {
                Int64 iLongAddy = msg.ExtractCMDAddress();
                // Data messages carry sensor data and become SensorMessage records;
                // everything else is handed to RX_SHandler, which reports acknowledgements through
                // events.
                if (msg.Command == MSAPI.CMD_DATA_MESSAGE || msg.Command == MSAPI.CMD_DATA_MESSAGE_DL)
                {
                    SensorMessage sensorMessage = new SensorMessage(Convert.ToUInt32(msg.DM_SensorID), msg.DM_NodeDesc, msg.DM_MessageDate, msg.DM_State, msg.DM_RssiInbound, msg.DM_Voltage, msg.DM_RawData);
                    // A reading from an unregistered sensor raises UnknownSensor, with its node
                    // description as the application, and is not added to the batch.
                    if (FindSensor(sensorMessage.SensorID) == null)
                        OnUnknownSensor(sensorMessage.SensorID, (eSensorApplication)msg.DM_NodeDesc);
                    else
                        messageList.Add(sensorMessage);
                }
                else
                {
                    // Each handler below checks the ack's sensor against this gateway's
                    // assignments, so an ack naming a sensor of another gateway changes nothing.
                    uint gatewayID = Convert.ToUInt32(msg.APNID);
                    EventHandler<WriteConfigEventArgs> writeDataAck = (s, e) => { if (IsAssignedSensor(gatewayID, Convert.ToUInt32(e.SensorID))) HandleWriteDataAck(s, e); };
                    EventHandler<ReadConfigEventArgs> readDataAck = (s, e) => { if (IsAssignedSensor(gatewayID, Convert.ToUInt32(e.SensorID))) HandleReadDataAck(s, e); };
                    EventHandler<ActionCtrlEventArgs> actionControlAck = (s, e) => { if (IsAssignedSensor(gatewayID, Convert.ToUInt32(e.SID))) HandleActionControlAck(s, e); };

                    // The handlers are held in locals so that the very same delegate instances can
                    // be detached after RX_SHandler returns.
                    msg.WriteDataAck += writeDataAck;
                    msg.ReadDataAck += readDataAck;
                    msg.ACTLAck += actionControlAck;
                    msg.ParentMsg += new EventHandler<ParentMessageEventArgs>(HandleParentMessage);

                    // Any ack events fire during this call, while the handlers are attached.
                    string messageString = msg.RX_SHandler();

                    msg.WriteDataAck -= writeDataAck;
                    msg.ReadDataAck -= readDataAck;
                    msg.ACTLAck -= actionControlAck;
                    // A new delegate for the same method and target compares equal to the one
                    // added above, so this removes it.
                    msg.ParentMsg -= new EventHandler<ParentMessageEventArgs>(HandleParentMessage);
                }
            }
            catch (Exception ex)
            {
                // When a frame exists, the log includes its raw bytes in hex, tying the failure to
                // the data received.
                if (msg == null || msg.frame == null)
                {
                    OnLogException(new Exception("MSG is NULL", ex), "MineServer.ProcessMessage(MSAPI msg)");
                }
                else
                {
                    string frame = string.Format("MSG Frame: {0}", BitConverter.ToString(msg.frame).Replace("-", String.Empty));
                    OnLogException(new Exception(frame, ex), "MineServer.ProcessMessage(MSAPI msg)");
                }
            }
        }
        /// <summary>
        /// True only when the gateway is registered and lists the sensor; an unknown gateway gives
        /// false instead of throwing.
        /// </summary>
        private bool IsAssignedSensor(uint gatewayID, uint sensorID)
        {
            Gateway gateway = FindGateway(gatewayID);
            return gateway != null && gateway.AssignedSensors.Contains(sensorID);
        }
        /// <summary>
        /// A write ack clears the dirty flag of the acknowledged section, so RetrieveMessages stops
        /// resending it. A section outside the four listed clears no flag, but the sensor is still
        /// persisted.
        /// </summary>
        private void HandleWriteDataAck(object sender, WriteConfigEventArgs e)
        {
            Sensor sensor = FindSensor(Convert.ToUInt32(e.SensorID));
            if (sensor == null) return;
            switch ((eConfigSection)e.ConfigSection)
            {
                case eConfigSection.General_1:
                    sensor.GeneralConfig1Dirty = false;
                    break;
                case eConfigSection.General_2:
                    sensor.GeneralConfig2Dirty = false;
                    break;
                case eConfigSection.Profile_1:
                    sensor.ProfileConfig1Dirty = false;
                    break;
                case eConfigSection.Profile_2:
                    sensor.ProfileConfig2Dirty = false;
                    break;
            }
            OnPersistSensor(sensor);
        }
        private void HandleReadDataAck(object sender, ReadConfigEventArgs e)
        {
            Sensor sensor = FindSensor(Convert.ToUInt32(e.SensorID));
            if (sensor == null) return;
            // The read-back data replaces the sensor's stored copy of that section, and the sensor
            // is persisted.
            sensor.FillConfig((eConfigSection)e.ConfigSection, e.Data);
            OnPersistSensor(sensor);
        }
        private void HandleActionControlAck(object sender, ActionCtrlEventArgs e)
        {
            Sensor sensor = FindSensor(Convert.ToUInt32(e.SID));
            if (sensor == null) return;
            // An action ack consumes the oldest queued command only; the queue is treated as
            // first-in first-out, and stays pending while commands remain after it.
            sensor.PendingActionControlCommand = sensor.ActionControlCommands.Count > 1;
            // Example: with three queued commands, Pending stays true and two remain; with one,
            // Pending becomes false and none remain; an ack against an empty queue removes nothing
            // but still clears both flags.
            if (sensor.ActionControlCommands.Count > 0)
                sensor.ActionControlCommands.RemoveAt(0);
            sensor.ActionControlCommandIsUrgent = false;
            OnPersistSensor(sensor);
        }
        private void HandleParentMessage(object sender, ParentMessageEventArgs e)
        {
        }
        #endregion //Process Messages

        #region Send Down Messages

        /// <summary>
        /// Gateway-level work comes first: when GatewayUpdates returns a configuration or reset
        /// reply, no sensor messages go down in that reply.
        /// </summary>
        private byte[] SendDownMessages(InboundPacket packet, Gateway sensorGateway, byte[] Header, byte[] ResponseBuffer, NetworkStream clientStream)
        {
            //Updates
            ResponseBuffer = GatewayUpdates(sensorGateway, Header, packet.Security);

            //Messages
            if (ResponseBuffer == null) ResponseBuffer = RetrieveMessages(sensorGateway, packet, Header);
            return ResponseBuffer;
        }

        /// <summary>
        /// Configuration wins over a reset when both are pending. Each flag is cleared only when
        /// the gateway answers with code 3 or 4 (or code 8 for configuration), so the same reply
        /// repeats on every downlink request until then.
        /// </summary>
        private byte[] GatewayUpdates(Gateway gateway, byte[] header, long apnCSNetID)
        {
            //send registers
            if (gateway.IsDirty)
            {
                return GetGatewayConfiguration(gateway, header);
            }
            //send update
            else if (gateway.SendResetNetworkRequest)
            {
                return GetNetworkResetCommand(header);
            }
            return null;
        }

        /// <summary>
        /// Builds a header-only reset reply: code 4 goes into the shared header, two zero count
        /// bytes follow, and byte 15, the more flag, is cleared.
        /// </summary>
        private byte[] GetNetworkResetCommand(byte[] header)
        {
            header[14] = 4;
            byte[] responseBuffer = new byte[header.Length + 2];
            Array.Copy(header, 0, responseBuffer, 0, header.Length);
            responseBuffer[15] = 0;
            return responseBuffer;
        }

        /// <summary>
        /// Serialises the server's view of the gateway into a 512-byte page after the header and
        /// two zero count bytes, with byte 14 set to 3. The page is pre-filled with 0xFF, then the
        /// fields for the gateway type are written at fixed offsets, and untouched bytes stay 0xFF.
        /// Intervals are stored in minutes and sent in seconds; for example, a ReportInterval of 5
        /// becomes 300.
        /// </summary>
        private byte[] GetGatewayConfiguration(Gateway gateway, byte[] header)
        {
            header[14] = 3;

            byte[] responseBuffer;
            byte[] serverHostIP;

            switch (gateway.GatewayType)
            {

                // USB and any gateway type not listed below share this layout.
                case eGatewayType.USB:
                default:
                    responseBuffer = new byte[header.Length + 2 + 512];
                    Array.Copy(header, 0, responseBuffer, 0, header.Length);

                    for (int i = 0; i < 512; i++)
                        responseBuffer[header.Length + 2 + i] = 0xFF;

                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(0xFFFFFFFF)), 0, responseBuffer, header.Length + 2 + 4, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0xFFFF)), 0, responseBuffer, header.Length + 2 + 8, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, responseBuffer, header.Length + 2 + 10, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, responseBuffer, header.Length + 2 + 12, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, responseBuffer, header.Length + 2 + 32, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, responseBuffer, header.Length + 2 + 36, 2);
                    // The host goes at page offset 256, either as five IP bytes ending in 0 or as
                    // a null-terminated ASCII name, whichever ParseIP produces.
                    Array.Copy(ParseIP(gateway.ServerHostAddress), 0, responseBuffer, header.Length + 2 + 256, ParseIP(gateway.ServerHostAddress).Length);
                    break;

                // Ethernet gateways also receive their network addresses, each copied as the first
                // four bytes of the ParseIP result, plus fixed values that do not depend on the
                // gateway's settings.
                case eGatewayType.Ethernet_3_0:
                    responseBuffer = new byte[header.Length + 2 + 512];
                    Array.Copy(header, 0, responseBuffer, 0, header.Length);

                    for (int i = 0; i < 512; i++)
                        responseBuffer[header.Length + 2 + i] = 0xFF;

                    serverHostIP = ParseIP(gateway.ServerHostAddress);

                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(0xFFFFFFFF)), 0, responseBuffer, header.Length + 2 + 4, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0xFFFF)), 0, responseBuffer, header.Length + 2 + 8, 2);
                    Array.Copy(ParseIP(gateway.GatewayIP), 0, responseBuffer, header.Length + 2 + 12, 4); 
                    Array.Copy(ParseIP(gateway.GatewaySubnet), 0, responseBuffer, header.Length + 2 + 16, 4);
                    Array.Copy(ParseIP(gateway.GatewayDNS), 0, responseBuffer, header.Length + 2 + 20, 4);
                    Array.Copy(ParseIP(gateway.SecondaryDNS), 0, responseBuffer, header.Length + 2 + 24, 4);
                    Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, responseBuffer, header.Length + 2 + 28, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(43200)), 0, responseBuffer, header.Length + 2 + 32, 4);
                    responseBuffer[header.Length + 2 + 36] = Convert.ToByte(0x01);
                    responseBuffer[header.Length + 2 + 37] = Convert.ToByte(0x00);
                    responseBuffer[header.Length + 2 + 38] = Convert.ToByte(0x00);
                    responseBuffer[header.Length + 2 + 39] = 0x00;
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(60)), 0, responseBuffer, header.Length + 2 + 40, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(3500)), 0, responseBuffer, header.Length + 2 + 42, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(300)), 0, responseBuffer, header.Length + 2 + 44, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(502)), 0, responseBuffer, header.Length + 2 + 46, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(161)), 0, responseBuffer, header.Length + 2 + 64, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(161)), 0, responseBuffer, header.Length + 2 + 66, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(161)), 0, responseBuffer, header.Length + 2 + 68, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(161)), 0, responseBuffer, header.Length + 2 + 70, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responseBuffer, header.Length + 2 + 72, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responseBuffer, header.Length + 2 + 74, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responseBuffer, header.Length + 2 + 76, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responseBuffer, header.Length + 2 + 78, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, responseBuffer, header.Length + 2 + 80, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, responseBuffer, header.Length + 2 + 84, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, responseBuffer, header.Length + 2 + 88, 2);
                    // The port is written at two offsets, and the host further down is written at
                    // both 256 and 384.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, responseBuffer, header.Length + 2 + 90, 2); 
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, responseBuffer, header.Length + 2 + 92, 2);
                    // PollInterval is also sent in seconds, but in only two bytes.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, responseBuffer, header.Length + 2 + 94, 2);
                    Array.Copy(serverHostIP, 0, responseBuffer, header.Length + 2 + 256, serverHostIP.Length);
                    Array.Copy(serverHostIP, 0, responseBuffer, header.Length + 2 + 384, serverHostIP.Length);
                    break;
                // CGW2 uses a compact layout, with the host at offsets 64 and 256 and the port at
                // 20 and 22.
                case eGatewayType.CGW2:
                    responseBuffer = new byte[header.Length + 2 + 512];
                    Array.Copy(header, 0, responseBuffer, 0, header.Length);

                    for (int i = 0; i < 512; i++)
                        responseBuffer[header.Length + 2 + i] = 0xFF;

                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(0xFFFFFFFF)), 0, responseBuffer, header.Length + 2 + 4, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0xFFFF)), 0, responseBuffer, header.Length + 2 + 8, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, responseBuffer, header.Length + 2 + 10, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, responseBuffer, header.Length + 2 + 12, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, responseBuffer, header.Length + 2 + 16, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, responseBuffer, header.Length + 2 + 20, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, responseBuffer, header.Length + 2 + 22, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, responseBuffer, header.Length + 2 + 34, 2);
                    Array.Copy(ParseIP(gateway.ServerHostAddress), 0, responseBuffer, header.Length + 2 + 64, ParseIP(gateway.ServerHostAddress).Length);
                    Array.Copy(ParseIP(gateway.ServerHostAddress), 0, responseBuffer, header.Length + 2 + 256, ParseIP(gateway.ServerHostAddress).Length);
                    break;
            }

            // Byte 15 is the more flag; a configuration reply never asks for another page.
            responseBuffer[15] = 0;
            return responseBuffer;
        }


        /// <summary>
        /// Builds one page of downlink frames: dirty configuration sections first, then queued
        /// action commands, sensor by sensor. The first packet.MessageCount items are skipped as
        /// already delivered, and byte 15 is set when the page stops before exceeding 1024 bytes or
        /// after more than 290 frames, so the gateway asks for another page.
        /// </summary>
        private byte[] RetrieveMessages(Gateway gateway, InboundPacket packet, byte[] header)
        {
            using (MemoryStream memBuffer = new MemoryStream())
            {
                bool ExceededMaxMessageLength = false;
                int messageCount = 0;
                int finalMessageCount = 0;
                int messageSizeLimit = 1024; // 1k limit

                // Add messages up to list size to response buffer

                List<Sensor> assignedSensors = new List<Sensor>();
                // Sensors added by RegisterSensor are in _Sensors before they are assigned, and
                // RemoveSensor unassigns before removing, so these lookups find a Sensor for IDs
                // managed through this class.
                foreach (uint sensorID in gateway.AssignedSensors) assignedSensors.Add(FindSensor(sensorID));

                foreach (Sensor sensor in assignedSensors)
                {
                    if (sensor.GeneralConfig1Dirty)
                    {
                        // messageCount numbers every pending item in a fixed order across sensors,
                        // so an item keeps its position between requests while the pending set is
                        // unchanged. Example: a gateway reporting 3 items delivered receives item
                        // 4 onward.
                        messageCount++;
                        if (messageCount > packet.MessageCount)
                        {
                            MSAPI newMSG = new MSAPI(sensor.ConfigSection(eConfigSection.General_1), 0);
                            // A full page ends here and sets the more flag, so the gateway asks
                            // for the next page.
                            if ((memBuffer.Length + newMSG.frame.Length) > messageSizeLimit) { ExceededMaxMessageLength = true; break; }
                            finalMessageCount++;
                            memBuffer.Write(newMSG.frame, 0, newMSG.frame.Length);
                        }
                    }
                    if (sensor.GeneralConfig2Dirty)
                    {
                        messageCount++;
                        if (messageCount > packet.MessageCount)
                        {
                            MSAPI newMSG = new MSAPI(sensor.ConfigSection(eConfigSection.General_2), 0);
                            if ((memBuffer.Length + newMSG.frame.Length) > messageSizeLimit) { ExceededMaxMessageLength = true; break; }
                            finalMessageCount++;
                            memBuffer.Write(newMSG.frame, 0, newMSG.frame.Length);
                        }
                    }
                    if (sensor.ProfileConfig1Dirty)
                    {
                        messageCount++;
                        if (messageCount > packet.MessageCount)
                        {
                            MSAPI newMSG = new MSAPI(sensor.ConfigSection(eConfigSection.Profile_1), 0);
                            if ((memBuffer.Length + newMSG.frame.Length) > messageSizeLimit) { ExceededMaxMessageLength = true; break; }
                            finalMessageCount++;
                            memBuffer.Write(newMSG.frame, 0, newMSG.frame.Length);
                        }
                    }
                    if (sensor.ProfileConfig2Dirty)
                    {
                        messageCount++;
                        if (messageCount > packet.MessageCount)
                        {
                            MSAPI newMSG = new MSAPI(sensor.ConfigSection(eConfigSection.Profile_2), 0);
                            if ((memBuffer.Length + newMSG.frame.Length) > messageSizeLimit) { ExceededMaxMessageLength = true; break; }
                            finalMessageCount++;
                            memBuffer.Write(newMSG.frame, 0, newMSG.frame.Length);
                        }
                    }
                    // Each queued frame is wrapped in its own MSAPI; the queue itself is changed
                    // only by acks or by ClearCommandQueue, not here.
                    if (sensor.PendingActionControlCommand && sensor.ActionControlCommands != null)
                    {
                        bool firstActionCommand = true;
                        foreach (byte[] actionControlFrame in sensor.ActionControlCommands)
                        {
                            messageCount++;
                            if (messageCount > packet.MessageCount)
                            {
                                // Only the first command sent for an urgent sensor is marked
                                // urgent; the rest go with no options.
                                MSAPI newMSG = new MSAPI(actionControlFrame, (firstActionCommand && sensor.ActionControlCommandIsUrgent) ? MSAPI.OPTIONS_URGENT : MSAPI.OPTIONS_NONE);
                                if ((memBuffer.Length + newMSG.frame.Length) > messageSizeLimit) { ExceededMaxMessageLength = true; break; } //if we are over break
                                // Cleared only after a frame is actually written, so on a later
                                // page the first command written into that page is the one marked
                                // urgent.
                                firstActionCommand = false;
                                finalMessageCount++;
                                memBuffer.Write(newMSG.frame, 0, newMSG.frame.Length);

                                // Stopping after 291 frames also ends the sensor loop through the
                                // check below, which sets the more flag.
                                if (finalMessageCount > 290) break;
                            }
                        }
                    }

                    // A break inside the command loop leaves only that loop, so this check carries
                    // a full page out of the sensor loop; a break in a configuration block has
                    // already left it.
                    if (ExceededMaxMessageLength || finalMessageCount > 290)
                    {
                        ExceededMaxMessageLength = true;
                        break;
                    }

                }

                byte[] MessageData = memBuffer.ToArray();

                // Add final message count and more flag
                byte[] responseBuffer = new byte[header.Length + 2 + MessageData.Length];
                Array.Copy(header, 0, responseBuffer, 0, header.Length);
                // Bytes 16 and 17 hold the number of frames in this page, not the total pending;
                // byte 15 tells the gateway whether to ask again with code 1.
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(finalMessageCount)), 0, responseBuffer, header.Length, 2);
                Array.Copy(MessageData, 0, responseBuffer, header.Length + 2, MessageData.Length);
                responseBuffer[15] = Convert.ToByte(ExceededMaxMessageLength);
                return responseBuffer;
            }
        }


        /// <summary>
        /// Pages the gateway's assigned IDs in ascending order, skipping the first
        /// packet.MessageCount and sending at most 200 per reply as four-byte values after a
        /// two-byte count. Example: 450 assigned IDs give pages of 200, 200 and 50 for requests
        /// carrying counts 0, 200 and 400.
        /// </summary>
        private byte[] SensorIDList(Gateway gateway, InboundPacket packet, byte[] header)
        {

            bool ExceededMaxAssignedSensorsLength = false;
            int sensorCount = 0;

            List<Sensor> sensorList = new List<Sensor>();

            List<uint> assignedSensors = gateway.AssignedSensors.OrderBy(s => s).ToList();
            foreach (uint sensorID in assignedSensors)
            {
                sensorCount++;
                if (sensorCount > packet.MessageCount)
                {
                    Sensor sensor = FindSensor(sensorID);
                    // add sensorID to return list while checking size
                    sensorList.Add(sensor);
                    // The check runs after adding, so a full page holds exactly 200 IDs and sets
                    // the flag.
                    if (sensorList.Count > 199)
                    {
                        ExceededMaxAssignedSensorsLength = true;
                        break;
                    }
                }
            }

            byte[] responseBuffer = new byte[header.Length + 2 + sensorList.Count * 4];
            Array.Copy(header, 0, responseBuffer, 0, header.Length);

            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(sensorList.Count)), 0, responseBuffer, header.Length, 2);
            int i = header.Length + 2;
            foreach (Sensor sensor in sensorList)
            {
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(sensor.SensorID)), 0, responseBuffer, i, 4);
                i += 4;
            }

            if (gateway.RadioFirmwareVersion.ToVersion() >= new Version("2.2.0.0"))
            {
                responseBuffer[15] = Convert.ToByte(ExceededMaxAssignedSensorsLength);
            }

            return responseBuffer;
        }

        #endregion

        #region write configuration

        /// <summary>
        /// Copies a configuration page reported by the gateway into the Gateway object. Page fields
        /// start 16 bytes into the message; intervals arrive in seconds and are stored in minutes,
        /// so 300 gives a ReportInterval of 5.0, while NetworkListInterval uses integer division,
        /// so 90 gives 1.
        /// </summary>
        private byte[] SaveGatewayConfiguration(Gateway gateway, byte[] header, byte[] configurationPage, int commVersion)
        {
            int startIndex = 16;
            switch (gateway.GatewayType)
            {
                case eGatewayType.USB:
                default:
                    gateway.Port = BitConverter.ToUInt16(configurationPage, startIndex + 10);
                    gateway.ReportInterval = Convert.ToDouble(BitConverter.ToUInt32(configurationPage, startIndex + 12)) / 60;
                    gateway.NetworkListInterval = (int)(BitConverter.ToUInt32(configurationPage, startIndex + 32) / 60);
                    gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, startIndex + 36) != 0;
                    // Byte 276 is startIndex + 256 + 4, the fifth host byte: 0 there means four IP
                    // bytes followed by a terminator; anything else means a host name read up to
                    // 200 bytes or the first null, which needs a page of at least 472 bytes.
                    if (configurationPage[276] == 0)
                        gateway.ServerHostAddress = ExtractIP(configurationPage, startIndex + 256);
                    else
                        gateway.ServerHostAddress = ExtractNullTermString(configurationPage, startIndex + 256, 200);
                    break;

                case eGatewayType.Ethernet_3_0:
                    gateway.GatewayIP = ExtractIP(configurationPage, startIndex + 12);
                    gateway.GatewaySubnet = ExtractIP(configurationPage, startIndex + 16);
                    gateway.GatewayDNS = ExtractIP(configurationPage, startIndex + 20);
                    gateway.SecondaryDNS = ExtractIP(configurationPage, startIndex + 24);
                    gateway.DefaultRouterIP = ExtractIP(configurationPage, startIndex + 28);
                    gateway.ReportInterval = Convert.ToDouble(BitConverter.ToUInt32(configurationPage, startIndex + 80)) / 60;
                    gateway.NetworkListInterval = (int)(BitConverter.ToUInt32(configurationPage, startIndex + 84) / 60);
                    gateway.ObserveAware = Convert.ToBoolean(BitConverter.ToUInt16(configurationPage, startIndex + 88));
                    gateway.Port = BitConverter.ToUInt16(configurationPage, startIndex + 90);
                    gateway.PollInterval = BitConverter.ToUInt16(configurationPage, startIndex + 94) / 60.0;
                    // Same test as in the USB layout, written as an offset; here names are read up
                    // to 128 bytes.
                    if (configurationPage[startIndex + 256 + 4] == 0)
                        gateway.ServerHostAddress = ExtractIP(configurationPage, startIndex + 256);
                    else
                        gateway.ServerHostAddress = ExtractNullTermString(configurationPage, startIndex + 256, 128);
                    break;

                case eGatewayType.CGW2:
                    gateway.ObserveAware = Convert.ToBoolean(BitConverter.ToUInt16(configurationPage, startIndex + 10));
                    gateway.ReportInterval = Convert.ToDouble(BitConverter.ToUInt32(configurationPage, startIndex + 12)) / 60;
                    gateway.NetworkListInterval = (int)(BitConverter.ToUInt32(configurationPage, startIndex + 16) / 60);
                    gateway.Port = BitConverter.ToUInt16(configurationPage, startIndex + 20);
                    gateway.PollInterval = BitConverter.ToUInt16(configurationPage, startIndex + 34) / 60.0;
                    // Byte 84 is startIndex + 64 + 4, the fifth byte of the CGW2 host field.
                    if (configurationPage[84] == 0)
                        gateway.ServerHostAddress = ExtractIP(configurationPage, startIndex + 64);
                    else
                        gateway.ServerHostAddress = ExtractNullTermString(configurationPage, startIndex + 64, 200);
                    break;
            }

            // The stored settings now match what the gateway reported, so no configuration page
            // remains pending.
            gateway.IsDirty = false;
            return ReturnEmptyAck(header);
        }

        #endregion

        #region setup new gateway

        private void RecordGatewayStartup(Gateway sensorGateway, InboundPacket packet)
        {
            string firmwareVersion = string.Format("{0}.{1}.{2}.{3}", Convert.ToInt32(packet.Payload[0]), Convert.ToInt32(packet.Payload[1]), Convert.ToInt32(packet.Payload[2]), Convert.ToInt32(packet.Payload[3]));
            sensorGateway.GatewayFirmwareVersion = firmwareVersion;

            switch (sensorGateway.GatewayType)
            {
                case eGatewayType.USB:
                    break;
                case eGatewayType.CGW2:
                    // CGW2: an 8-byte number from payload bytes 4 to 11 in machine byte order,
                    // then a bar, then payload bytes 12 to 21, each taken as one character.
                    ulong capID = BitConverter.ToUInt64(packet.Payload, 4);
                    string externalIdentifier = capID.ToString() + "|";
                    for (int x = 12; x < 12 + 10; x++)
                        externalIdentifier += (char)packet.Payload[x];
                    sensorGateway.ExternalIdentifier = externalIdentifier;
                    break;
                case eGatewayType.Ethernet_3_0:
                    OnLogException(new Exception("Incorrect Gateway Type"), "RecordGatewayStartup");
                    // After logging an entry, six payload bytes from index 4 are stored as
                    // uppercase hex without separators, for example 001A2B3C4D5E.
                    byte[] eMACBytes = new byte[6];
                    Array.Copy(packet.Payload, 4, eMACBytes, 0, 6);
                    string eMAC = BitConverter.ToString(eMACBytes).Replace("-", "");
                    sensorGateway.ExternalIdentifier = eMAC;
                    break;
                default:
                    byte[] MACBytes = new byte[6];
                    Array.Copy(packet.Payload, 4, MACBytes, 0, 6);
                    string MAC = BitConverter.ToString(MACBytes).Replace("-", "");
                    // Other types build the same hex form but store it only when the packet's
                    // MessageCount is 4; otherwise the identifier is left as it was.
                    if (packet.MessageCount == 4)
                    {
                        sensorGateway.ExternalIdentifier = MAC;
                    }
                    break;
            }
        }

        /// <summary>
        /// The startup reply is the header, a zero count and 48 zero bytes.
        /// </summary>
        private byte[] ReturnStartupPacket(Gateway gateway, byte[] header)
        {
            byte[] responseBuffer = new byte[header.Length + 2 + 48];
            Array.Copy(header, 0, responseBuffer, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responseBuffer, header.Length, 2);
            return responseBuffer;
        }

        #endregion

        #region common response stuff

        /// <summary>
        /// Builds the 16-byte header shared by every reply. Version 1 puts four zero bytes and then
        /// the gateway ID; other versions put the gateway ID and then the Security value. Byte 8
        /// holds the version, byte 9 the sequence, bytes 10 to 13 the current seconds since the
        /// epoch, byte 14 the request's code, and byte 15 stays 0. If a value does not fit, such as
        /// a sequence above 255, the error is logged and null is returned.
        /// </summary>
        private byte[] ResponseHeader(InboundPacket packet)
        {
            try
            {
                byte[] header = new byte[16];

                if (packet.Version == 1)
                {
                    //Gateway ID -- custom prefix -- WiTap at 24 of 32 bits for padding
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(0)), 0, header, 0, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(packet.GatewayID)), 0, header, 4, 4);
                }
                else
                {
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(packet.GatewayID)), 0, header, 0, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(packet.Security)), 0, header, 4, 4);
                }

                //protocol/version
                header[8] = Convert.ToByte(packet.Version);

                //Sequence -- what ever the sensor sent us
                header[9] = Convert.ToByte(packet.Sequence);

                //Time Sync
                TimeSpan sinceEpoch = DateTime.UtcNow.Subtract(new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                // The cast truncates fractional seconds.
                uint seconds = (uint)sinceEpoch.TotalSeconds;

                Array.Copy(BitConverter.GetBytes(seconds), 0, header, 10, 4);

                //Response code - echo the request
                header[14] = Convert.ToByte(packet.Response);

                return header;
            }
            catch (Exception ex)
            {
                OnLogException(ex, "MineServer.ResponseHeader(InboundPacket packet)");
                return null;
            }
        }
        /// <summary>
        /// Overwrites the code in byte 14 through Convert.ToByte, so a code above 255 throws, is
        /// logged, and leaves the buffer unchanged; on little-endian machines the copied first byte
        /// of the short is its low byte.
        /// </summary>
        private void UpdateResponse(byte[] responseBuffer, int responseCommand)
        {
            try
            {
                Array.Copy(BitConverter.GetBytes((short)Convert.ToByte(responseCommand)), 0, responseBuffer, 14, 1);
            }
            catch (Exception ex)
            {
                OnLogException(ex, "MineServer.UpdateResponse(byte[] responseBuffer, int responseCommand)");
            }
        }
        /// <summary>
        /// Header plus two zero count bytes, with the code forced to 0 whatever was requested.
        /// </summary>
        private byte[] ReturnZeroAck(byte[] header)
        {
            byte[] responseBuffer = new byte[header.Length + 2];
            Array.Copy(header, 0, responseBuffer, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, responseBuffer, header.Length, 2);
            responseBuffer[14] = Convert.ToByte(0);
            return responseBuffer;
        }
        /// <summary>
        /// Header plus two zero count bytes, keeping the echoed or updated code in byte 14.
        /// </summary>
        private byte[] ReturnEmptyAck(byte[] header)
        {
            byte[] responseBuffer = new byte[header.Length + 2];
            Array.Copy(header, 0, responseBuffer, 0, header.Length);
            return responseBuffer;
        }

        #endregion

        #region helpers
        /// <summary>
        /// Values longer than maxLength are cut to maxLength; shorter ones leave zeros in the rest
        /// of the field.
        /// </summary>
        private static void FillVariableLengthConfig(ref byte[] configurationPage, int start, int maxLength, byte[] value)
        {
            byte[] fillVL = new byte[maxLength];

            Array.Copy(fillVL, 0, configurationPage, start, maxLength); //clear out any old data from a previous value
            Array.Copy(value, 0, configurationPage, start, value.Length > maxLength ? maxLength : value.Length); //write the new value
        }

        private string ExtractIP(byte[] bytes, int startIndex)
        {
            return bytes[startIndex] + "." + bytes[startIndex + 1] + "." +
                bytes[startIndex + 2] + "." + bytes[startIndex + 3];
        }
        private byte[] ParseIP(string hostAddress)
        {
            bool isIPAddress = false;
            byte[] rawValues;

            //verify IP address
            string[] values = (hostAddress ?? string.Empty).Split('.');
            if (values.Length == 4)
            {
                isIPAddress = true;
                foreach (string s in values)
                {
                    int n;
                    if (!int.TryParse(s, out n) || n < 0 || n > 255)
                    {
                        isIPAddress = false;
                        break;
                    }
                }
            }
            if (isIPAddress)
            {
                //IP
                rawValues = new byte[5];
                rawValues[0] = Convert.ToByte(Convert.ToInt32(values[0]));
                rawValues[1] = Convert.ToByte(Convert.ToInt32(values[1]));
                rawValues[2] = Convert.ToByte(Convert.ToInt32(values[2]));
                rawValues[3] = Convert.ToByte(Convert.ToInt32(values[3]));
                rawValues[4] = Convert.ToByte(0);
            }
            else if (String.IsNullOrEmpty(hostAddress))
            {
                rawValues = new byte[5];
                //Null data
                rawValues[0] = 0xFF;
                rawValues[1] = 0xFF;
                rawValues[2] = 0xFF;
                rawValues[3] = 0xFF; // sending 0.0.0.0 will cause the gateway to fail to write
                rawValues[4] = Convert.ToByte(0);
            }
            else
            {
                //Domain
                rawValues = NullTermString(hostAddress);
            }
            return rawValues;
        }

        /// <summary>
        /// ASCII encoding replaces non-ASCII characters with '?', and the extra array slot stays 0
        /// as the terminator.
        /// </summary>
        private byte[] NullTermString(string str)
        {
            byte[] hostBytes = System.Text.Encoding.ASCII.GetBytes(str);
            byte[] hostBytesTerm = new byte[hostBytes.Length + 1];
            Array.Copy(hostBytes, 0, hostBytesTerm, 0, hostBytes.Length);
            return hostBytesTerm;
        }

        /// <summary>
        /// Reads exactly length bytes, so startIndex + length must lie within the array, then keeps
        /// only the characters before the first null.
        /// </summary>
        private string ExtractNullTermString(byte[] bytes, int startIndex, int length)
        {

            System.Text.StringBuilder str = new System.Text.StringBuilder();
            char[] chars = System.Text.Encoding.ASCII.GetChars(bytes, startIndex, length);
            foreach (char c in chars)
            {
                if (c == 0x00)
                {
                    break;
                }
                str.Append(c);
            }

            return str.ToString();
        }
        #endregion

        #endregion Methods 

        #region Events (8) 

        /// <summary>
        /// Calls each subscriber separately so one failing handler does not stop the others; its
        /// exception is logged with the caller's method name, and a failure while logging is
        /// swallowed and not logged again so logging cannot recurse.
        /// </summary>
        private void RaiseEventHelper<T>(EventHandler<T> eventHandler, T eventArgs) where T : EventArgs
        {
            //Event will be null if there are no subscribers 
            if (eventHandler != null)
            {
                // Walking the invocation list lets each subscriber run inside its own try block.
                Delegate[] listeners = eventHandler.GetInvocationList();
                foreach (Delegate listener in listeners)
                {
                    EventHandler<T> itemToCall = (EventHandler<T>)listener;
                    try
                    {
                        itemToCall(this, eventArgs);
                    }
                    catch (Exception ex)
                    {
                        // A failing log subscriber is not logged again, which would call it anew.
                        if (eventArgs is HandleLogExceptionEventArgs) continue;
                        try
                        {
                            // StackFrame(1) is the frame of the method that called this helper,
                            // and its name tags the log entry.
                            OnLogException(ex, " MineServer." + new System.Diagnostics.StackFrame(1).GetMethod().Name);
                        }
                        catch { }
                    }
                }
            }
        }

        #region LogException
        // Delegate declaration.
        public event EventHandler<HandleLogExceptionEventArgs> LogException;

        // Wrap event invocations inside a protected virtual method
        // to allow derived classes to override the event invocation behavior
        protected internal virtual void OnLogException(Exception ex, string location)
        {
            // Failures caught throughout the server end here, with location naming the method that
            // caught them.
            RaiseEventHelper(LogException, new HandleLogExceptionEventArgs(ex, location));
        }
        #endregion

        #region PersistGateway
        // Delegate declaration.
        public event EventHandler<HandlePersistGatewayEventArgs> PersistGateway;

        /// <summary>
        /// Called when [persist gateway].
        /// </summary>
        /// <param name="gateway">The gateway.</param>
        protected virtual void OnPersistGateway(Gateway gateway)
        {
            // Raised by ProcessPacket after it changes flags or settings on the gateway.
            RaiseEventHelper(PersistGateway, new HandlePersistGatewayEventArgs(gateway));
        }
        #endregion

        #region PersistSensor
        // Delegate declaration.
        public event EventHandler<HandlePersistSensorEventArgs> PersistSensor;

        /// <summary>
        /// Called when [persist Sensor].
        /// </summary>
        /// <param name="sensor">The Sensor.</param>
        protected virtual void OnPersistSensor(Sensor sensor)
        {
            // Raised by the three ack handlers after they change a sensor.
            RaiseEventHelper(PersistSensor, new HandlePersistSensorEventArgs(sensor));
        }
        #endregion

        #region GatewayMessage
        // Delegate declaration.
        public event EventHandler<GatewayMessageEventArgs> GatewayMessage;


        // Wrap event invocations inside a protected virtual method
        // to allow derived classes to override the event invocation behavior
        protected virtual void OnGatewayMessage(GatewayMessage gatewayMessage)
        {
            // Raised once per non-duplicate packet, after its reply has been sent.
            RaiseEventHelper(GatewayMessage, new GatewayMessageEventArgs(gatewayMessage));
        }
        #endregion

        #region SensorMessage
        // Delegate declaration.
        public event EventHandler<SensorMessagesEventArgs> SensorMessage;

        // Wrap event invocations inside a protected virtual method
        // to allow derived classes to override the event invocation behavior
        protected virtual void OnSensorMessages(List<SensorMessage> sensorMessages, uint gatewayID)
        {
            // Carries the whole batch of data readings from one packet, together with the sending
            // gateway's ID.
            RaiseEventHelper(SensorMessage, new SensorMessagesEventArgs(sensorMessages, gatewayID));
        }
        #endregion

        #region UnknownGateway
        // Delegate declaration.
        public event EventHandler<UnknownGatewayEventArgs> UnknownGateway;

        // Raised by the sockets for a packet from a gateway that is not registered.
        protected internal virtual void OnUnknownGateway(uint gatewayID)
        {
            RaiseEventHelper(UnknownGateway, new UnknownGatewayEventArgs(gatewayID));
        }
        #endregion

        #region UnknownSensor
        // Delegate declaration.
        public event EventHandler<UnknownSensorEventArgs> UnknownSensor;

        // Raised for a data message from a sensor that is not registered.
        protected virtual void OnUnknownSensor(uint sensorID, eSensorApplication application)
        {
            RaiseEventHelper(UnknownSensor, new UnknownSensorEventArgs(sensorID, application));
        }
        #endregion

        #endregion Events 

    }

}
