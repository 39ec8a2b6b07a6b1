using System;

namespace BelsaNex.ClientUnity.Net.Notifications
{
	/// <summary>
	/// The game's handler of one network event type.
	/// </summary>
	public interface INetEventProcessor
	{
		void HandleEvent(object sender, AbstractNetworkEvent networkEvent);
	}
}
