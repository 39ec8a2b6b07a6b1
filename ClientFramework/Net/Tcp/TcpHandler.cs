/*
 * Bundles the TCP connection with a packet reader, a packet writer and a packet handler built over
 * the two. Whenever the connection raises ConnectedEvent, the new network stream is handed to both
 * the reader and the writer, so each reconnect moves them onto the current socket. A packet error
 * from the handler closes the connection with reason Error unless it is already fully
 * disconnected. Dispose releases the reader, the writer and the connection.
 */
using System;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;

namespace BelsaNex.ClientFramework.Net.Tcp
{
    public class TcpHandler : IDisposable
    {
        //Private data
        private TcpConnection tcpConnection;
        private TcpPacketReader packetReader;
        private TcpPacketWriter packetWriter;
        private TcpPacketHandler packetHandler;
        private bool disposed;

        public TcpPacketReader PacketReader { get { return packetReader; } }
        public TcpPacketWriter PacketWriter { get { return packetWriter; } }
        public TcpPacketHandler PacketHandler { get { return packetHandler; } }
        public TcpConnection Connection { get { return tcpConnection; } }

        public TcpHandler()
        {
            tcpConnection = new TcpConnection();
            tcpConnection.ConnectedEvent += OnTcpConnected;
            packetReader = new TcpPacketReader();
            packetWriter = new TcpPacketWriter();
            packetHandler = new TcpPacketHandler(packetReader, packetWriter);
            packetHandler.OnPacketError += OnTcpPacketError;
        }

        /// <summary>
        /// If the client is already gone, this logs a warning instead of calling Disconnect again.
        /// </summary>
        private void OnTcpPacketError(object sender, EventArgs e)
        {
            if (!Connection.IsFullyDisconnected())
            {
                Connection.Disconnect(TcpDisconnectReason.Error);
            }
            else
            {
                NetLogger.Warning("Already disconnected");
            }
        }

        private void OnTcpConnected(object source, EventArgs e)
        {
            // The cast assumes ConnectedEvent always carries TcpConnectedEventArgs, which is what
            // TcpConnection.ConnectResponse sends.
            var eventArgs = (TcpConnectedEventArgs) e;
            var networkStream = eventArgs.networkStream;
            packetReader.SetStream(networkStream);
            packetWriter.SetStream(networkStream);
        }

        public bool IsConnected()
        {
            return tcpConnection.IsConnected();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing)
            {
                // Dispose managed resources.
                packetReader.Dispose();
                packetWriter.Dispose();
                tcpConnection.Dispose();
            }
            // Note disposing has been done.
            disposed = true;
        }

        ~TcpHandler()
        {
            Dispose(false);
        }
    }
}
