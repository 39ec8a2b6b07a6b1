namespace BelsaNex.ClientUnity.Data.Interfaces
{
	/// <summary>
	/// Follows the events of one target between Attach and Detach.
	/// </summary>
	public interface IController<T>
	{
		void Attach(T target);
		void Detach();
	}
}
