/*
 * Holds the outcome of an HTTP request: a NetworkResult and the response bytes, both fixed at
 * construction.
 */
namespace BelsaNex.ClientFramework.Net.Http.Common {
    public class HttpResponse {
        /// <summary>
        /// A failed request, with no data.
        /// </summary>
        public static readonly HttpResponse Error = new HttpResponse(NetworkResult.Error, null);

        private readonly NetworkResult result;
        /// <summary>
        /// Null in the shared Error response, so check Result before reading the bytes.
        /// </summary>
        private readonly byte[] data;

        public NetworkResult Result {
            get { return result; }
        }

        public byte[] Data {
            get { return data; }
        }

        public HttpResponse(NetworkResult result, byte[] data) {
            this.result = result;
            this.data = data;
        }
    }
}
