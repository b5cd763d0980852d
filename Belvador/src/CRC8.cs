namespace Belvador
{
    /// <summary>
    /// CRC-8 (polynomial 0x07) of the frame bytes from the options byte to the last data byte.
    /// </summary>
    public static class CRC8
    {
        public static byte AddStep2CRC(byte crc, byte data)
        {
            crc ^= data;
            for (int bit = 0; bit < 8; bit++)
                crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
            return crc;
        }
    }
}
