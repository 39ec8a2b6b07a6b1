using System;
using System.Text;

namespace BelsaNex.ClientFramework.Net.Common
{
    /// <summary>
    /// Builds a form body, name=value pairs joined by '&amp;' with the values URL-encoded. A name
    /// may be added more than once, as for "event_keys[]".
    /// </summary>
    public class HttpPostParamBuilder
    {
        private readonly StringBuilder builder = new StringBuilder();

        /// <summary>
        /// A null value is sent empty.
        /// </summary>
        public void AddParam(string name, string value)
        {
            if (builder.Length > 0)
                builder.Append('&');
            builder.Append(name);
            builder.Append('=');
            builder.Append(Uri.EscapeDataString(value ?? ""));
        }

        public void AddParam(string name, int value)
        {
            AddParam(name, value.ToString());
        }

        public override string ToString()
        {
            return builder.ToString();
        }
    }
}
