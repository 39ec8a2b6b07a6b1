/*
 * A console client that loads reward molds from molds.json and connects to the destination given
 * as its one argument. It sends JSON packets from the TCP connection through
 * NetworkEventsPacketHandler and the game's parser to Game.HandleEvent. Once the connection
 * reaches Ready it sends a single "player/hello" command. Main pumps MessageQueue every 16 ms
 * until the reply handler has counted two replies or 30 seconds pass, then prints statistics. It
 * exits with 0 for two replies, 1 for fewer, and 2 for wrong usage.
 */
using System;
using System.IO;
using System.Threading;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Command;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientUnity.Data;
using BelsaNex.ClientUnity.Data.Parser;
using BelsaNex.ClientUnity.Data.Utils;
using BelsaNex.ClientUnity.Net;
using BelsaNex.ClientUnity.Net.Notifications;
using BelsaNex.ClientUnity.Net.Session;
using LitJson;

namespace BelsaNex.Example
{
    /// <summary>
    /// The game's molds: a reward and the gold it gives.
    /// </summary>
    public class Reward : JsonGameMold
    {
        public int gold;
    }

    /// <summary>
    /// The game's reward event; "reward" names a reward mold.
    /// </summary>
    public class RewardEvent : AbstractNetworkEvent
    {
        /// <summary>
        /// ParseObject fills this only when the JSON value is a string. Because Reward is
        /// registered as a mold type, that string names the mold MoldManager returns, so "reward":
        /// "small" gives the Reward mold named "small".
        /// </summary>
        public Reward reward;
    }

    /// <summary>
    /// The game's side: device and server settings, its event parser and its event processor.
    /// </summary>
    public class Game : IGameInformationProvider, IServerEnvironment, INetworkEventParser, INetEventProcessor
    {
        public string destination;
        public MoldManager molds;

        public string GetUserLanguageCode() { return "en-US"; }
        public string GetPlatform() { return "example"; }
        public string GetSwrveId() { return null; }
        public string GetDeviceUid() { return "example-device"; }
        public string GetUserAgent() { return "BelsaNex example"; }
        public string GetLoginKey() { return null; }
        public string GetDataStorePath(string fileName) { return fileName; }
        public IServerEnvironment GetServerEnvironment() { return this; }
        public ServerType GetServerType() { return ServerType.Dev; }
        public string GetNetworkDestination() { return destination; }
        public string GetAssetBundleExtension() { return ".bundle"; }
        public bool IsDevEnvironment() { return true; }
        public string GetClientVersion() { return "1.0"; }

        public AbstractNetworkEvent ParseEvent(string type, JsonData data)
        {
            // The type argument is not read: every event is built as a RewardEvent and filled from
            // its JSON, including the base fields type, key and acknowledge.
            var networkEvent = new RewardEvent();
            JsonParserUtils.ParseObject(molds, networkEvent, data);
            return networkEvent;
        }

        public AbstractNotificationEvent CreateNotificationEvent(string type)
        {
            // Null for every type, which by the interface means no event here raises a
            // notification.
            return null;
        }

        public void HandleEvent(object sender, AbstractNetworkEvent networkEvent)
        {
            // The cast holds because ParseEvent builds only RewardEvent objects; subtype is
            // inherited from JsonGameMold, since Reward declares only gold.
            var reward = ((RewardEvent) networkEvent).reward;
            Console.WriteLine("Event " + networkEvent.key + ": " + reward.subtype + " reward of " + reward.gold + " gold");
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 marks wrong usage, kept apart from 1, which means too few replies
            // arrived.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example <destination, e.g. http://127.0.0.1:8080/>");
                return 2;
            }
            FrameworkLogger.Instance().SetLogger(new ConsoleLogger());
            FrameworkLogger.Instance().LogLevel = LogLevel.Warning;

            var molds = new MoldManager();
            // The type must be registered before the molds are read and before any event is
            // parsed, so ParseObject can resolve RewardEvent.reward to a mold.
            molds.RegisterMold<Reward>("reward");
            // molds.json is read from the executable's folder, not from the working directory.
            new MoldReaderJson().Parse(molds, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "molds.json")));
            var game = new Game { destination = args[0], molds = molds };

            var network = new NetworkHandler();
            network.SetGameInformationProvider(game);
            network.SetHttpHandler(new UnityHttpHandler());
            var statistics = new NetworkStatistics();
            statistics.Attach(network);

            var events = new NetworkEventHandler();
            var processor = new NetProcessor();
            processor.Init(events);
            processor.AddNetEventProcessors("reward", game);
            var packets = new NetworkEventsPacketHandler(network, events, game);
            // Each JSON packet is handed to NetworkEventsPacketHandler together with the molds;
            // the cast expects the JSON packet filter to raise JsonEventArgs.
            network.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived += (sender, e) => packets.ParseEvent(molds, ((JsonEventArgs) e).json);

            var replies = 0;
            // Counts replies whether they succeeded or failed; a reply without JsonData is printed
            // with its Error instead.
            network.commandHandler.ReceiveRequestEvent += (sender, e) =>
            {
                var request = (NetCommandRequest) sender;
                Console.WriteLine("Reply to " + request.GetApiCommand() + ": " + (request.JsonData != null ? request.JsonData.ToJson() : "failed, " + request.Error));
                replies++;
            };
            network.connectionHandler.StateChangeEvent += (sender, e) => Console.WriteLine("State: " + sender);

            network.connectionHandler.StartConnect();
            var end = DateTime.UtcNow.AddSeconds(30);
            var commandSent = false;
            while (replies < 2 && DateTime.UtcNow < end)
            {
                // NetworkEventHandler passes its events to MessageQueue.Invoke, and this call is
                // where this thread runs the queued work.
                MessageQueue.Process();
                // commandSent limits GameInit and the hello command to the first pass that sees
                // the Ready state.
                if (!commandSent && network.connectionHandler.GetConnectionState() == TcpConnectionState.Ready)
                {
                    processor.GameInit();
                    network.commandHandler.QueueCommand(new NetCommand("player/hello", "name=example", false));
                    commandSent = true;
                }
                // About 60 passes a second, so the loop does not spin at full speed.
                Thread.Sleep(16);
            }

            // Printed on timeout as well; Dispose then closes the network before the exit code is
            // returned.
            Console.WriteLine("Statistics: " + statistics.GetNetworkReport() + ", average round trip " + statistics.GetAverageResponseTime() + " ms");
            network.Dispose();
            return replies < 2 ? 1 : 0;
        }
    }
}
