using System;

namespace Belvador.Mine
{
    /// <summary>
    /// Represents a Gateway Message
    /// </summary>
    public class GatewayMessage
    {
        #region Properties

        /// <summary>
        /// Gets/Sets the GatewayID
        /// </summary>
        public Int64 GatewayID { get; set; }

        /// <summary>
        /// Gets/Sets the ReceivedDate
        /// </summary>
        public DateTime ReceivedDate { get; set; }

        /// <summary>
        /// Gets/Sets the Power
        /// </summary>
        public int Power { get; set; }

        /// <summary>
        /// Gets/Sets the MessageType
        /// </summary>
        public int MessageType { get; set; }

        /// <summary>
        /// Gets/Sets the MessageCount
        /// </summary>
        public int MessageCount { get; set; }

        #endregion
    }
}
