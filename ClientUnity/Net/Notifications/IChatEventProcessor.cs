using System;

namespace BelsaNex.ClientUnity.Net.Notifications
{
	/// <summary>
	/// The game's handler of chat events.
	/// </summary>
	public interface IChatEventProcessor
	{
		void HandleEvent(object sender, EventArgs chatEvent);
	}
}
