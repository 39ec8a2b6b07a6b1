namespace BelsaNex.ClientUnity.Data.Interfaces
{
	/// <summary>
	/// What a mold reader fills; the readers work on the MoldManager behind it.
	/// </summary>
	public interface IMoldManager
	{
	}
}
