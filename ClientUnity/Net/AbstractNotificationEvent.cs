using System;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// Base of the game's notification events, filled from the JSON of the network event that
	/// raised them.
	/// </summary>
	public abstract class AbstractNotificationEvent : EventArgs
	{
		/// <summary>
		/// Names the processor that handles it.
		/// </summary>
		public abstract String GetNotificationType();

		/// <summary>
		/// False when the JSON did not give what the notification needs; it is then not raised.
		/// </summary>
		public abstract bool ValidateNotification();

		/// <summary>
		/// What the processor keeps of it.
		/// </summary>
		public abstract object GetNotification();
	}
}
