/*
 * Holds the requests currently in flight, at most maxRequests (one) of them, and gives each new
 * request the next number from a running ID counter. NetCommandHandler checks IsFull and Space
 * before sending, looks replies up by request ID through GetByRequestId, and asks
 * IsRequestTimedOut on each poll. Each access to the list is done under a lock on the list itself.
 */
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Time;
using System.Collections.Generic;

namespace BelsaNex.ClientFramework.Net.Command
{

    public class NetCommandProcessQueue
    {

        private const int maxRequests = 1;

        private List<NetCommandRequest> processList;
        /// <summary>
        /// Last request ID handed out; it is 0 until the first request, so the first ID is 1.
        /// </summary>
        private int requestIdCounter = 0;

        public NetCommandProcessQueue()
        {
            processList = new List<NetCommandRequest>(maxRequests);
        }

        public NetCommandRequest GetByRequestId(int requestId)
        {
            lock (processList)
            {
                for (var i = 0; i < processList.Count; i++)
                {
                    NetCommandRequest request = processList[i];

                    if (request == null)
                        continue;

                    if (request.RequestId == requestId)
                        return request;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares by reference, so a different command object with the same text does not count.
        /// </summary>
        public bool ContainsCommand(NetCommand command)
        {
            lock (processList)
            {
                for (var i = 0; i < processList.Count; i++)
                {
                    NetCommandRequest request = processList[i];

                    if (request == null)
                        continue;

                    if (request.NetCommand == command)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ordinal, case-sensitive match on the command text of each in-flight request.
        /// </summary>
        public bool ContainsCommand(string commandText)
        {
            lock (processList)
            {
                foreach (var request in processList)
                {
                    if (request.NetCommand.Command.Equals(commandText, System.StringComparison.Ordinal))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for a command object already in flight, so the same command never has two
        /// live requests. The nested ContainsCommand call locks the same list again, which the
        /// reentrant lock allows.
        /// </summary>
        public NetCommandRequest CreateRequest(NetCommand command)
        {
            lock (processList)
            {
                if (ContainsCommand(command))
                    return null;

                requestIdCounter++;

                var request = new NetCommandRequest(requestIdCounter, command);

                processList.Add(request);
                return request;
            }

        }

        public void Clear()
        {
            lock (processList)
            {
                processList.Clear();
            }
        }

        /// <summary>
        /// The next request created after this gets ID 1 again.
        /// </summary>
        public void ResetCallID()
        {
            requestIdCounter = 0;
        }

        public bool IsFull()
        {
            lock (processList)
            {
                return processList.Count >= maxRequests;
            }
        }

        public int NumRequestsProcessing()
        {
            lock (processList)
            {
                return processList.Count;
            }
        }

        public NetCommandRequest[] GetProcessingRequests()
        {
            lock (processList)
            {
                if (processList.Count == 0)
                    return null;

                var requests = new NetCommandRequest[processList.Count];

                for (var i = 0; i < processList.Count; i++)
                    requests[i] = processList[i];

                return requests;
            }
        }

        /// <summary>
        /// Empties the list and returns what it held, or null if it was empty. Each request is
        /// disposed first, so a reply or send callback arriving later for it changes nothing.
        /// </summary>
        public NetCommandRequest[] ClearProcessingRequests()
        {
            lock (processList)
            {
                if (processList.Count == 0)
                    return null;

                var requests = new NetCommandRequest[processList.Count];

                // Stop waiting on response for any commands
                for (var i = 0; i < processList.Count; i++)
                {
                    var request = processList[i];
                    request.Dispose();
                    requests[i] = request;
                }

                processList.Clear();

                return requests;
            }
        }

        // Returns spaces remaining in the queue
        public int Space()
        {
            lock (processList)
            {
                // With maxRequests 1 this is 1 when idle and 0 while a request is in flight.
                return maxRequests - processList.Count;
            }
        }

        public void Remove(NetCommandRequest request)
        {
            if (request == null || request.NetCommand == null)
                return;

            lock (processList)
            {
                processList.Remove(request);
            }
        }

        /// <summary>
        /// True until the first request after construction or ResetCallID.
        /// </summary>
        public bool IsNew()
        {
            return requestIdCounter == 0;
        }

        /// <summary>
        /// Requests never confirmed sent (sent time 0) never count. Times are client milliseconds;
        /// e.g. with a 30000 ms timeout, a request sent at 5000 ms counts from 35000 ms on.
        /// </summary>
        public bool IsRequestTimedOut(long commandResponseTimeout)
        {
            var currentTime = TimerManager.GetClientTimeMilliseconds();

            lock (processList)
            {
                foreach (var request in processList)
                {
                    var timeSent = request.GetSentTime();
                    if (timeSent <= 0)
                        continue;

                    if (currentTime >= timeSent + commandResponseTimeout)
                        return true;
                }
            }

            return false;
        }
    }

}
