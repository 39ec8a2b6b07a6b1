/*
 * Wraps an HTTP response in event arguments and turns such arguments back into text. GetText
 * returns null if the arguments are not HttpEventArgs or if the response or its data is null, and
 * otherwise decodes the bytes with FileUtils.GetString.
 */
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientFramework.Net.Event;
using System;

namespace BelsaNex.ClientFramework.Net.Http.Common {
    public class HttpEventArgs : EventArgs {
        public readonly HttpResponse response;

        public HttpEventArgs(HttpResponse response) {
            this.response = response;
        }

        public static string GetText(EventArgs e) {
            HttpEventArgs args = e as HttpEventArgs;
            if (null == args) {
                return null;
            }

            HttpResponse resp = args.response;
            if (null == resp) {
                return null;
            }

            byte[] data = resp.Data;
            if (null == data) {
                return null;
            }

            return FileUtils.GetString(data);
        }
    }
}
