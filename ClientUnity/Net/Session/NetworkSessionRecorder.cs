using System.Collections.Generic;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientUnity.Core;

namespace BelsaNex.ClientUnity.Net.Session
{
	/// <summary>
	/// Records networking sessions for debugging and statistical purposes.
	/// Keeps the packet history of the network session (send/received packets), and some general stats.
	/// </summary>
	public class NetworkSessionRecorder
	{
		private static NetworkSessionRecorder instance;
		
		/// <summary>
		/// Get the instance.
		/// </summary>
		public static NetworkSessionRecorder Instance()
		{
			// Null until SetInstance is called.
			return instance;
		}

		/// <summary>
		/// Sets the instance.
		/// </summary>
		public static void SetInstance (NetworkSessionRecorder recorder)
		{
			instance = recorder;
		}

		private NetworkSession currentSession;
		private List<NetworkSession> networkSessions;

		private IGameManager gameManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="BelsaNex.ClientUnity.Net.Session.NetworkSessionRecorder"/> class.
		/// </summary>
		public NetworkSessionRecorder (IGameManager gameManager)
		{
			this.gameManager = gameManager;
			networkSessions = new List<NetworkSession>();
		}

		/// <summary>
		/// Determines whether this instance is recording.
		/// </summary>
		public bool IsRecording()
		{
			return currentSession != null;
		}

		/// <summary>
		/// Start recording.
		/// </summary>
		public void Start()
		{
			// Only subscribes. No session exists until the next session-init event, and calling
			// Start twice subscribes twice.
			gameManager.OnSessionInitEvent += OnSessionInit;
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public void Stop()
		{
			gameManager.OnSessionInitEvent -= OnSessionInit;
			if (currentSession != null)
			{
				// Close detaches and sets the end time, so GetDuration stops growing.
				currentSession.Close ();
				currentSession = null;
			}
		}

		private void OnSessionInit (IGameSession session)
		{
			if (currentSession != null)
			{
				// The previous session gets its end time set and stays in networkSessions.
				currentSession.Close ();
				currentSession = null;
			}
			
			currentSession = new NetworkSession();
			currentSession.Attach(gameManager.GetNetworkHandler());
			
			// Sessions are never removed, so every recorded session and its packet history is
			// kept.
			networkSessions.Add (currentSession);
		}

		/// <summary>
		/// Gets the current NetworkSession history.
		/// </summary>
		public NetworkSession GetCurrentSessionHistory()
		{
			return currentSession;
		}

		/// <summary>
		/// Gets all network sessions. The last session is the current session.
		/// </summary>
		public List<NetworkSession> GetNetworkSessions()
		{
			return networkSessions;
		}
	}
}
