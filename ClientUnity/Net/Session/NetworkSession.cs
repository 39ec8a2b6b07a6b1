using System;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientUnity.Data.Interfaces;

namespace BelsaNex.ClientUnity.Net.Session
{
	/// <summary>
	/// Network session.
	/// </summary>
	public class NetworkSession : IController <NetworkHandler>
	{
		private NetworkHistory networkHistory;
		private long sessionCreated;
		private long sessionEnded;

		/// <summary>
		/// Initializes a new instance of the <see cref="BelsaNex.ClientUnity.Net.Session.NetworkSession"/> class.
		/// </summary>
		public NetworkSession()
		{
			networkHistory = new NetworkHistory();
			// Duration counts from construction, not from Attach.
			sessionCreated = DateTime.UtcNow.Ticks;
		}

		/// <summary>
		/// Attach to the specified network handler.
		/// </summary>
		public void Attach(NetworkHandler networkHandler)
		{
			networkHistory.Attach(networkHandler);
		}

		/// <summary>
		/// Detach this instance.
		/// </summary>
		public void Detach()
		{
			networkHistory.Detach ();
		}

		/// <summary>
		/// Close the network session.
		/// </summary>
		public void Close()
		{
			Detach ();
			// Calling Close again moves the end time forward.
			sessionEnded = DateTime.UtcNow.Ticks;
		}

		/// <summary>
		/// Gets the duration of the session. If not closed, gets the current duration.
		/// </summary>
		public long GetDuration()
		{
			// 0 means the session is still open. The result is in ticks at 10,000,000 per second,
			// so 30 s is 300,000,000.
			if (sessionEnded > 0)
			{
				return sessionEnded - sessionCreated;
			}
			return DateTime.UtcNow.Ticks - sessionCreated;
		}

		/// <summary>
		/// Gets the network history.
		/// </summary>
		public NetworkHistory GetNetworkHistory ()
		{
			return networkHistory;
		}
	}
}
