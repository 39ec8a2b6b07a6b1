/*
 * Joins a NetworkHandler to a GameServer that is started in the constructor. TestGame supplies the
 * device and server settings and returns the server's Destination as the network destination. Any
 * push lines are written to a temp file that is given to the server, and every connection state
 * change and desync error is recorded for assertions. Connect starts the connection and polls
 * until it is Ready, and Dispose releases the network before the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientUnity.Net;
using BelsaNex.Stubs;

namespace BelsaNex.Tests
{
    /// <summary>
    /// The game's side of the connection: its device and server settings, with the destination
    /// pointed at the stand-in server.
    /// </summary>
    public class TestGame : IGameInformationProvider, IServerEnvironment
    {
        public string destination;
        public string deviceUid = "device-1";

        public string GetUserLanguageCode() { return "en-US"; }
        public string GetPlatform() { return "linux"; }
        public string GetSwrveId() { return null; }
        public string GetDeviceUid() { return deviceUid; }
        public string GetUserAgent() { return "tests"; }
        public string GetLoginKey() { return "key"; }
        public string GetDataStorePath(string fileName) { return Path.Combine(Path.GetTempPath(), fileName); }
        /// <summary>
        /// Returns itself, so the one object answers both the game information and the server
        /// environment interfaces.
        /// </summary>
        public IServerEnvironment GetServerEnvironment() { return this; }

        public ServerType GetServerType() { return ServerType.Dev; }
        public string GetNetworkDestination() { return destination; }
        public string GetAssetBundleExtension() { return ".bundle"; }
        public bool IsDevEnvironment() { return true; }
        public string GetClientVersion() { return "1.0"; }
    }

    /// <summary>
    /// A stand-in server and a NetworkHandler joined to it as the game joins them.
    /// </summary>
    public class GameSession : IDisposable
    {
        public readonly GameServer server;
        public readonly NetworkHandler network = new NetworkHandler();
        public readonly TestGame game = new TestGame();
        public readonly List<TcpConnectionState> states = new List<TcpConnectionState>();
        public readonly List<Error> desyncs = new List<Error>();

        public GameSession(params string[] pushLines)
        {
            string pushFile = null;
            // With no push lines the server gets a null file name.
            if (pushLines.Length > 0)
            {
                pushFile = Path.GetTempFileName();
                File.WriteAllLines(pushFile, pushLines);
            }
            server = new GameServer(0, 0, pushFile);
            server.Start();
            game.destination = server.Destination;
            network.SetGameInformationProvider(game);
            network.SetHttpHandler(new UnityHttpHandler());
            // The sender is the new state itself. It is cast and appended in the order the changes
            // are raised.
            network.connectionHandler.StateChangeEvent += (s, e) => states.Add((TcpConnectionState) s);
            network.DesyncEvent += (s, e) => desyncs.Add(((DesyncEventArgs) e).error);
        }

        public TcpConnectionState State
        {
            get { return network.connectionHandler.GetConnectionState(); }
        }

        public void Connect()
        {
            network.connectionHandler.StartConnect();
            Loop.Until(() => State == TcpConnectionState.Ready);
        }

        public void Dispose()
        {
            network.Dispose();
            server.Dispose();
        }
    }
}
