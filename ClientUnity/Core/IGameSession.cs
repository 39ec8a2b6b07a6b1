namespace BelsaNex.ClientUnity.Core
{
	/// <summary>
	/// One session of play, handed in by the game.
	/// </summary>
	public interface IGameSession
	{
	}
}
