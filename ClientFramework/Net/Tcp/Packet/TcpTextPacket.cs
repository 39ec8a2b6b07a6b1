/*
 * Holds decoded text with no byte data; the legacy flag makes the handler split the text into
 * lines.
 */
namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public class TcpTextPacket : TcpPacket {
        public readonly string text;
        public readonly bool legacyPacket;

        public TcpTextPacket(string text, bool legacyPacket) : base((byte[]) null) {
            this.text = text;
            this.legacyPacket = legacyPacket;
        }

    }
}
