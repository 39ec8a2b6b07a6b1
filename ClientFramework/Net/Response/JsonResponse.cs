using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Utils;
using LitJson;

namespace BelsaNex.ClientFramework.Net.Response
{
    /// <summary>
    /// The outcome fields of a server reply. A missing "error" reads as Error.None.
    /// </summary>
    public class JsonResponse
    {
        public readonly bool success;
        public readonly Error error;
        public readonly string errorMessage;

        public JsonResponse(JsonData data)
        {
            success = data.Get("success").GetBoolean();
            error = (Error) data.Get("error").GetInt();
            errorMessage = data.Get("error_message").GetString(true);
        }
    }
}
