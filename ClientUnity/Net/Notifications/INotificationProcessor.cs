using System;

namespace BelsaNex.ClientUnity.Net.Notifications
{
	/// <summary>
	/// The game's handler of one notification type.
	/// </summary>
	public interface INotificationProcessor
	{
		/// <summary>
		/// Keeps the notification; called before HandleNotification.
		/// </summary>
		void AddNotification(object notification);

		void HandleNotification(object sender, AbstractNotificationEvent notificationEvent);
	}
}
