/*
 * Holds one packet received from a gateway. The TCP and UDP handlers fill each header field from
 * the first 16 bytes of the raw message and store the whole message, and Payload returns the bytes
 * after that header.
 */
using System;

namespace Belvador.Mine
{
    internal class InboundPacket
    {
        public uint Security
        {
            get { return _Security; }
            set { _Security = value; }
        }
        private uint _Security = 0;

        public uint GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        private uint _GatewayID = 0;

        public int Version
        {
            get { return _Version; }
            set { _Version = value; }
        }
        /// <summary>
        /// Version, Power, Response and MessageCount start at int.MinValue and keep it until a
        /// handler assigns them; both handlers assign all four before handing a packet on.
        /// </summary>
        private int _Version = int.MinValue;

        public int Power
        {
            get { return _Power; }
            set { _Power = value; }
        }
        private int _Power = int.MinValue;

        public int Response
        {
            get { return _Response; }
            set { _Response = value; }
        }
        private int _Response = int.MinValue;

        public int MessageCount
        {
            get { return _MessageCount; }
            set { _MessageCount = value; }
        }
        private int _MessageCount = int.MinValue;

        public byte[] Message
        {
            get { return _Message; }
            set { _Message = value; }
        }
        private byte[] _Message = null;

        public DateTime ReceivedDate
        {
            get { return _ReceivedDate; }
            set { _ReceivedDate = value; }
        }
        private DateTime _ReceivedDate = DateTime.MinValue;

        public bool More
        {
            get { return _More; }
            set { _More = value; }
        }
        private bool _More = false;

        public int Sequence
        {
            get { return _Sequence; }
            set { _Sequence = value; }
        }
        private int _Sequence = 0;

        public byte[] Payload
        {
            get
            {
                // Message must be set and hold at least 16 bytes, or the array length goes
                // negative and the allocation throws; a 20-byte message yields a fresh 4-byte copy
                // on every read of Payload.
                byte[] p = new byte[Message.Length - 16];
                Array.Copy(Message, 16, p, 0, p.Length);
                return p;
            }
        }
    }
}
