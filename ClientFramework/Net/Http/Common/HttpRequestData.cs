using System;
using BelsaNex.ClientFramework.Threading.Messaging;

namespace BelsaNex.ClientFramework.Net.Http.Common {
    /// <summary>
    /// One HTTP request for an IHttpHandler: a POST of postData, or a GET when it is null.
    /// </summary>
    public class HttpRequestData {
        public readonly string uri;
        public readonly byte[] postData;

        public event EventHandler ResponseEvent;

        public HttpRequestData(string uri, byte[] postData) {
            this.uri = uri;
            this.postData = postData;
        }

        /// <summary>
        /// Raises ResponseEvent on the main loop, with this request as sender.
        /// </summary>
        public void HandleResponse(HttpResponse response) {
            MessageQueue.Invoke(ResponseEvent, this, new HttpEventArgs(response));
        }
    }
}
