using System;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Utils;
using LitJson;

namespace BelsaNex.ClientFramework.Net.Response
{
    /// <summary>
    /// Reads every server reply. A reply that failed with a desync error raises OnDesyncDelegate,
    /// and one that asks for a new login also raises OnDeauthenticateDelegate.
    /// </summary>
    public class JsonResponseHandler
    {
        private readonly NetworkHandler networkHandler;

        public event DesyncEvent OnDesyncDelegate;
        public event Action OnDeauthenticateDelegate;

        public JsonResponseHandler(NetworkHandler networkHandler)
        {
            this.networkHandler = networkHandler;
        }

        /// <summary>
        /// Null for null data or data that is not an object.
        /// </summary>
        public JsonResponse HandleResponse(JsonData data)
        {
            if (data == null || !data.IsObject)
                return null;

            var response = new JsonResponse(data);
            if (!response.success && ErrorUtils.IsDesyncError(response.error))
            {
                NetLogger.Warning("Desync error: " + response.error + " " + response.errorMessage);
                if (OnDesyncDelegate != null)
                    OnDesyncDelegate(networkHandler, new DesyncEventArgs(response.error, false));
                if (response.error == Error.ReLoginRequired && OnDeauthenticateDelegate != null)
                    OnDeauthenticateDelegate();
            }
            return response;
        }
    }
}
