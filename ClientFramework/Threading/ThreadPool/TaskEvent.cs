/*
 * Callback signature that receives an IThreadedTask and returns no value.
 */
namespace BelsaNex.ClientFramework.Threading.ThreadPool
{
	public delegate void TaskEvent(IThreadedTask task);
}
