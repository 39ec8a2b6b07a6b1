using System;
using System.Collections.Generic;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Command;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Time;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Data.Interfaces;

namespace BelsaNex.ClientUnity.Net.Session
{
	/// <summary>
	/// Simple network statistics aggregator that holds a count of events that want to be measured for a single user session.
	/// </summary>
	public class NetworkStatistics : IController <NetworkHandler>
	{
		/** The last average response times. */
		private readonly Queue<NetworkResponseStat> lastNetworkResponseTimes;
		
		/** The network handler this is attached to. */
		private NetworkHandler networkHandler;

		/** The number of disconnects. */
		private int disconnects;
		
		/** The number of desyncs that occurred. */
		private int desyncs;
		
		/** The number of command retries that occurred. */
		private int commandRetries;
		
		/** The number of command lag events that occurred. */
		private int lagEvents;

		/** The number of command timeout events that occurred. */
		private int timeoutEvents;
		
		/** The last time the connection disconnected. */
		private long lastDisconnectTime;

		/** The last time a retry occurred. */
		private long lastRetryTime;

		/** The last time an event occurred (any client-server desync or lag etc.) */
		private long lastEventTime;

		/// <summary>
		/// Only the last 20 round trips are kept. Average, lowest, highest, fastest and slowest
		/// cover this window only.
		/// </summary>
		private const int lastNetworkResponseLimit = 20;

		/// <summary>
		/// Initializes a new instance of the <see cref="BelsaNex.ClientUnity.Net.Session.NetworkStatistics"/> class.
		/// </summary>
		public NetworkStatistics ()
		{
			lastNetworkResponseTimes = new Queue<NetworkResponseStat>(lastNetworkResponseLimit);
		}

		/// <summary>
		/// Gets the number of disconnects.
		/// </summary>
		public int GetDisconnects()
		{
			return disconnects;
		}

		/// <summary>
		/// Gets the number of desyncs that occurred.
		/// </summary>
		public int GetDesyncs()
		{
			return desyncs;
		}

		/// <summary>
		/// Gets the number of command retries that occurred.
		/// </summary>
		public int GetCommandRetries()
		{
			return commandRetries;
		}

		/// <summary>
		/// Gets the number of lag events that occurred.
		/// </summary>
		public int GetLagEvents()
		{
			return lagEvents;
		}

		/// <summary>
		/// Gets the number of timeouts that occurred.
		/// </summary>
		public int GetTimeouts()
		{
			return timeoutEvents;
		}

		/// <summary>
		/// Gets the last disconnect time.
		/// </summary>
		public long GetLastDisconnectTime()
		{
			return lastDisconnectTime;
		}

		/// <summary>
		/// Gets the average network response time.
		/// </summary>
		public long GetAverageResponseTime ()
		{
			// Integer division truncates. For example, response times 10 and 11 average to 10.
			int count = lastNetworkResponseTimes.Count;
			if (count == 0)
			{
				return 0;
			}

			long sum = 0;
			foreach (NetworkResponseStat value in lastNetworkResponseTimes)
			{
				sum += value.responseTime;
			}
			return sum / count;
		}

		/// <summary>
		/// Gets the lowest network response time.
		/// </summary>
		public long GetLowestResponseTime ()
		{
			if (lastNetworkResponseTimes.Count == 0)
			{
				return 0;
			}

			long lowest = Int64.MaxValue;
			foreach (NetworkResponseStat value in lastNetworkResponseTimes)
			{
				if (value.responseTime < lowest)
				{
					lowest = value.responseTime;
				}
			}

			// With entries present, lowest stays at MaxValue only if every entry equals MaxValue.
			// In that case 0 is returned.
			if (lowest == Int64.MaxValue)
			{
				return 0;
			}
			return lowest;
		}

		/// <summary>
		/// Gets the highest network response time.
		/// </summary>
		public long GetHighestResponseTime ()
		{
			if (lastNetworkResponseTimes.Count == 0)
			{
				return 0;
			}

			// Starts at 0, so a window holding only negative times reports 0.
			long highest = 0;
			foreach (NetworkResponseStat value in lastNetworkResponseTimes)
			{
				if (value.responseTime > highest)
				{
					highest = value.responseTime;
				}
			}

			return highest;
		}

		/// <summary>
		/// Gets the fastest response request. Responses time is the time between sending the command and receiving a response.
		/// </summary>
		public NetworkResponseStat GetFastestResponseRequest ()
		{
			if (lastNetworkResponseTimes.Count == 0)
			{
				return null;
			}

			NetworkResponseStat fastest = null;
			foreach (NetworkResponseStat value in lastNetworkResponseTimes)
			{
				// Strict comparison keeps the earliest of several equal times.
				if (fastest == null || value.responseTime < fastest.responseTime)
				{
					fastest = value;
				}
			}

			return fastest;
		}

		/// <summary>
		/// Gets the slowest response request. Responses time is the time between sending the command and receiving a response.
		/// </summary>
		public NetworkResponseStat GetSlowestResponseRequest ()
		{
			if (lastNetworkResponseTimes.Count == 0)
			{
				return null;
			}

			NetworkResponseStat slowest = null;
			foreach (NetworkResponseStat value in lastNetworkResponseTimes)
			{
				// Strict comparison keeps the earliest of several equal times.
				if (slowest == null || value.responseTime > slowest.responseTime)
				{
					slowest = value;
				}
			}

			return slowest;
		}
		
		/// <summary>
		/// Resets this instance - sets all times & counts to 0.
		/// </summary>
		public void Reset()
		{
			// The response-time window is not cleared here, only the counters and times.
			disconnects = 0;
			desyncs = 0;
			commandRetries = 0;
			lagEvents = 0;
			timeoutEvents = 0;
			lastDisconnectTime = 0;
			lastRetryTime = 0;
			lastEventTime = 0;
		}

		/// <summary>
		/// networkHandler and its connectionHandler, commandHandler and lagModule must be non-null.
		/// Detach reads the stored handler without a null check, so it needs a prior Attach.
		/// </summary>
		public void Attach (NetworkHandler networkHandler)
		{
			this.networkHandler = networkHandler;
			networkHandler.connectionHandler.StateChangeEvent += OnTcpStateChangeEvent;
			
			networkHandler.commandHandler.ReceiveRequestEvent += OnCommandReceiveRequestEvent;
			networkHandler.commandHandler.CommandTimeoutEvent += OnCommandTimeoutEvent;
			
			networkHandler.DesyncEvent += OnDesyncEvent;
			networkHandler.commandHandler.lagModule.CommandLagEvent += OnCommandLagEvent;
		}

		/// <summary>
		/// Handles command timed out events.
		/// </summary>
		private void OnCommandTimeoutEvent (object sender, EventArgs e)
		{
			timeoutEvents++;
		}

		/// <summary>
		/// Detach this instance from the NetworkHander.
		/// </summary>
		public void Detach()
		{
			networkHandler.connectionHandler.StateChangeEvent -= OnTcpStateChangeEvent;
			networkHandler.commandHandler.ReceiveRequestEvent -= OnCommandReceiveRequestEvent;
			networkHandler.commandHandler.CommandTimeoutEvent -= OnCommandTimeoutEvent;
			networkHandler.DesyncEvent -= OnDesyncEvent;
			networkHandler.commandHandler.lagModule.CommandLagEvent -= OnCommandLagEvent;
		}

		/// <summary>
		/// Get the current time. 0 if no time available.
		/// </summary>
		private long GetTime()
		{
			// 0 is returned when no timer time is available, so a stored time of 0 can mean never
			// or unknown.
			TimerManager manager = TimerManager.Instance();
			if (manager != null && manager.HasTime())
			{
				return manager.GetTime();
			}

			return 0;
		}
		
		/// <summary>
		/// Handles a received command response.
		/// </summary>
		private void OnCommandReceiveRequestEvent (object sender, EventArgs e)
		{
			try
			{
				// A sender of another type throws, is caught below and logged, and nothing is
				// recorded.
				NetCommandRequest networkRequest = (NetCommandRequest)sender;
				
				// The round trip is recorded for every response, including failed ones, before the
				// retry check.
				AddRequestTime(networkRequest);

				long time = GetTime ();
				
				// NOTE: typically never called due to timeout / relevant retries already made.
				if (ErrorUtils.IsRetryError(networkRequest.Error))
				{
					commandRetries++;
					lastRetryTime = time;
					lastEventTime = time;
				}
			}
			catch (Exception exception)
			{
				FrameworkLogger.Exception(exception);
			}
		}

		/// <summary>
		/// Adds the request to the last network response list.
		/// </summary>
		private void AddRequestTime (NetCommandRequest networkRequest)
		{
			if (lastNetworkResponseTimes.Count >= lastNetworkResponseLimit)
			{
				lastNetworkResponseTimes.Dequeue();
			}

			lastNetworkResponseTimes.Enqueue(new NetworkResponseStat(networkRequest.GetRoundTrip(), networkRequest.GetApiCommand()));
		}

		/// <summary>
		/// Handles the desync event.
		/// </summary>
		private void OnDesyncEvent (object sender, EventArgs e)
		{
			desyncs++;
			lastEventTime = GetTime ();
		}

		/// <summary>
		/// Handles tcp connection state changes.
		/// </summary>
		private void OnTcpStateChangeEvent (object sender, EventArgs e)
		{
			try
			{
				// The new state arrives as sender, not in the event args.
				TcpConnectionState state = (TcpConnectionState)sender;
				if (state == TcpConnectionState.Disconnected)
				{
					disconnects++;
					
					long time = GetTime ();
					lastDisconnectTime = time;
					lastEventTime = time;
				}
			}
			catch (Exception exception)
			{
				FrameworkLogger.Exception(exception);
			}
		}
		
		/// <summary>
		/// Handles the command lag event.
		/// </summary>
		private void OnCommandLagEvent (object sender, EventArgs e)
		{
			try
			{
				// Every lag event type except LagResolved is counted.
				if (((CommandLagEventArgs)e).eventType != CommandLagEventType.LagResolved)
				{
					lagEvents++;
					lastEventTime = GetTime ();
				}
			}
			catch (Exception exception)
			{
				FrameworkLogger.Exception(exception);
			}
		}

		/// <summary>
		/// Gets the network report.
		/// </summary>
		public String GetNetworkReport()
		{
			// Counts only. Times and response stats are not included.
			return "d/c: " + disconnects + " desync: " + desyncs + " retry: " + commandRetries + " lag: " + lagEvents + " timeout: " + timeoutEvents;
		}

		/// <summary>
		/// Network response stat.
		/// </summary>
		public class NetworkResponseStat
		{
			/// <summary>
			/// The response time.
			/// </summary>
			public readonly long responseTime;
			
			/// <summary>
			/// The command the stat applies to.
			/// </summary>
			public readonly String responseCommand;

			/// <summary>
			/// Initializes a new instance of the <see cref="T:BelsaNex.ClientUnity.Net.Session.NetworkStatistics.NetworkResponseStat"/> class.
			/// </summary>
			/// <param name="responseTime">The response time.</param>
			/// <param name="responseCommand">The command the response was for.</param>
			public NetworkResponseStat (long responseTime, String responseCommand)
			{
				this.responseTime = responseTime;
				this.responseCommand = responseCommand;
			}
		}
	}
}
