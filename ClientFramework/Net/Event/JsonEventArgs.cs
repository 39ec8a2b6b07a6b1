/*
 * Carries a parsed LitJson value, fixed at construction, to the event's handlers.
 */
using System;
using LitJson;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class JsonEventArgs : EventArgs
    {
        public readonly JsonData json;

        public JsonEventArgs(JsonData json)
        {
            this.json = json;
        }
    }
}
