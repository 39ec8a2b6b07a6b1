/*
 * Answers keep-alive text from the server. A case-insensitive "ping" makes the handler send a
 * "pong" reply and raises PacketReceived with PingEventArgs(true), while "pong" only raises the
 * event with false. Any other string, and data that is not a string, is ignored.
 */
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Utils;
using System;

namespace BelsaNex.ClientFramework.Net.Tcp.Filter {
    public class PingTcpPacketFilter : ITcpPacketFilter {
        public event EventHandler PacketReceived;

        public void ReceivePacket(TcpPacketHandler handler, Object data) {
            string str = data as string;
            if (null == str) {
                return;
            }

            if (str.Equals("ping", StringComparison.OrdinalIgnoreCase)) {
                // The reply is requested before listeners hear of the ping.
                handler.HandlePingResponse(true);
                if (null != PacketReceived) {
                    MessageQueue.Invoke(PacketReceived, this, new PingEventArgs(true));
                }
            } else if (str.Equals("pong", StringComparison.OrdinalIgnoreCase)) {
                if (null != PacketReceived) {
                    MessageQueue.Invoke(PacketReceived, this, new PingEventArgs(false));
                }
            }
        }
    }
}
