/*
 * The test class registers itself as the notification, network event and chat processor, so each
 * callback appends a tagged line to one list and the test can check which processors ran and in
 * what order. Events fired before GameInit produce nothing, even while the message loop runs.
 * GameInit then delivers them in a fixed order that differs from the order they were fired. After
 * that, new events are passed on as the loop processes them, and Destroy stops all further
 * delivery.
 */
using System;
using System.Collections.Generic;
using BelsaNex.ClientUnity.Net;
using BelsaNex.ClientUnity.Net.Notifications;
using Xunit;

namespace BelsaNex.Tests
{
    public class NotificationTests : INotificationProcessor, INetEventProcessor, IChatEventProcessor
    {
        private readonly List<string> handled = new List<string>();

        void INotificationProcessor.AddNotification(object notification) { handled.Add("add " + notification); }
        /// <summary>
        /// The cast holds because the only notification fired in this test is a RewardNotification.
        /// </summary>
        void INotificationProcessor.HandleNotification(object sender, AbstractNotificationEvent e) { handled.Add("notification " + ((RewardNotification) e).key); }
        void INetEventProcessor.HandleEvent(object sender, AbstractNetworkEvent e) { handled.Add("event " + e.key); }
        void IChatEventProcessor.HandleEvent(object sender, EventArgs e) { handled.Add("chat " + sender); }

        [Fact]
        public void NetProcessorHoldsEventsUntilGameInitThenPassesThemOn()
        {
            var events = new NetworkEventHandler();
            var processor = new NetProcessor();
            processor.Init(events);
            processor.AddNotificationProcessor("reward", this);
            processor.AddNetEventProcessors("reward", this);
            processor.SetChatEventProcessor(this);
            // A plain ChatEvents listener is added next to the chat processor; the expected list
            // shows the listener runs before the processor.
            processor.ChatEvents += (s, e) => handled.Add("chat listener " + s);

            events.FireChatEvent("alice", EventArgs.Empty);
            events.FireNotificationEvent(this, new RewardNotification { key = "r1" });
            events.FireNetworkEvent(this, new TestNetworkEvent { type = "reward", key = "r1" });
            // No processor is registered for "quest", so this event must add no entry, either
            // before or after GameInit.
            events.FireNetworkEvent(this, new TestNetworkEvent { type = "quest", key = "q1" });
            // Pumping the loop for 20 ms gives any early delivery a chance to show up before the
            // emptiness check.
            Loop.For(20);
            Assert.Empty(handled);

            processor.GameInit();
            // Held network events come first, then the notification is added and handled, then the
            // chat listener and the chat processor run, even though the chat event was fired
            // first.
            Assert.Equal(new[] { "event r1", "add r1", "notification r1", "chat listener alice", "chat alice" }, handled);

            handled.Clear();
            events.FireNetworkEvent(this, new TestNetworkEvent { type = "reward", key = "r2" });
            // Once GameInit has run, an event reaches its processor as soon as the loop processes
            // the queue.
            Loop.Until(() => handled.Count == 1);
            Assert.Equal("event r2", handled[0]);

            processor.Destroy(events);
            events.FireNetworkEvent(this, new TestNetworkEvent { type = "reward", key = "r3" });
            Loop.For(20);
            // After Destroy, r3 reaches no processor, so the list still holds only the r2 entry.
            Assert.Single(handled);
        }
    }
}
