/*
 * Accepts TCP connections from gateways through a chain of accept callbacks, each arming the next
 * before it serves its client. Each client is read in a loop until it closes, times out, fails or
 * sends a version-1 packet. Reads under 16 bytes are text pings answered on the stream; longer
 * reads are parsed into an InboundPacket and passed, with the stream, to the server instance for
 * the matching gateway. StopTCPListeners relies on the listener that StartTCPListeners creates,
 * and it uses the shared client counter to wait for open connections.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Belvador.Mine
{
    //_____________________________________
    // TCP Communication Class
    //_____________________________________
    internal class MineTCPSocket
    {
        #region Fields

        private IPAddress _IPAddress;
        private int _Port;
        private TcpListener _TCPListener;
        private MineServer _ServerInstance;
        /// <summary>
        /// Number of clients inside HandleTCPClientComm, changed with Interlocked and polled by
        /// StopTCPListeners.
        /// </summary>
        private int _RunningClients = 0;
        #endregion


        #region Properties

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
        private TcpListener TCPListener
        {
            get { return _TCPListener; }
            set { _TCPListener = value; }
        }
        private MineServer ServerInstance
        {
            get { return _ServerInstance; }
            set { _ServerInstance = value; }
        }

        #endregion



        #region Start / Stop


        internal MineTCPSocket(MineServer instance, IPAddress ipAddress, int port)
        {
            IPAddress = ipAddress;
            Port = port;
            ServerInstance = instance;
        }

        internal void StartTCPListeners()
        {
            try
            {
                // start a TCP listener
                TCPListener = new TcpListener(IPAddress, Port);
                TCPListener.Start();
                TCPListener.BeginAcceptTcpClient(HandleTCPRequestAsync, TCPListener);
            }
            catch (Exception ex)
            {
                ServerInstance.OnLogException(ex, string.Format("MineTCPSocket.StartTCPListeners() IP:{0}  Port:{1}", IPAddress, Port));
                throw ex;
            }
        }

        internal void StopTCPListeners()
        {
            // Stopping the listener refuses new connections but leaves open clients running, so
            // the loop checks once a second and returns after 30 tries even if clients remain.
            TCPListener.Stop();

            int loop = 30;
            while (_RunningClients > 0 && loop > 0)
            {
                Thread.Sleep(1000);
                loop--;
            }
        }

        #endregion


        private void HandleTCPRequestAsync(IAsyncResult ar)
        {
            try
            {
                TcpListener tl = (TcpListener)ar.AsyncState;
                TcpClient client = null;
                try
                {
                    client = tl.EndAcceptTcpClient(ar);
                }
                catch (Exception ex)
                {
                    // A failed accept leaves client null, so nothing is served, but the next
                    // accept is still armed.
                    ServerInstance.OnLogException(ex, "MineTCPSocket.HandleTCPRequestAsync(IAsyncResult ar) -> TcpListener.EndAcceptTcpClient(ar)");
                }

                //Processing of the request should be asynchronous and allow the next TCP request to be received immediately.
                tl.BeginAcceptTcpClient(HandleTCPRequestAsync, tl);

                // The client is served on this callback thread after the next accept is armed, so
                // a slow connection does not hold up new ones; once the listener is stopped, the
                // re-arm throws and the outer catch logs it, which ends the chain.
                if (client != null)
                    HandleTCPClientComm(client);
            }
            catch (Exception ex)
            {
                ServerInstance.OnLogException(ex, "MineTCPSocket.HandleTCPRequestAsync(IAsyncResult ar)");
            }
        }

        private void HandleTCPClientComm(Object client)
        {
            var tcpClient = (TcpClient)client;
            var clientStream = tcpClient.GetStream();

            try
            {
                Interlocked.Increment(ref _RunningClients);
                // A read that waits longer than 30 seconds throws, and the catch around Read turns
                // that into the end of the loop and a closed connection.
                clientStream.ReadTimeout = 30000;// 30 Seconds


                // Read bytes into buffer. 
                byte[] ReceiveMessage = new byte[4096];
                // Loop to receive all the data sent by the client. 
                while (true)
                {
                    int bytes = 0;
                    try
                    {
                        bytes = clientStream.Read(ReceiveMessage, 0, 4096);
                    }
                    catch { break; }

                    // Check for End of File / Client Closed
                    if (bytes == 0)
                    {
                        break;
                    }

                    // Anything shorter than the 16-byte header is treated as a text ping; once it
                    // is answered or ignored, the loop waits for the next read.
                    if (bytes < 16)
                    {
                        try
                        {
                            string message = Encoding.ASCII.GetString(ReceiveMessage, 0, bytes);
                            if (message == "TCPTest")
                            {

                                byte[] SendMessage = Encoding.ASCII.GetBytes("Success");
                                clientStream.Write(SendMessage, 0, SendMessage.Length);
                                clientStream.Flush();
                            }
                            else if (message.ToLower().StartsWith("gwp="))
                            {
                                // For "GWP=123/0" the text is lowercased, "gwp=" and "/0" are
                                // removed, and "123" becomes gateway 123; text that does not
                                // convert throws and is logged below, and an unknown gateway gets
                                // no reply.
                                uint GatewayID = Convert.ToUInt32(message.ToLower().Replace("gwp=", "").Replace("/0", ""));
                                Gateway DetailedGateway = ServerInstance.FindGateway(GatewayID);
                                if (DetailedGateway != null)
                                {
                                    byte[] SendMessage;
                                    // The reply is OK when the gateway has no urgent traffic and
                                    // CB when it has some.
                                    if (!DetailedGateway.HasUrgentTraffic)
                                        SendMessage = Encoding.ASCII.GetBytes("OK");
                                    else
                                        SendMessage = Encoding.ASCII.GetBytes("CB");

                                    clientStream.Write(SendMessage, 0, SendMessage.Length);
                                    clientStream.Flush();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ServerInstance.OnLogException(ex, "MineTCPSocket.HandleTCPClientComm invalid ping");
                        }
                        continue;
                    }


                    // Only the bytes read are copied, so the stored message is unaffected when the
                    // shared buffer is refilled.
                    byte[] Message = new byte[bytes];
                    Array.Copy(ReceiveMessage, Message, bytes);


                    Gateway DesignatedGateway = null;
                    InboundPacket IP = new InboundPacket();
                    IP.ReceivedDate = DateTime.UtcNow;
                    IP.Version = Message[8];

                    // A version-1 packet ends the loop and closes the connection without being
                    // processed.
                    if (IP.Version == 1)
                        break;

                    IP.Sequence = Message[9];
                    // BitConverter reads in the machine's byte order. The header is laid out as
                    // bytes 0-3 gateway ID, 4-7 security, 8 version, 9 sequence, 10-11 power, 12
                    // response, 13 more flag and 14-15 message count. On little-endian hardware
                    // the bytes 07 00 00 00 give gateway 7.
                    IP.GatewayID = BitConverter.ToUInt32(Message, 0);
                    if (IP.GatewayID < uint.MaxValue)
                        DesignatedGateway = ServerInstance.FindGateway(IP.GatewayID);

                    IP.Security = BitConverter.ToUInt32(Message, 4);
                    IP.Power = BitConverter.ToUInt16(Message, 10);
                    IP.Response = Message[12];
                    IP.More = (Message[13] != 0x00);
                    IP.MessageCount = BitConverter.ToUInt16(Message, 14);
                    IP.Message = Message;

                    // With ID uint.MaxValue, security 0 and response 7, the six bytes after the
                    // header become an uppercase hex key without dashes; for example, 0A 1B 2C 3D
                    // 4E 5F gives "0A1B2C3D4E5F".
                    if (IP.GatewayID == uint.MaxValue && IP.Security == 0 && IP.Response == 7)
                        DesignatedGateway = ServerInstance.FindGatewayByExternalIdentifier(BitConverter.ToString(IP.Message, 16, 6).Replace("-", ""));

                    // When no gateway is found, OnUnknownGateway receives the raw ID, which is
                    // uint.MaxValue for an unmatched external-identifier packet.
                    if (DesignatedGateway != null)
                    {
                        ServerInstance.ProcessPacket(IP, DesignatedGateway, clientStream);
                    }
                    else
                        ServerInstance.OnUnknownGateway(IP.GatewayID);
                }
            }
            catch (Exception ex)
            {
                ServerInstance.OnLogException(ex, "MineTCPSocket.HandleTCPClientComm(object client)");
            }
            finally
            {
                // This runs on every exit from the try, including exceptions, so the counter drops
                // and the client is closed.
                Interlocked.Decrement(ref _RunningClients);
                tcpClient.Close();
            }
        }
    }
}
