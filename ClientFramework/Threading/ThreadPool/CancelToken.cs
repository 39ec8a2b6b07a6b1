namespace BelsaNex.ClientFramework.Threading.ThreadPool
{
    /// <summary>
    /// Set once from any thread and polled by a worker loop, which stops at its next check.
    /// </summary>
    public class CancelToken
    {
        private volatile bool cancelRequest;

        public bool IsCancelRequest { get { return cancelRequest; } }

        public void Cancel()
        {
            cancelRequest = true;
        }
    }
}
