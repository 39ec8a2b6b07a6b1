/*
 * Carries one string, fixed at construction, to the event's handlers.
 */
using System;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class TextEventArgs : EventArgs
    {
        public readonly string text;

        public TextEventArgs(string text)
        {
            this.text = text;
        }
    }
}
