namespace Belvador
{
    /// <summary>
    /// Values shared by every frame: the protocol version used when a frame sets none, and the
    /// CID last read from the access point's data sector.
    /// </summary>
    public static class GlobalAPN
    {
        public static int ProtocolVersion = 2;
        public static uint CID;
    }
}
