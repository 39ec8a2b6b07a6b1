/*
 * Exercises the command queue of a NetworkHandler that never connects. Each test queues
 * NetCommands, reads the request in flight from the request queue, and feeds hand-written JSON
 * replies straight into the JSON packet filter. It then checks the success, failure, desync and
 * lag events that the handlers record into lists. Replies are matched by request_id, so the
 * helpers build them from the in-flight request's ID. A fresh handler is built for each test and
 * disposed after it.
 */
using System.Collections.Generic;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Command;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientUnity.Net;
using BelsaNex.ClientUnity.Net.Session;
using Xunit;

namespace BelsaNex.Tests
{
    /// <summary>
    /// NetCommandHandler driven by JSON replies handed to the JSON filter, as the packet reader
    /// delivers them, with no server behind it.
    /// </summary>
    public class CommandTests : System.IDisposable
    {
        /// <summary>
        /// xUnit constructs this class anew for every test and calls Dispose afterwards, so no
        /// queue state or event subscription carries over between tests.
        /// </summary>
        private readonly NetworkHandler network = new NetworkHandler();
        /// <summary>
        /// Entries read "&lt;name&gt; ok &lt;request id&gt;" or "&lt;name&gt; failed
        /// &lt;error&gt;", in the order the command callbacks fire.
        /// </summary>
        private readonly List<string> events = new List<string>();
        private readonly List<Error> desyncs = new List<Error>();

        public CommandTests()
        {
            network.SetHttpHandler(new UnityHttpHandler());
            // Only the error code is kept, so tests can compare it directly against Error members.
            network.DesyncEvent += (s, e) => desyncs.Add(((DesyncEventArgs) e).error);
        }

        public void Dispose()
        {
            network.Dispose();
        }

        private NetCommand Queue(string name, bool recoverable = false)
        {
            // Every command carries the same "x=1" parameters, which appear in the wire form as
            // "call <id> <name>?x=1".
            var command = new NetCommand(name, "x=1", recoverable);
            command.ResponseReceived += (s, e) => events.Add(name + " ok " + ((NetCommandRequest) s).RequestId);
            command.ResponseFailed += (s, e) => events.Add(name + " failed " + ((NetCommandRequest) s).Error);
            network.commandHandler.QueueCommand(command);
            return command;
        }

        private NetCommandRequest InFlight()
        {
            var requests = network.commandHandler.GetRequestQueue().GetProcessingRequests();
            // GetProcessingRequests gives null when nothing is being processed, which the tests
            // read as "no request in flight"; otherwise entry 0 is the request that was sent.
            return requests == null ? null : requests[0];
        }

        private void Reply(string json)
        {
            var packets = network.tcpHandler.PacketHandler;
            // Skips the socket: the text goes to the same filter that handles packets of type
            // Json.
            packets.GetPacketFilter(TcpPacketType.Json).ReceivePacket(packets, json);
        }

        private void Fail(Error error)
        {
            // The error goes out as its integer value with the in-flight request's ID, so a
            // request must be in flight when this is called.
            Reply("{\"success\":false,\"error\":" + (int) error + ",\"data\":{\"request_id\":" + InFlight().RequestId + "}}");
        }

        [Fact]
        public void RepliesAreRoutedByRequestIdAndTheNextCommandIsSent()
        {
            Queue("build");
            Queue("train");
            // Only the first queued command is sent, and request IDs start at 1.
            Assert.Equal("call 1 build?x=1", InFlight().GetTcpCommandCall());

            using (var log = new RecordingLogger())
            {
                // The reply with ID 7 matches no request and is only logged; the reply with ID 1
                // completes "build", which lets "train" go out as ID 2.
                Reply("{\"success\":true,\"data\":{\"request_id\":7}}");
                Reply("{\"success\":true,\"data\":{\"request_id\":1}}");
                Loop.Until(() => events.Count == 1);
                Assert.True(log.Has("Unable to find request: 7"));
            }
            Assert.Equal("build ok 1", events[0]);
            Assert.Equal("call 2 train?x=1", InFlight().GetTcpCommandCall());

            Reply("{\"success\":true,\"data\":{\"request_id\":2}}");
            Loop.Until(() => events.Count == 2);
            Assert.Null(InFlight());
            Assert.Equal(0, network.commandHandler.GetCommandQueue().Count());
        }

        [Fact]
        public void ReplyBeforeTheSendIsConfirmedGivesNoRoundTrip()
        {
            var statistics = new NetworkStatistics();
            statistics.Attach(network);
            Queue("build");
            Reply("{\"success\":true,\"data\":{\"request_id\":1}}");
            Loop.Until(() => statistics.GetSlowestResponseRequest() != null);
            // The reply arrived before the send was confirmed, so a slowest request gets recorded
            // but the highest response time stays 0.
            Assert.Equal(0, statistics.GetHighestResponseTime());
        }

        [Fact]
        public void ClientSafeErrorsAndRecoverableSyncDropTheCommand()
        {
            Queue("rename");
            Queue("trade", recoverable: true);
            // PlayerNameTaken fails only "rename"; the queue moves on to "trade" without a desync.
            Fail(Error.PlayerNameTaken);
            Loop.Until(() => events.Count == 1 && InFlight() != null);
            Assert.Equal("trade", InFlight().NetCommand.Command);

            // Sync on a command queued as recoverable fails that command and raises no desync.
            Fail(Error.Sync);
            Loop.Until(() => events.Count == 2);
            Assert.Equal(new[] { "rename failed PlayerNameTaken", "trade failed Sync" }, events);
            Assert.Null(InFlight());
            Assert.Empty(desyncs);
        }

        [Fact]
        public void RetryErrorSendsTheCommandAgainAfterTheDelay()
        {
            Queue("collect");
            Fail(Error.RetryRequest);
            Loop.Until(() => events.Count == 1);
            // The retry reports a failure event and leaves nothing in flight until its delay has
            // passed.
            Assert.Null(InFlight());

            // The delay's timer hands the push to the main loop, which isn't running meanwhile.
            System.Threading.Thread.Sleep(1500);
            Assert.Null(InFlight());
            Loop.Until(() => InFlight() != null, 3000);
            // The resend takes the next ID, 2, not the ID of the failed request.
            Assert.Equal("call 2 collect?x=1", InFlight().GetTcpCommandCall());
            Assert.Empty(desyncs);
        }

        [Fact]
        public void DesyncErrorsAndUnrecoverableSyncRaiseDesync()
        {
            Queue("attack");
            Fail(Error.FatalSyncError);
            Loop.Until(() => desyncs.Count == 1);
            Assert.Equal(Error.FatalSyncError, desyncs[0]);
            // FatalSyncError turns the command handler off, so the test resets and re-enables it
            // before queuing again.
            Assert.False(network.commandHandler.IsEnabled());

            network.commandHandler.Reset();
            network.commandHandler.SetEnabled(true);
            Queue("scout");
            Fail(Error.Sync);
            // The same Sync error that was dropped quietly above raises a desync here, because
            // "scout" is not recoverable.
            Loop.Until(() => desyncs.Count == 2);
            Assert.Equal(Error.Sync, desyncs[1]);
        }

        [Fact]
        public void BackedUpQueueRaisesLagAndItsEndResolvesIt()
        {
            var lag = new List<CommandLagEventType>();
            network.commandHandler.lagModule.CommandLagEvent += (s, e) => lag.Add(((CommandLagEventArgs) e).eventType);
            // Eleven queued commands are enough for the lag module to report
            // CommandQueueBackLogged once.
            for (var i = 0; i < 11; i++)
                Queue("upgrade");
            Loop.Until(() => lag.Count == 1);
            Assert.Equal(CommandLagEventType.CommandQueueBackLogged, lag[0]);

            // Answers each in-flight request with its own ID and waits for the next one until the
            // queue has drained; the last lag event must then be LagResolved.
            while (InFlight() != null)
            {
                var request = InFlight();
                Reply("{\"success\":true,\"data\":{\"request_id\":" + request.RequestId + "}}");
                Loop.Until(() => InFlight() != request);
            }
            Assert.Equal(CommandLagEventType.LagResolved, lag[lag.Count - 1]);
        }
    }
}
