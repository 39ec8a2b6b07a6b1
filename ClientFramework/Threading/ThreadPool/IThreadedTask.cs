namespace BelsaNex.ClientFramework.Threading.ThreadPool
{
	/// <summary>
	/// A unit of work run off the main thread; TaskEvent callbacks receive it.
	/// </summary>
	public interface IThreadedTask
	{
	}
}
