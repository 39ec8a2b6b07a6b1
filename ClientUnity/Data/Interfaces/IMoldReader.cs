namespace BelsaNex.ClientUnity.Data.Interfaces
{
	/// <summary>
	/// Reads a molds JSON document into a mold manager.
	/// </summary>
	public interface IMoldReader
	{
		void Parse(IMoldManager moldManager, string json);
	}
}
