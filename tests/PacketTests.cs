/*
 * The test acts as the server through a socket accepted from a loopback listener, with a
 * TcpHandler as the client. Each frame it sends is a 4-byte length followed by the body. The tests
 * check that frames split across or joined within TCP segments still reach the right packet
 * filter, and that a ping is answered with "pong". They also cover gzip-compressed bodies, a
 * packet that fails when the connection resets mid-write, and writer packets arriving as
 * newline-ended lines. The constructor connects and subscribes the three filters, which append to
 * one list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using Xunit;

namespace BelsaNex.Tests
{
    /// <summary>
    /// A TcpHandler connected to a listener the test opens on loopback, as the server's side.
    /// </summary>
    public class PacketTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, which the constructor reads back
        /// from LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpHandler handler = new TcpHandler();
        private readonly Socket server;
        private readonly List<string> received = new List<string>();

        public PacketTests()
        {
            listener.Start();
            var connected = false;
            handler.Connection.ConnectedEvent += (s, e) => connected = true;
            handler.Connection.Connect("127.0.0.1", ((IPEndPoint) listener.LocalEndpoint).Port);
            // AcceptSocket blocks until the handler's connect arrives; the loop is then pumped
            // until ConnectedEvent has set the flag.
            server = listener.AcceptSocket();
            Loop.Until(() => connected);

            var packets = handler.PacketHandler;
            packets.GetPacketFilter(TcpPacketType.Json).PacketReceived += (s, e) => received.Add("json " + ((JsonEventArgs) e).json["n"]);
            packets.GetPacketFilter(TcpPacketType.Text).PacketReceived += (s, e) => received.Add("text " + ((TextEventArgs) e).text);
            packets.GetPacketFilter(TcpPacketType.Ping).PacketReceived += (s, e) => received.Add("ping " + ((PingEventArgs) e).ping);
        }

        public void Dispose()
        {
            handler.Dispose();
            server.Close();
            listener.Stop();
        }

        /// <summary>
        /// BitConverter gives the length in host byte order, and reversing it on a little-endian
        /// host puts the high byte first: a body of 8 bytes gets the prefix 00 00 00 08.
        /// </summary>
        private static byte[] Frame(byte[] body)
        {
            var length = BitConverter.GetBytes(body.Length);
            Array.Reverse(length);
            var frame = new byte[4 + body.Length];
            length.CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            return frame;
        }

        /// <summary>
        /// The newline is part of the body and is counted in the length prefix.
        /// </summary>
        public static byte[] Frame(string text)
        {
            return Frame(Encoding.UTF8.GetBytes(text + "\n"));
        }

        /// <summary>
        /// Reading one byte at a time stops exactly at the newline, so nothing after it is
        /// consumed. The 5-second ReceiveTimeout makes Receive throw instead of hanging.
        /// </summary>
        private string ReadLine()
        {
            var line = new StringBuilder();
            var one = new byte[1];
            server.ReceiveTimeout = 5000;
            while (server.Receive(one) == 1 && one[0] != '\n')
                line.Append((char) one[0]);
            return line.ToString();
        }

        [Fact]
        public void SplitAndJoinedFramesReachTheirFiltersAndPingIsAnswered()
        {
            // The first frame is 12 bytes: a 4-byte prefix and the 8-byte body of the JSON plus
            // its newline. It goes out as 3 bytes (a partial prefix), then 4 bytes (the last
            // prefix byte and 3 body bytes), then the remaining 5 bytes in one send joined with
            // three whole frames. The sleeps keep these sends apart.
            var first = Frame("{\"n\":1}");
            server.Send(first, 0, 3, SocketFlags.None);
            System.Threading.Thread.Sleep(50);
            server.Send(first, 3, 4, SocketFlags.None);
            System.Threading.Thread.Sleep(50);
            var rest = new MemoryStream();
            rest.Write(first, 7, first.Length - 7);
            rest.Write(Frame("hello world"));
            rest.Write(Frame("ping"));
            rest.Write(Frame("{\"n\":2}"));
            server.Send(rest.ToArray());

            Loop.Until(() => received.Count == 4);
            // Entries arrive in stream order, and the ping frame fires the Ping filter as well as
            // making the client write a "pong" line back.
            Assert.Equal(new[] { "json 1", "text hello world", "ping True", "json 2" }, received);
            Assert.Equal("pong", ReadLine());
        }

        [Fact]
        public void GzipModeReadsCompressedFrames()
        {
            // The body here is compressed JSON with no newline, and the length prefix counts the
            // compressed bytes.
            handler.PacketReader.EnableGZip();
            var zipped = new MemoryStream();
            // Disposing the GZipStream flushes the compressed data and its trailer; ToArray still
            // works on the closed MemoryStream.
            using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
                gzip.Write(Encoding.UTF8.GetBytes("{\"n\":\"zipped\"}"));
            server.Send(Frame(zipped.ToArray()));

            Loop.Until(() => received.Count == 1);
            Assert.Equal("json zipped", received[0]);
        }

        [Fact]
        public void ConnectionResetDuringAWriteFailsThePacket()
        {
            var failed = false;
            // 64 << 20 is 67,108,864 characters, more than the socket buffers take while the
            // server reads nothing, so the write stays pending.
            var packet = new TcpSendPacket(new string('x', 64 << 20));
            packet.OnPacketFailedToSend += () => failed = true;
            handler.PacketWriter.Add(packet);
            // The server reads nothing, so the write is still in flight when it resets.
            System.Threading.Thread.Sleep(200);
            // A linger time of zero makes Close reset the connection instead of closing it
            // gracefully, and this makes the pending write fail.
            server.LingerState = new LingerOption(true, 0);
            server.Close();
            Loop.Until(() => failed);
        }

        [Fact]
        public void WriterPacketsReachTheSocketAsLines()
        {
            var sent = 0;
            handler.PacketWriter.PacketSent += (s, e) => sent++;
            // Packets are written in the order they were added, each as one line.
            handler.PacketWriter.Add(new TcpPacket("login login_code=abc&new=1"));
            handler.PacketWriter.Add(new TcpPacket("pong"));

            Assert.Equal("login login_code=abc&new=1", ReadLine());
            Assert.Equal("pong", ReadLine());
            // PacketSent is counted through the loop, so the test waits for both events after the
            // lines have been read.
            Loop.Until(() => sent == 2);
        }
    }
}
