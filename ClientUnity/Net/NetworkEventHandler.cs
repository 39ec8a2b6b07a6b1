/*
 * Fires each of the three events with the caller's sender and arguments through
 * MessageQueue.Invoke. A subscriber to one kind of event sees none of the other two.
 */
using System;
using BelsaNex.ClientFramework.Threading.Messaging;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// Raises the network, notification and chat events on the main loop.
	/// </summary>
	public class NetworkEventHandler
	{
		public event EventHandler NetworkEvents;
		public event EventHandler NotificationEvents;
		public event EventHandler ChatEvents;

		public void FireNetworkEvent(object sender, AbstractNetworkEvent networkEvent)
		{
			// The handler list is read at the moment Fire is called, so a handler added after that
			// call does not get this event.
			MessageQueue.Invoke(NetworkEvents, sender, networkEvent);
		}

		public void FireNotificationEvent(object sender, AbstractNotificationEvent notificationEvent)
		{
			MessageQueue.Invoke(NotificationEvents, sender, notificationEvent);
		}

		public void FireChatEvent(object sender, EventArgs chatEvent)
		{
			MessageQueue.Invoke(ChatEvents, sender, chatEvent);
		}
	}
}
