/*
 * Compares packet types by enum value and hashes them by their integer value, for dictionaries
 * keyed on TcpPacketType.
 */
using System.Collections.Generic;

namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public class TcpMessageTypeComparer : IEqualityComparer<TcpPacketType> {
        public bool Equals(TcpPacketType x, TcpPacketType y) {
            return x == y;
        }

        public int GetHashCode(TcpPacketType type) {
            return (int) type;
        }
    }
}
