/*
 * Receives gateway datagrams on one UDP endpoint through a chain of BeginReceive callbacks, each
 * arming the next before it handles its datagram. Datagrams under 16 bytes are text pings answered
 * with SendTo. Longer ones are parsed into an InboundPacket and checked against a shared list of
 * packets in progress, which drops a repeated gateway ID and sequence pair; the rest go to the
 * server instance with the sender's endpoint. A failed receive rebinds a new client to the same
 * local endpoint, and StopUDPListeners clears the listener field so late callbacks return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Belvador.Mine
{
    // Belvador Server socket for UDP traffic
    //_____________________________________
    // UDP Communication Class
    //_____________________________________
    internal class MineUDPSocket
    {
        #region Properties

        private IPAddress _IPAddress;
        private int _Port;
        private UdpClient _UDPListener;
        private MineServer _ServerInstance;
        /// <summary>
        /// Number of datagrams being handled, polled by StopUDPListeners while it waits.
        /// </summary>
        private volatile int _RunningClients = 0;
        /// <summary>
        /// Packets in progress, matched by gateway ID and sequence; every access goes through
        /// UdpConLock.
        /// </summary>
        private static List<InboundPacket> ActiveUDPConnections = new List<InboundPacket>();
        private object UdpConLock = new object();

        private IPAddress IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; }
        }
        private int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }
        private UdpClient UDPListener
        {
            get { return _UDPListener; }
            set { _UDPListener = value; }
        }
        private MineServer ServerInstance
        {
            get { return _ServerInstance; }
            set { _ServerInstance = value; }
        }

        #endregion


        #region Start / Stop


        internal MineUDPSocket(MineServer instance, IPAddress ipAddress, int port)
        {
            IPAddress = ipAddress;
            Port = port;
            ServerInstance = instance;
        }

        internal void StartUDPListeners()
        {
            try
            {
                UDPListener = new UdpClient(new IPEndPoint(IPAddress, Port));
                //Do not store in memory stream b/c connections could be closed
                UDPListener.BeginReceive(new AsyncCallback(HandleUDPRequestAsync), UDPListener);
            }
            catch (Exception ex)
            {
                ServerInstance.OnLogException(ex, string.Format("MineUDPSocket.StartUDPSockets() IP:{0}  Port:{1}  - (Failed on Startup) ", IPAddress, Port));
                throw ex;
            }
        }

        internal void StopUDPListeners()
        {
            // Cleared before closing, so the receive that closing completes sees it was stopped.
            UdpClient listener = Interlocked.Exchange(ref _UDPListener, null);
            if (listener != null) listener.Close();

            // Waits for handlers in progress, checking once a second, and returns after at most 30
            // seconds whether or not they finished.
            int loop = 30;
            while (_RunningClients > 0 && loop > 0)
            {
                Thread.Sleep(1000);
                loop--;
            }
        }

        #endregion


        #region Socket Comm


        private void HandleUDPRequestAsync(IAsyncResult ar)
        {
            try
            {
                UdpClient tl = (UdpClient)ar.AsyncState;
                // A callback for a client that has been replaced or cleared is ignored, so only
                // the current listener continues the receive chain.
                if (tl != UDPListener) return; // closed by StopUDPListeners
                // The local endpoint is captured while the socket is still open, so it can be
                // rebound after a failed receive closes the socket.
                IPEndPoint ipe = (IPEndPoint)tl.Client.LocalEndPoint;
                var clientEP = new IPEndPoint(IPAddress.Any, 0);

                Byte[] request;
                try
                {
                    request = tl.EndReceive(ar, ref clientEP);
                }
                catch (Exception ex)
                {
                    ServerInstance.OnLogException(ex, "MineUDPSocket.HandleUDPRequestAsync(IAsyncResult ar) -> UdpSocket.EndReceiveFrom(ar, ref clientEP)");
                    tl.Close();
                    // The new client is stored as the listener before its receive is armed, so its
                    // callbacks pass the check above; the failed datagram is dropped.
                    UdpClient nl = UDPListener = new UdpClient(ipe);
                    nl.BeginReceive(new AsyncCallback(HandleUDPRequestAsync), nl);
                    return;
                }

                //Processing of the request should be asynchronous and allow the next UDP request to be received immediately.
                try
                {
                    // Arming the next receive before handling keeps the socket reading while this
                    // datagram is processed on the callback thread.
                    tl.BeginReceive(new AsyncCallback(HandleUDPRequestAsync), tl);
                }
                catch (Exception ex)
                {
                    ServerInstance.OnLogException(ex, "MineUDPSocket.HandleUDPRequestAsync(IAsyncResult ar) -> UdpSocket.BeginReceive(HandleUDPRequestAsync, UdpListener)");
                    tl.Close();
                    UdpClient nl = UDPListener = new UdpClient(ipe);
                    nl.BeginReceive(new AsyncCallback(HandleUDPRequestAsync), nl);
                }

                HandleUDPSocketComm(request, clientEP, tl);
            }
            catch (Exception ex)
            {
                ServerInstance.OnLogException(ex, "MineUDPSocket.HandleUDPRequestAsync(IAsyncResult ar)");
                // Any other failure restarts listening; the stop step first waits up to 30 seconds
                // for handlers in progress, and then the endpoint is bound again.
                StopUDPListeners();
                StartUDPListeners();
            }
        }

        private void HandleUDPSocketComm(Byte[] Message, IPEndPoint clientEndPoint, UdpClient udpListener)
        {
            try
            {
                Interlocked.Increment(ref _RunningClients);
                int count = Message.Length;
                // Datagrams shorter than the 16-byte header are text pings and never reach the
                // repeat check.
                if (count < 16)
                {
                    try
                    {
                        string message = Encoding.ASCII.GetString(Message);
                        if (message == "UDPTest")
                        {
                            byte[] returnMessage = Encoding.ASCII.GetBytes("Success");
                            udpListener.Client.SendTo(returnMessage, clientEndPoint);
                        }
                        else if (message.ToLower().StartsWith("gwp="))
                        {
                            // For "gwp=42/0" the "gwp=" and "/0" pieces are removed and "42"
                            // becomes gateway 42; a non-numeric ID throws and is logged, and an
                            // unknown gateway gets no reply.
                            uint GatewayID = Convert.ToUInt32(message.ToLower().Replace("gwp=", "").Replace("/0", ""));
                            Gateway DetailedGateway = ServerInstance.FindGateway(GatewayID);
                            if (DetailedGateway != null)
                            {
                                byte[] returnMessage;
                                // The reply is OK without urgent traffic and CB with it, sent to
                                // the sender's endpoint.
                                if (!DetailedGateway.HasUrgentTraffic)
                                    returnMessage = Encoding.ASCII.GetBytes("OK");
                                else
                                    returnMessage = Encoding.ASCII.GetBytes("CB");

                                udpListener.Client.SendTo(returnMessage, clientEndPoint);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ServerInstance.OnLogException(ex, "MineUDPSocket.HandleUDPClientComm invalid ping");
                    }
                    return;
                }

                Gateway DesignatedGateway = null;
                InboundPacket IP = new InboundPacket();
                IP.ReceivedDate = DateTime.UtcNow;
                IP.Version = Message[8];
                IP.Sequence = Message[9];
                // The header layout and byte order match the TCP path: bytes 0-3 gateway ID, 4-7
                // security, 8 version, 9 sequence, 10-11 power, 12 response, 13 more flag and
                // 14-15 message count. Here, version 1 is not rejected.
                IP.GatewayID = BitConverter.ToUInt32(Message, 0);
                IP.Security = BitConverter.ToUInt32(Message, 4);
                if (IP.GatewayID < uint.MaxValue)
                    DesignatedGateway = ServerInstance.FindGateway(IP.GatewayID);
                IP.Power = BitConverter.ToUInt16(Message, 10);
                IP.Response = Message[12];
                IP.More = (Message[13] != 0x00);
                IP.MessageCount = BitConverter.ToUInt16(Message, 14);
                IP.Message = Message;

                bool IpExists = false;
                lock (UdpConLock)
                {
                    // A packet whose gateway ID and sequence match an entry still in the list is
                    // dropped without a reply; for example, a second datagram from gateway 7 with
                    // sequence 3 is dropped while the first is still being processed.
                    foreach (InboundPacket ConnectedIP in ActiveUDPConnections)
                    {
                        if (ConnectedIP.GatewayID == IP.GatewayID && ConnectedIP.Sequence == IP.Sequence)
                        {
                            IpExists = true;
                            break;
                        }
                    }
                    if (!IpExists)
                        ActiveUDPConnections.Add(IP);
                }

                if (!IpExists)
                {

                    // This is the same external-identifier fallback as the TCP path: ID
                    // uint.MaxValue, security 0 and response 7 look the gateway up by the six
                    // bytes after the header, as hex without dashes.
                    if (IP.GatewayID == uint.MaxValue && IP.Security == 0 && IP.Response == 7)
                        DesignatedGateway = ServerInstance.FindGatewayByExternalIdentifier(BitConverter.ToString(IP.Message, 16, 6).Replace("-", ""));

                    if (DesignatedGateway != null)
                    {
                        ServerInstance.ProcessPacket(IP, DesignatedGateway, clientEndPoint, udpListener);
                    }
                    else
                        ServerInstance.OnUnknownGateway(IP.GatewayID);

                    lock (UdpConLock)
                    {
                        // After processing, this packet leaves the list, and the backward loop
                        // also drops any entry older than 15 seconds; an entry received 20 seconds
                        // ago falls before now minus 15 seconds and is removed. This clears
                        // entries left behind by handlers that failed before this point, and
                        // walking backward keeps the remaining indices valid while removing.
                        ActiveUDPConnections.Remove(IP);
                        for (int i = ActiveUDPConnections.Count; i > 0; i--)
                        {
                            if (ActiveUDPConnections[i - 1].ReceivedDate < DateTime.UtcNow.AddSeconds(-15))
                                ActiveUDPConnections.RemoveAt(i - 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ServerInstance.OnLogException(ex, "MineUDPSocket.HandleUDPSocketComm(byte[] Message, IPEndPoint clientEndPoint, UdpClient udpListener)");
            }
            finally
            {
                // This runs for pings, repeats and failures alike, which keeps the counter matched
                // to the increment.
                Interlocked.Decrement(ref _RunningClients);
            }
        }


        #endregion
    }
}
