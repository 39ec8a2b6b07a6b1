/*
 * A text packet that reports its outcome: the writer calls Sent after EndWrite succeeds and
 * FailedToSend when writing fails, each raising its event if anyone subscribed.
 */
using System;

namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public class TcpSendPacket : TcpPacket {
        public event Action OnPacketFailedToSend;
        public event Action OnPacketSent;

        public TcpSendPacket(string text) : base(text) {

        }

        public void Sent() {
            if (null != OnPacketSent) {
                OnPacketSent();
            }
        }

        public void FailedToSend() {
            if (null != OnPacketFailedToSend) {
                OnPacketFailedToSend();
            }
        }
    }
}
