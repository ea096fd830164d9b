using System;

namespace PRL0HA216V2.Packet
{
    /// <summary>
    /// Shared shape of the packets that can be serialized for sending.
    /// </summary>
    interface Packet
    {
        /// <summary>
        /// This method converts the packet to byte arrey. 
        /// </summary>
        /// <param name="Buffer">The parsed packet.</param>
        void ToArray(out byte[] Buffer);
    }
}
