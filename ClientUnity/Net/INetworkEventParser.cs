using System;
using LitJson;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// The game's parser of network events, handed in by the game.
	/// </summary>
	public interface INetworkEventParser
	{
		/// <summary>
		/// The game's event for the type, read from the event's JSON. Never null.
		/// </summary>
		AbstractNetworkEvent ParseEvent(String type, JsonData data);

		/// <summary>
		/// A new notification event for the type, to be filled from the event's JSON, or null when
		/// the type raises no notification.
		/// </summary>
		AbstractNotificationEvent CreateNotificationEvent(String type);
	}
}
