/*
 * A GameSession pairs a client network with a server and exposes Connect, State, DropConnections
 * and AnswerCalls. The tests record its traffic and statistics. TestGameManager acts as both the
 * game manager and the session: each StartSession call raises OnSessionInitEvent, and the recorder
 * responds by opening a new history. Send queues a command and pumps the loop until its response
 * arrives. Replies and recorded packets only appear while the loop is processed.
 */
using System;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Command;
using BelsaNex.ClientUnity.Core;
using BelsaNex.ClientUnity.Net.Session;
using Xunit;

namespace BelsaNex.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// OnSessionInitEvent passes the manager itself as the session, so one object plays both
        /// roles for the recorder.
        /// </summary>
        private class TestGameManager : IGameManager, IGameSession
        {
            public NetworkHandler network;

            public event Action<IGameSession> OnSessionInitEvent;

            public NetworkHandler GetNetworkHandler()
            {
                return network;
            }

            public void StartSession()
            {
                OnSessionInitEvent?.Invoke(this);
            }
        }

        /// <summary>
        /// Parameters are null; ResponseReceived sets the flag, and the loop is pumped until it has
        /// fired.
        /// </summary>
        private static void Send(GameSession session, string command)
        {
            var done = false;
            var netCommand = new NetCommand(command, null, false);
            netCommand.ResponseReceived += (s, e) => done = true;
            session.network.commandHandler.QueueCommand(netCommand);
            Loop.Until(() => done);
        }

        [Fact]
        public void RecorderKeepsOneHistoryPerSession()
        {
            using (var session = new GameSession())
            {
                var manager = new TestGameManager { network = session.network };
                var recorder = new NetworkSessionRecorder(manager);
                // The recorder is started before the first StartSession, so that session init
                // creates the first history.
                recorder.Start();
                manager.StartSession();
                var first = recorder.GetCurrentSessionHistory();

                session.Connect();
                Send(session, "build");
                var history = first.GetNetworkHistory().GetMessageHistory();
                // Sent packets are the login line and the build call. The third received packet
                // carries request_id 1, which matches the "call 1 build" id.
                Loop.Until(() => history.GetReceivedPackets().Count == 3 && history.GetSentPackets().Count == 2);
                Assert.StartsWith("login login_code=", history.GetSentPackets()[0].packet);
                Assert.Equal("call 1 build", history.GetSentPackets()[1].packet);
                Assert.Equal("{\"version\":\"stand-in\"}", history.GetReceivedPackets()[0].packet);
                Assert.Contains("\"request_id\":1", history.GetReceivedPackets()[2].packet);

                // The reply arrives on the network thread; it joins the list on the main loop.
                session.network.commandHandler.QueueCommand(new NetCommand("train", null, false));
                // The thread sleeps without pumping the loop, so the train reply cannot have
                // joined the list yet and the count must still be 3.
                System.Threading.Thread.Sleep(300);
                Assert.Equal(3, history.GetReceivedPackets().Count);
                Loop.Until(() => history.GetReceivedPackets().Count == 4);

                // A second session init detaches the first history and attaches a new one, which
                // makes two sessions.
                manager.StartSession();
                Assert.False(first.GetNetworkHistory().IsAttached());
                Assert.Equal(2, recorder.GetNetworkSessions().Count);
                var second = recorder.GetCurrentSessionHistory();
                Assert.True(second.GetNetworkHistory().IsAttached());

                // After Stop the current history is detached, and later session inits add no
                // history.
                recorder.Stop();
                Assert.False(recorder.IsRecording());
                Assert.False(second.GetNetworkHistory().IsAttached());
                manager.StartSession();
                Assert.Equal(2, recorder.GetNetworkSessions().Count);
            }
        }

        [Fact]
        public void StatisticsCountEventsAndKeepRoundTrips()
        {
            using (var session = new GameSession())
            {
                var statistics = new NetworkStatistics();
                // Attaching before Connect means the statistics cover the whole run, including the
                // queued early commands.
                statistics.Attach(session.network);

                for (var i = 0; i < 11; i++)
                    session.network.commandHandler.QueueCommand(new NetCommand("early", null, false));
                session.Connect();
                var commands = session.network.commandHandler;
                // The wait is for all eleven early commands to leave the queue and finish, so that
                // the later counts start from a settled state.
                Loop.Until(() => commands.GetCommandQueue().Count() == 0 && commands.GetRequestQueue().NumRequestsProcessing() == 0);
                Send(session, "build");

                // Dropping the server side is counted as one disconnect, and the session
                // reconnects back to Ready.
                session.server.DropConnections();
                Loop.Until(() => statistics.GetDisconnects() == 1 && session.State == TcpConnectionState.Ready);

                // With a 200 ms response timeout and the server no longer answering, the scout
                // call times out. The statistics record a desync and then a second disconnect, and
                // the desync wait is longer than the default.
                session.network.commandHandler.SetCommandResponseTimeout(200);
                session.server.AnswerCalls = false;
                session.network.commandHandler.QueueCommand(new NetCommand("scout", null, false));
                Loop.Until(() => statistics.GetDesyncs() == 1, 6000);
                Loop.Until(() => statistics.GetDisconnects() == 2);

                // The report reads two disconnects, one desync, no retries, one lag and two
                // timeouts for this sequence.
                Assert.Equal("d/c: 2 desync: 1 retry: 0 lag: 1 timeout: 2", statistics.GetNetworkReport());
                Assert.True(statistics.GetLastDisconnectTime() > 0);
                var fastest = statistics.GetFastestResponseRequest();
                var slowest = statistics.GetSlowestResponseRequest();
                Assert.True(fastest.responseTime <= slowest.responseTime);
                Assert.Equal(fastest.responseTime, statistics.GetLowestResponseTime());
                Assert.Equal(slowest.responseTime, statistics.GetHighestResponseTime());
                Assert.InRange(statistics.GetAverageResponseTime(), fastest.responseTime, slowest.responseTime);
                // Scout never got a reply, so the slowest recorded round trip belongs to an early
                // or build command.
                Assert.Contains(slowest.responseCommand, new[] { "early", "build" });

                // Reset sets every counter in the report back to zero.
                statistics.Detach();
                statistics.Reset();
                Assert.Equal("d/c: 0 desync: 0 retry: 0 lag: 0 timeout: 0", statistics.GetNetworkReport());
            }
        }
    }
}
