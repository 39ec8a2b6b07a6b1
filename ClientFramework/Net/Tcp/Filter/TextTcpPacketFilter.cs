/*
 * Passes any received string unchanged to PacketReceived listeners, posted through MessageQueue as
 * TextEventArgs; data that is not a string is dropped without notice.
 */
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Utils;
using System;

namespace BelsaNex.ClientFramework.Net.Tcp.Filter {
    public class TextTcpPacketFilter : ITcpPacketFilter {
        public event EventHandler PacketReceived;

        public void ReceivePacket(TcpPacketHandler handler, Object data) {
            string str = data as string;
            if (null == str) {
                return;
            }

            MessageQueue.Invoke(PacketReceived, this, new TextEventArgs(str));
        }
    }
}
