/*
 * Reads length-prefixed packets from the network stream on a background thread and raises
 * PacketReceived with each decoded TcpTextPacket. Run loops calling ReadPacketsSync, which blocks
 * on the stream, appends everything currently available to readBuffer and then lets
 * OnPacketComplete cut packets out of it. Each packet is a 4-byte big-endian length followed by
 * that many bytes, plain text or GZip data depending on the gzip flag. Incomplete data stays in
 * readBuffer across reads, while a closed socket or any exception ends the thread and, unless
 * disposed, raises PacketError.
 */
using System;
using System.IO;
using System.Net.Sockets;

using BelsaNex.ClientFramework.IO;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net.Event;

namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public class TcpPacketReader : TcpPacketStreamIO {

        public static readonly byte[] LineBreakBytes = FileUtils.GetBytes("\n");
        public event EventHandler PacketReceived;
        public const int BufferSize = 8192;
        private MemoryStream readBuffer = null;
        private byte[] buffer = new byte[BufferSize];
        /// <summary>
        /// Count of bytes written into readBuffer, used instead of the stream length when checking
        /// for a full packet.
        /// </summary>
        private int bufferLength;
        private bool gzipResponses;
        /// <summary>
        /// Counts the times a length prefix was read as zero or less and the buffer was kept.
        /// </summary>
        private int preventDiscard;
        /// <summary>
        /// Counts length prefixes whose first two bytes are both nonzero; see ReadUInt32.
        /// </summary>
        private int invalidBufferCount;

        public TcpPacketReader() {

        }

        public bool IsGZipEnabled() {
            return gzipResponses;
        }

        public void EnableGZip() {
            gzipResponses = true;
        }

        public void DisableGZip() {
            gzipResponses = false;
        }

        public int GetInvalidBufferCount() {
            return invalidBufferCount;
        }

        public int GetPreviouslyDiscardedBuffers() {
            return preventDiscard;
        }

        public int GetBufferLength() {
            return bufferLength;
        }

        public long GetMemoryStreamLength() {
            return readBuffer == null ? 0 : readBuffer.Length;
        }

        protected override void Run() {
            while (true) {
                try {
                    if (cancelToken.IsCancelRequest) { break; }

                    // False means Read returned no bytes, which is taken as the peer closing the
                    // connection.
                    if (!ReadPacketsSync()) {
                        // Close thread and dispose
                        if (!disposed) {
                            NetLogger.Warning("Socket has been closed (read)");
                            OnPacketError();
                        }

                        break;
                    }
                } catch (SocketException ex) {
                    if (!disposed) {
                        NetLogger.Warning("Socket exception: " + ex.Message);
                        OnPacketError();
                    }
                    break;
                } catch (Exception ex) {
                    if (!disposed) {
                        if (ex.InnerException is SocketException) {
                            NetLogger.Warning("Socket exception: " + ex.Message);
                        } else {
                            NetLogger.Exception(ex);
                        }
                        OnPacketError();
                    }
                    break;
                }
            }
        }

        private bool ReadPacketsSync() {
            int read = stream.Read(buffer, 0, buffer.Length);

            // Nothing read means the socket has been closed
            if (read <= 0) {
                return false;
            }

            // See if there is a full packet waiting
            while (read > 0) {
                // A new stream starts a fresh packet; a stream kept from an earlier call still
                // holds an incomplete packet and is appended to.
                if (null == readBuffer) {
                    readBuffer = new MemoryStream(read);
                    bufferLength = 0;
                }

                // Write buffered data
                readBuffer.Write(buffer, 0, read);

                // Update bytes received
                bufferLength += read;

                // Discontinue reading if disposed
                if (disposed) {
                    return true;
                }

                // Check if there is more data
                if (!stream.DataAvailable) {
                    break;
                }

                // Read more data
                read = stream.Read(buffer, 0, buffer.Length);
            }

            OnPacketComplete();
            return true;
        }

        private void OnPacketComplete() {
            if (null != readBuffer && readBuffer.Length > 0 && !cancelToken.IsCancelRequest) {

                if (gzipResponses) {
                    // A false result means the buffered bytes are not yet a whole packet;
                    // returning here keeps readBuffer and bufferLength so the next read appends to
                    // them.
                    if (!ReadGZipPacket()) {
                        return;
                    }
                } else {
                    if (!ReadPacket()) {
                        return;
                    }
                }
            }

            if (null != readBuffer) {
                readBuffer.Close();
                readBuffer = null;
                bufferLength = 0;
            }
        }

        private bool ReadGZipPacket() {
            byte[] buffer = readBuffer.GetBuffer();
            int length = (int) ReadUInt32(buffer);

            // Make sure it's a positive number
            if (length <= 0) {
                // Don't discard the buffer! Wait for more GZip data..
                preventDiscard++;
                return false;
            }

            // Get length of gzip
            int read = bufferLength - 4;

            // Make sure we have all our data first
            if (read < length) {
                return false;
            }

            // Send it
            if (read > length) {
                // With surplus bytes, the first packet is unzipped, the bytes after length + 4
                // become a new buffer, and the method recurses on it.
                TcpTextPacket packet = new TcpTextPacket(GetStringFromGZipBuffer(4, length), false);
                PacketReceived(this, new TcpPacketEventArgs(packet));
                readBuffer.Close();

                // Clear out buffer
                int remaining = length + 4;

                // Create new buffer and see if there is another packet..
                int newBufferLen = bufferLength - remaining;

                // If no more data is available, break
                if (0 == newBufferLen) {
                    return true;
                }

                readBuffer = new MemoryStream(newBufferLen);
                // buffer holds the old stream's array by a local reference, so the surplus can
                // still be copied after that stream is closed.
                readBuffer.Write(buffer, remaining, newBufferLen);
                bufferLength = newBufferLen;

                return ReadGZipPacket();
            } else {
                TcpTextPacket packet = new TcpTextPacket(GetStringFromGZipBuffer(4, length), false);
                PacketReceived(this, new TcpPacketEventArgs(packet));

                return true;
            }
        }

        /// <summary>
        /// Uses the same framing as ReadGZipPacket, but the payload is decoded as text with
        /// FileUtils and only length - 1 bytes are read, so the last byte of each payload is left
        /// out of the string.
        /// </summary>
        private bool ReadPacket() {
            byte[] buffer = readBuffer.GetBuffer();
            int length = (int) ReadUInt32(buffer);

            // Make sure it's a positive number
            if (length <= 0) {
                // Don't discard the buffer! Wait for more data..
                preventDiscard++;
                return false;
            }

            // Get length of data
            int read = bufferLength - 4;

            // Make sure we have all our data first
            if (read < length) {
                return false;
            }

            // Send it
            if (read > length) {
                // Example: prefix 5 with 12 bytes buffered gives read 8, so bytes 4 to 7 become
                // the text, remaining is 9 and newBufferLen is 3. Those 3 bytes go into a new
                // stream, and in the recursive call an array shorter than 4 makes ReadUInt32
                // return 0, so the call returns false and the bytes wait for the next read.
                TcpTextPacket packet = new TcpTextPacket(GetStringFromBuffer(4, length - 1), false);
                PacketReceived(this, new TcpPacketEventArgs(packet));
                readBuffer.Close();

                // Clear out buffer
                int remaining = length + 4;

                // Create new buffer and see if there is another packet..
                int newBufferLen = bufferLength - remaining;

                // If no more data is available, break
                if (0 == newBufferLen) {
                    return true;
                }

                readBuffer = new MemoryStream(newBufferLen);
                readBuffer.Write(buffer, remaining, newBufferLen);
                bufferLength = newBufferLen;

                return ReadPacket();
            } else {
                TcpTextPacket packet = new TcpTextPacket(GetStringFromBuffer(4, length - 1), false);
                PacketReceived(this, new TcpPacketEventArgs(packet));

                return true;
            }
        }

        /// <summary>
        /// Reads the first four bytes as a big-endian unsigned length, for example 00 00 01 2C
        /// gives 300, and an array shorter than four gives 0. A value whose first two bytes are
        /// both nonzero is logged and counted but still returned; one of 2^31 or more turns
        /// negative after the callers' int cast and is handled like zero.
        /// </summary>
        private uint ReadUInt32(byte[] buffer) {
            if (buffer.Length < 4) { return 0; }
            if (buffer[0] != 0 && buffer[1] != 0) {
                FrameworkLogger.Error("Incorrect message length: " + ((uint) (buffer[0]) << 24 | (uint) (buffer[1]) << 16 | (uint) (buffer[2]) << 8 | (uint) (buffer[3])));
                invalidBufferCount++;
            }

            return ((uint) (buffer[0]) << 24 | (uint) (buffer[1]) << 16 | (uint) (buffer[2]) << 8 | (uint) (buffer[3]));
        }

        private string GetStringFromGZipBuffer(int index, int count) {
            return ZipUtils.GetString(readBuffer.GetBuffer(), index, count);
        }

        private string GetStringFromBuffer(int index, int count) {
            return FileUtils.GetString(readBuffer.GetBuffer(), index, count);
        }

        /// <summary>
        /// Start calls this under the thread lock, so each start drops any partial packet.
        /// </summary>
        protected override void Reset() {
            // Reset read buffers
            if (readBuffer != null) {
                readBuffer.Dispose();
                readBuffer = null;
            }
        }

        /// <summary>
        /// Frees the read buffer before the base class cancels and closes the stream; with disposed
        /// set, later read errors raise no event.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposed) return;

            if (null != readBuffer) {
                readBuffer.Dispose();
                readBuffer = null;
            }

            base.Dispose(disposing);

            disposed = true;
        }
    }
}
