/*
 * Base for the reader and writer: it holds the network stream, runs Run on a background thread,
 * and reports errors as PacketError through MessageQueue. SetStream swaps in a new stream and
 * starts the thread, Cancel sets the token that the Run loops check, and Dispose cancels and
 * disposes the stream.
 */
using System;
using System.Net.Sockets;
using System.Threading;

using BelsaNex.ClientFramework.IO;
using BelsaNex.ClientFramework.Threading.ThreadPool;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Net.Event;

namespace BelsaNex.ClientFramework.Net.Tcp.Packet {
    public abstract class TcpPacketStreamIO : IDisposable {

        public event EventHandler PacketError;
        protected NetworkStream stream;
        public readonly object streamLock = new object();
        public readonly object threadLock = new object();
        protected Thread thread;
        protected bool disposed;
        protected CancelToken cancelToken = new CancelToken();

        public TcpPacketStreamIO() {

        }

        public void SetStream(NetworkStream stream) {
            NetworkStream oldStream = null;
            lock (streamLock) {
                // A null stream leaves the current stream and the thread untouched.
                if (null == stream) {
                    return;
                }

                oldStream = this.stream;
                this.stream = stream;
            }

            if (null != oldStream) {
                oldStream.Dispose();
            }

            // An unreadable stream raises PacketError instead of starting the thread.
            if (!stream.CanRead) {
                OnPacketError();
            } else {
                Start();
            }
        }

        protected virtual void Reset() {

        }

        protected void Start() {
            if (disposed) {
                return;
            }

            lock (threadLock) {
                Reset();
                // Lets run the thread once to keep it going
                if (thread == null || !thread.IsAlive) {
                    thread = new Thread(this.Run);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }

        protected abstract void Run();

        public virtual void Cancel() {
            cancelToken.Cancel();
        }

        protected void OnPacketError() {
            MessageQueue.Invoke(PacketError, this);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false and so skips Cancel, but both paths dispose the stream.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposed) return;

            if (disposing) {
                Cancel();
            }

            if (null != stream) {
                stream.Dispose();
            }

            disposed = true;
        }

        ~TcpPacketStreamIO() {
            Dispose(false);
        }
    }
}
