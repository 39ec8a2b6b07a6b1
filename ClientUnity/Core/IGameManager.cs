using System;
using BelsaNex.ClientFramework.Net;

namespace BelsaNex.ClientUnity.Core
{
	/// <summary>
	/// The game's manager, handed in by the game: it owns the network handler and starts the
	/// game sessions.
	/// </summary>
	public interface IGameManager
	{
		/// <summary>
		/// Raised with the new session each time one starts.
		/// </summary>
		event Action<IGameSession> OnSessionInitEvent;

		NetworkHandler GetNetworkHandler();
	}
}
