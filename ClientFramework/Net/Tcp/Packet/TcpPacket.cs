using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientFramework.IO;

namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public class TcpPacket {
        private readonly byte[] data;

        public byte[] Data {
            get { return data; }
        }

        public TcpPacket(string text)
        {
            // The \n at the end is there for Unreal so it can parse properly
            data = FileUtils.GetBytes(text + "\n");
        }

        /// <summary>
        /// Stores the array as given, without copying. TcpTextPacket passes null here.
        /// </summary>
        public TcpPacket(byte[] data)
        {
            this.data = data;
        }
    }
}
