/*
 * Checks how pushed event batches become network events and notifications. TestEventParser builds
 * a TestNetworkEvent from each JSON entry with the loaded molds and makes a RewardNotification for
 * "reward" entries. The handler then raises NetworkEvents and NotificationEvents, which the test
 * class records in fired as "event key" or "notification key" strings so their order can be
 * asserted. Batch takes each entry's acknowledge flag and amount from its key, so one call can mix
 * acknowledged, plain and invalid rewards.
 */
using System;
using System.Collections.Generic;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Data;
using BelsaNex.ClientUnity.Data.Parser;
using BelsaNex.ClientUnity.Data.Utils;
using BelsaNex.ClientUnity.Net;
using BelsaNex.ClientUnity.Net.Notifications;
using LitJson;
using Xunit;

namespace BelsaNex.Tests
{
    public class TestNetworkEvent : AbstractNetworkEvent
    {
        public int amount;
    }

    public class RewardNotification : AbstractNotificationEvent
    {
        public string key;
        public int amount;

        public override string GetNotificationType() { return "reward"; }
        /// <summary>
        /// Only a positive amount passes. Keys starting with x get amount 0 from Batch, so they
        /// fire an event but no notification, as "event x1" shows.
        /// </summary>
        public override bool ValidateNotification() { return amount > 0; }
        public override object GetNotification() { return key; }
    }

    /// <summary>
    /// The game's event parser: every type gives a TestNetworkEvent, and "reward" also a
    /// notification.
    /// </summary>
    public class TestEventParser : INetworkEventParser
    {
        public MoldManager molds;

        public AbstractNetworkEvent ParseEvent(string type, JsonData data)
        {
            var networkEvent = new TestNetworkEvent();
            JsonParserUtils.ParseObject(molds, networkEvent, data);
            return networkEvent;
        }

        public AbstractNotificationEvent CreateNotificationEvent(string type)
        {
            // Any other type, such as "kick" or "shutdown", gets no notification: the kick in the
            // first test records only "event k".
            return type == "reward" ? new RewardNotification() : null;
        }
    }

    public class EventTests
    {
        private readonly NetworkEventHandler events = new NetworkEventHandler();
        private readonly List<string> fired = new List<string>();
        /// <summary>
        /// Loaded with the JSON mold reader from the MoldTests schema and molds. xUnit makes a new
        /// instance per test, so each test has its own fired list and handler.
        /// </summary>
        private readonly MoldManager molds = MoldTests.Load(new MoldReaderJson(), MoldTests.Molds);

        public EventTests()
        {
            // The event arguments are the event object itself, and entries are appended in raise
            // order, so the assertions check how events and notifications interleave.
            events.NetworkEvents += (s, e) => fired.Add("event " + ((AbstractNetworkEvent) e).key);
            events.NotificationEvents += (s, e) => fired.Add("notification " + ((RewardNotification) e).key);
        }

        /// <summary>
        /// Example: Batch("a1", "x2") gives
        /// {"data":{"events":[{"type":"reward","key":"a1","acknowledge":true,"amount":5},{"type":"reward","key":"x2","acknowledge":false,"amount":0}]}}.
        /// ToLower is needed because bool.ToString yields "True" or "False", which JSON does not
        /// accept. An empty key gets acknowledge false and amount 5.
        /// </summary>
        private static string Batch(params string[] keys)
        {
            var batch = new List<string>();
            foreach (var key in keys)
                batch.Add("{\"type\":\"reward\",\"key\":\"" + key + "\",\"acknowledge\":" + key.StartsWith("a").ToString().ToLower() + ",\"amount\":" + (key.StartsWith("x") ? 0 : 5) + "}");
            return "{\"data\":{\"events\":[" + string.Join(",", batch) + "]}}";
        }

        [Fact]
        public void PushedEventsFireNotifyAcknowledgeAndKick()
        {
            using (var session = new GameSession(Batch("a1", "a2", "n3"), "{\"data\":{\"events\":[{\"type\":\"kick\",\"key\":\"k\"}]}}"))
            {
                var handler = new NetworkEventsPacketHandler(session.network, events, new TestEventParser { molds = molds });
                session.network.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived += (s, e) => handler.ParseEvent(molds, ((JsonEventArgs) e).json);
                var kicked = false;
                session.network.ServerKickEvent += (s, e) => kicked = true;

                // One slow frame while the login goes out: its reply and the pushed packets arrive
                // before the loop runs again.
                session.network.connectionHandler.StartConnect();
                Loop.Until(() => session.State == TcpConnectionState.LoginRequest);
                System.Threading.Thread.Sleep(300);
                // The kick is the last pushed line and the second server line is the acknowledge
                // call, so both together mean the whole push has been handled.
                Loop.Until(() => kicked && session.server.ReceivedLines.Count == 2);
                Assert.Equal(TcpConnectionState.Ready, session.State);
                Assert.Empty(session.desyncs);

                Assert.Equal(new[] { "event a1", "notification a1", "event a2", "notification a2", "event n3", "notification n3", "event k" }, fired);
                // Only a1 and a2 carry acknowledge true, and both go out in one call. n3 is left
                // out.
                Assert.Equal("call 1 event/acknowledge?event_keys[]=a1&event_keys[]=a2", session.server.ReceivedLines[1]);
            }
        }

        [Fact]
        public void NotificationsFireOncePerKeyAmongTheLastFifty()
        {
            using (var network = new NetworkHandler())
            {
                network.SetHttpHandler(new UnityHttpHandler());
                var handler = new NetworkEventsPacketHandler(network, events, new TestEventParser { molds = molds });
                // The second n1 gets no notification, both empty keys get one each, and x1 fails
                // validation.
                handler.ParseEvent(molds, JsonUtils.ConvertToJsonData(Batch("n1", "n1", "", "", "x1")));
                Loop.For(20);
                Assert.Equal(new[] { "event n1", "notification n1", "event n1", "event ", "notification ", "event ", "notification ", "event x1" }, fired);

                var keys = new List<string>();
                // The fifty keys n2 to n51 fill the window and push n1 out. On the next batch n1
                // notifies again, while n51 and n10 are still in the window and fire only events.
                for (var i = 2; i <= 51; i++)
                    keys.Add("n" + i);
                handler.ParseEvent(molds, JsonUtils.ConvertToJsonData(Batch(keys.ToArray())));
                Loop.For(20);
                fired.Clear();
                handler.ParseEvent(molds, JsonUtils.ConvertToJsonData(Batch("n1", "n51", "n10")));
                Loop.For(20);
                Assert.Equal(new[] { "event n1", "notification n1", "event n51", "event n10" }, fired);
            }
        }

        [Fact]
        public void BatchIsSkippedWithoutMoldsAndShutdownIsRaised()
        {
            using (var network = new NetworkHandler())
            using (var log = new RecordingLogger())
            {
                network.SetHttpHandler(new UnityHttpHandler());
                var handler = new NetworkEventsPacketHandler(network, events, new TestEventParser());
                var shutdown = false;
                network.ServerShutdownEvent += (s, e) => shutdown = true;

                // With an empty MoldManager the whole batch of two is skipped and logged, and its
                // shutdown entry raises nothing. The same entry with loaded molds then raises
                // ServerShutdownEvent.
                handler.ParseEvent(new MoldManager(), JsonUtils.ConvertToJsonData("{\"data\":{\"events\":[{\"type\":\"shutdown\"},{\"type\":\"reward\"}]}}"));
                Loop.For(20);
                Assert.Empty(fired);
                Assert.False(shutdown);
                Assert.True(log.Has("Skipped 2 events"));

                handler.ParseEvent(molds, JsonUtils.ConvertToJsonData("{\"data\":{\"events\":[{\"type\":\"shutdown\"}]}}"));
                Loop.Until(() => shutdown);
            }
        }
    }
}
