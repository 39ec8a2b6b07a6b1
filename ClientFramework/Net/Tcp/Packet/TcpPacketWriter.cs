/*
 * Sends queued packets in order on one background thread. Add enqueues and pulses a monitor, and
 * Run waits on that monitor, takes one packet and blocks on BeginWrite's wait handle until the
 * write finishes, so only one write is in progress at a time. WriteComplete reports success
 * through TcpSendPacket.Sent and PacketSent, and failure through FailedToSend and PacketError.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

using BelsaNex.ClientFramework.IO;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Net.Event;

namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public class TcpPacketWriter : TcpPacketStreamIO {
        public event EventHandler PacketSent;

        private readonly Queue<TcpPacket> queue = new Queue<TcpPacket>();

        public TcpPacketWriter() {
        }

        public void Add(TcpPacket packet) {
            if (disposed) {
                return;
            }

            lock (queue) {
                queue.Enqueue(packet);
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// Start calls this before checking the thread, so packets queued before a stream is set
        /// are discarded.
        /// </summary>
        protected override void Reset() {
            lock (queue) {
                queue.Clear();
            }
        }

        public override void Cancel() {
            base.Cancel();

            // Clearing and then pulsing all waiters wakes a thread in WritePacketsAsync, which
            // finds the queue empty and the token cancelled and returns false.
            Reset();
            lock (queue) {
                Monitor.PulseAll(queue);
            }
        }

        protected override void Run() {
            while (true) {
                if (cancelToken.IsCancelRequest) { break; }

                try {
                    if (!WritePacketsAsync()) {
                        break;
                    }
                } catch (SocketException ex) {
                    NetLogger.Warning("Socket exception: " + ex.Message);
                    OnPacketError();
                    break;
                } catch (Exception ex) {
                    if (ex.InnerException is SocketException) {
                        NetLogger.Warning("Socket exception: " + ex.Message);
                    } else {
                        NetLogger.Exception(ex);
                    }
                    OnPacketError();
                    break;
                }
            }
        }

        private bool WritePacketsAsync() {
            TcpPacket packet;
            lock (queue) {
                // Checked under the lock before each wait, so the pulse of a Cancel is not lost.
                while (queue.Count == 0) {
                    if (cancelToken.IsCancelRequest) {
                        return false;
                    }
                    // Wait releases the queue lock until Add or Cancel pulses it.
                    Monitor.Wait(queue);
                }

                packet = queue.Dequeue();
            }

            // A null packet in the queue ends the writer loop.
            if (null == packet) {
                return false;
            }

            try {
                // WaitOne blocks until the asynchronous write completes, so packets go out one at
                // a time in queue order.
                stream.BeginWrite(packet.Data, 0, packet.Data.Length, new AsyncCallback(this.WriteComplete), packet).AsyncWaitHandle.WaitOne();
                return true;
            } catch (Exception ex) {
                if (ex is ObjectDisposedException) {
                    NetLogger.Warning("Socket has been closed (write)");
                } else {
                    NetLogger.Exception(ex);
                }

                // When BeginWrite fails, the packet's failure callbacks run here and the thread
                // stops.
                TcpSendPacket pack = packet as TcpSendPacket;
                if (null != pack) {
                    pack.FailedToSend();
                }

                OnPacketError();

                return false;
            }
        }

        private void WriteComplete(IAsyncResult result) {
            // Complete write. A connection dropped meanwhile fails the packet here.
            try {
                stream.EndWrite(result);
            } catch (Exception ex) {
                NetLogger.Warning("Socket exception: " + ex.Message);
                TcpSendPacket failed = result.AsyncState as TcpSendPacket;
                if (null != failed) {
                    failed.FailedToSend();
                }
                OnPacketError();
                return;
            }

            // AsyncState is the packet passed to BeginWrite; only TcpSendPacket instances get the
            // Sent callback, while PacketSent listeners receive every packet.
            TcpPacket obj = result.AsyncState as TcpPacket;
            TcpSendPacket packet = obj as TcpSendPacket;
            if (null != packet) {
                packet.Sent();
            }

            MessageQueue.Invoke(MessageEvent.TryCreate(PacketSent, this, new TcpPacketEventArgs(obj)));
        }
    }
}
