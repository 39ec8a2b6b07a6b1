/*
 * Sends command requests over the TCP connection as text packets and routes JSON replies back to
 * them. Replies carrying an integer data.request_id are matched against the in-flight requests,
 * and other JSON packets go to the general response handler.
 */
using System;
using LitJson;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Net.Response;

namespace BelsaNex.ClientFramework.Net.Command.Protocol
{
    public class TcpCommandProtocolHandler : BaseCommandProtocolHandler
    {
        
        private static readonly JsonPath requestIdPath = new JsonPath("data", "request_id");

        /// <summary>
        /// From here on, every JSON packet from the TCP packet handler reaches OnPacketReceived.
        /// </summary>
        public TcpCommandProtocolHandler(NetworkHandler networkHandler) : base(networkHandler)
        {
            // Get tcp packet filter
            var packetFilter = networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json);
            packetFilter.PacketReceived += OnPacketReceived;
        }

        /// <summary>
        /// Returns true once the packet is queued on the writer, so a send that later fails is
        /// reported through OnPacketFailedToSend into RequestFailed rather than by the return
        /// value. Each call builds a new packet, so a resend gets its own sent callback.
        /// </summary>
        public override bool Send(NetCommandRequest request)
        {
            if (IsDestroyed)
                return false;

            var tcpHandler = networkHandler.tcpHandler;

            var packet = new TcpSendPacket(request.GetTcpCommandCall());

            packet.OnPacketFailedToSend += request.RequestFailed;
            packet.OnPacketSent += delegate { request.PacketSent(packet, EventArgs.Empty); };
            tcpHandler.PacketWriter.Add(packet);

            return true;
        }

        private void OnPacketReceived(object sender, System.EventArgs e)
        {
            if (IsDestroyed)
                return;

            var eventArgs = e as JsonEventArgs;
            if (eventArgs == null)
                return;

            var jsonData = eventArgs.json;

            var requestIdData = requestIdPath.Get(jsonData);
            if (requestIdData != null && requestIdData.IsInt)
            {
                int requestId = (int)requestIdData;

                // Send to response if associated callID is found
                var request = networkHandler.commandHandler.GetRequestQueue().GetByRequestId(requestId);
                if (request != null)
                {
                    HandleRequestResponse(request, jsonData);
                }
                else
                {
                    // Happens, e.g., for a reply to a request already retried or cleared, since
                    // that request is no longer in flight.
                    NetLogger.Error("Unable to find request: " + requestId);
                }
            }
            else
            {
                // Attempt to send this packet as an async request
                networkHandler.jsonResponseHandler.HandleResponse(jsonData);
            }
        }
    }
}
