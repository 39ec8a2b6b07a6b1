using System;
using BelsaNex.ClientFramework.Net;
using LitJson;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// Handles global networking events.
	/// </summary>
	public class GlobalEventHandler
	{
		private NetworkHandler networkHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="BelsaNex.ClientUnity.Net.GlobalEventHandler"/> class.
		/// </summary>
		public GlobalEventHandler (NetworkHandler networkHandler)
		{
			this.networkHandler = networkHandler;
		}

		/// <summary>
		/// Handles the event. Validates type and calls the relevant handler.
		/// </summary>
		public void HandleEvent(String eventType, JsonData eventData)
		{
			// Only these two types act, and neither uses eventData. Both fire with null args.
			if (eventType == "kick") {
				HandleKick();
			} else if (eventType == "shutdown") {
				HandleShutdown();
			}
		}

		/// <summary>
		/// Handles the kick event.
		/// </summary>
		private void HandleKick()
		{
			networkHandler.FireKickEvent(this, null);
		}

		/// <summary>
		/// Handles the shut down event.
		/// </summary>
		private void HandleShutdown()
		{
			networkHandler.FireShutdownEvent(this, null);
		}
	}
}
