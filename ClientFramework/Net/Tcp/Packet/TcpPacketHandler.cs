/*
 * Routes incoming packets from a TcpPacketReader to per-type filters and sends pong replies
 * through a TcpPacketWriter. The constructor registers the JSON, ping and text filters and
 * subscribes to reader and writer events, and errors from either are forwarded to OnPacketError.
 * Each received TcpTextPacket is typed by GetPacketType and handed to the matching filter, while
 * any other packet is filtered as Binary with its raw bytes. Filters call back into
 * HandlePingResponse, whose behaviour depends on the flag set by SetPaused.
 */
using System;
using System.Collections.Generic;

using BelsaNex.ClientFramework.Net.Tcp.Filter;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Threading.Messaging;

namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public class TcpPacketHandler {

        private Dictionary<TcpPacketType, ITcpPacketFilter> packetHandlers;
        public event EventHandler OnPacketError;
        private EventHandler OnStringReceived;

        public static readonly char[] lineBreak = new char[] { '\n' };
        private readonly TcpPacketWriter writer;
        private bool paused;

        public TcpPacketHandler(TcpPacketReader reader, TcpPacketWriter writer) {
            // Dictionary.Add allows one filter per type; adding a second filter for the same type
            // would throw.
            this.packetHandlers = new Dictionary<TcpPacketType, ITcpPacketFilter>(new TcpMessageTypeComparer());

            this.packetHandlers.Add(TcpPacketType.Json, new JsonTcpPacketFilter());

            this.packetHandlers.Add(TcpPacketType.Ping, new PingTcpPacketFilter());

            this.packetHandlers.Add(TcpPacketType.Text, new TextTcpPacketFilter());

            // Handlers
            reader.PacketReceived += this.PacketReceived;
            reader.PacketError += this.PacketError;

            this.writer = writer;
            writer.PacketSent += PacketSent;
            writer.PacketError += PacketError;
        }

        public void SetPaused(bool paused) {
            this.paused = paused;
        }

        /// <summary>
        /// Only a true argument sends anything. While paused, the pong is posted to MessageQueue
        /// instead of being written at once, so it reaches the writer only when the message queue
        /// runs that delegate.
        /// </summary>
        public void HandlePingResponse(bool ping) {
            if (ping) {
                if (paused) {
                    MessageQueue.Invoke(delegate (object sender, EventArgs e) {
                        writer.Add(new TcpPacket("pong"));
                    });
                } else {
                    writer.Add(new TcpPacket("pong"));
                }
            }
        }

        private void PacketError(object sender, EventArgs e) {
            if (null != OnPacketError) {
                OnPacketError(sender, e);
            }
        }

        /// <summary>
        /// Returns the registered filter, or null for a type with none.
        /// </summary>
        public ITcpPacketFilter GetPacketFilter(TcpPacketType packetType) {
            ITcpPacketFilter filter = null;
            if (packetHandlers.TryGetValue(packetType, out filter)) {
                return filter;
            }
            return null;
        }

        private void PacketReceived(object sender, EventArgs e) {
            TcpPacketEventArgs packet = e as TcpPacketEventArgs;
            if (null == packet) {
                return;
            }

            TcpPacket textPacket = packet.TextPacket;
            if (null == textPacket) {
                return;
            }

            // Legacy message support (strings separated by new line)
            if (textPacket is TcpTextPacket) {
                TcpTextPacket textPack = (TcpTextPacket) textPacket;
                string text = textPack.text;
                if (null != text) {
                    if (textPack.legacyPacket) {
                        // Empty lines are dropped. For example "ping\n{\"a\":1}\n" yields two
                        // messages, typed Ping and then Json, each filtered in order.
                        foreach (string s in text.Split(lineBreak, StringSplitOptions.RemoveEmptyEntries)) {
                            // Get Stream Type
                            TcpPacketType packetType = GetPacketType(s);

                            // Send message to handler
                            FilterPacket(packetType, s);

                            // Dispatch to message queue
                            if (null != OnStringReceived) {
                                MessageQueue.Invoke(OnStringReceived, s);
                            }
                        }
                    } else {
                        // Get Stream Type
                        TcpPacketType packetType = GetPacketType(text);

                        // Send message to handler
                        FilterPacket(packetType, text);

                        // Dispatch to message queue
                        if (null != OnStringReceived) {
                            MessageQueue.Invoke(OnStringReceived, text);
                        }
                    }
                } else {
                    FrameworkLogger.Error("Received invalid text");
                }
            }
            // Else, it's a binary packet so just send it off
            else {
                // Binary data goes to whatever filter is registered for TcpPacketType.Binary;
                // FilterPacket does nothing when there is none.
                FilterPacket(TcpPacketType.Binary, textPacket.Data);
            }
        }

        /// <summary>
        /// Decides the type from the text alone: a leading '{' means Json, an exact
        /// case-insensitive "ping" or "pong" means Ping, and anything else is Text. For example "
        /// {" with a leading space is Text, and "PONG" is Ping. The argument must not be null.
        /// </summary>
        public TcpPacketType GetPacketType(string data) {
            if (data.StartsWith('{')) {
                return TcpPacketType.Json;
            } else if (data.Equals("ping", StringComparison.OrdinalIgnoreCase) || data.Equals("pong", StringComparison.OrdinalIgnoreCase)) {
                return TcpPacketType.Ping;
            }

            return TcpPacketType.Text;
        }

        /// <summary>
        /// Skips types with no registered filter without notice, and passes the handler itself so
        /// that filters such as the ping filter can reply.
        /// </summary>
        private void FilterPacket(TcpPacketType packetType, Object packetData) {
            ITcpPacketFilter filter = null;
            if (packetHandlers.TryGetValue(packetType, out filter)) {
                filter.ReceivePacket(this, packetData);
            }
        }

        private void PacketSent(object sender, EventArgs e) {
        }
    }
}
