using System;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// Base of the game's network events. The fields are named as the event JSON names them.
	/// </summary>
	public abstract class AbstractNetworkEvent : EventArgs
	{
		public String type;

		/// <summary>
		/// Unique per event; a notification is raised once per key.
		/// </summary>
		public String key;

		/// <summary>
		/// The server waits for the client to acknowledge the event's key.
		/// </summary>
		public bool acknowledge;
	}
}
