using System;
using System.Collections.Generic;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Command;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Data;
using BelsaNex.ClientUnity.Data.Utils;
using LitJson;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// Handles Network Event parsing and processing.
	/// </summary>
	public class NetworkEventsPacketHandler : INetworkEventPacketHandler, IDisposable
	{
		/**
		 * Acknowledge packets that have been processed.
		 */
		private static readonly String AcknowledgeCommand = CommandInterface.Event + "acknowledge";
		
		private NetworkHandler networkHandler;
		

		/** Event handler that will handle the parsed event & notification. */
		private NetworkEventHandler eventHandler;

		/** Handles global events. */
		private GlobalEventHandler globalEventHandler;

		/** Ensures no duplicate notifications are fired. */
		private Queue<String> handledNotificationBuffer;
		/** Max size of the notification buffer. */
		private static readonly int MaxNotificationBuffer = 50;
		
		/** Parse raw event:packet into concrete data-typed objects. */
		private INetworkEventParser eventParser;
		/// <summary>
		/// Keys sent in an acknowledge request that has not yet succeeded or failed. A key
		/// delivered again meanwhile is not acknowledged a second time.
		/// </summary>
		private List<String> keysAcknowledging;
		private static readonly JsonPath EventsPath = new JsonPath("data", "events");
		
		public NetworkEventsPacketHandler(NetworkHandler networkHandler, NetworkEventHandler eventHandler, INetworkEventParser eventParser)
		{
			this.networkHandler = networkHandler;
			this.eventHandler = eventHandler;
			this.eventParser = eventParser;
			
			keysAcknowledging = new List<string>();
			handledNotificationBuffer = new Queue<String>(MaxNotificationBuffer);
			globalEventHandler = new GlobalEventHandler (networkHandler);
		}

		/// <summary>
		/// Parses the event. Takes event:packet and fires applicable event notification.
		/// </summary>
		public void ParseEvent(MoldManager moldManager, JsonData networkData)
		{
			JsonData eventList = EventsPath.Get(networkData);
			
			if (eventList != null && eventList.IsArray && eventList.Count > 0)
			{
				// The whole batch is dropped, and none of its events are acknowledged.
				if (!moldManager.HasMoldsLoaded())
				{
					FrameworkLogger.Error("Skipped " + eventList.Count + " events as player/molds have not yet loaded.");
					return;
				}
				
				List<String> acknowledge = null;
				for (int i = 0; i < eventList.Count; ++i)
				{
					JsonData data = eventList[i];
					if (data != null)
					{
						String eventType = GetEventType(data);
						if (eventType != null)
						{
							// Every event type reaches the global handler first, so kick and
							// shutdown fire before the typed event is parsed or fired.
							globalEventHandler.HandleEvent(eventType, data);
							
							// ParseEvent must return a non-null event, since its fields are read
							// directly below.
							AbstractNetworkEvent networkEvent = eventParser.ParseEvent(eventType, data);

							// Check if network event requires acknowledgement
							if (networkEvent.acknowledge && !keysAcknowledging.Contains(networkEvent.key))
							{
								// The list is created only when needed, so a batch with nothing to
								// acknowledge sends no request.
								if (acknowledge == null)
								{
									acknowledge = new List<string>(1);
								}
								acknowledge.Add(networkEvent.key);
							}

							// Fire message event...
							eventHandler.FireNetworkEvent (this, networkEvent);
								
							// Notification handling...
							AbstractNotificationEvent notificationEvent = eventParser.CreateNotificationEvent (eventType);
							if (notificationEvent != null)
							{
								// Check if notification has already been handled - this happens when player reconnects to desktop session.
								if (String.IsNullOrEmpty(networkEvent.key) || !handledNotificationBuffer.Contains(networkEvent.key))
								{
									// Events with an empty key always pass the duplicate check and
									// are never recorded, so they fire every time they arrive.
									JsonParserUtils.ParseObject (moldManager, notificationEvent, data);
									
									if (!notificationEvent.ValidateNotification())
									{
										FrameworkLogger.Error ("Exception occurred when parsing network notification.");
									}
									else
									{
										eventHandler.FireNotificationEvent (this, notificationEvent);
										if (!String.IsNullOrEmpty(networkEvent.key))
										{
											// Only the last 50 keys are kept, oldest dropped
											// first. A key repeated after 50 newer keyed
											// notifications fires again.
											if (handledNotificationBuffer.Count >= MaxNotificationBuffer)
											{
												handledNotificationBuffer.Dequeue();
											}
											handledNotificationBuffer.Enqueue(networkEvent.key);
										}
										else
										{
											FrameworkLogger.Error("Network Event with no key: " + networkEvent.type);
										}
									}
								}
							}
						}
					}
				}
				// One request per batch covers every newly acknowledged key.
				Acknowledge(acknowledge);
			}
		}
		
		/// <summary>
		/// Gets the event from the json data.
		/// </summary>
		private String GetEventType(JsonData eventData)
		{
			return eventData.Get("type").GetString(false);
		}

		/// <summary>
		/// Acknowledge the specified keys.
		/// </summary>
		private void Acknowledge(IList<String> keys)
		{
			if (keys == null)
			{
				return;
			}
			
			HttpPostParamBuilder param = new HttpPostParamBuilder();
			for (int i = 0; i < keys.Count; ++i)
			{
				String key = keys[i];
				param.AddParam ("event_keys[]", key);
				keysAcknowledging.Add(key);
			}
			
			NetCommand cmd = new NetCommand (AcknowledgeCommand, param.ToString (), false);
			networkHandler.commandHandler.QueueCommand(cmd);

			// The same handler runs on success and on failure, so the keys are always released.
			// After a failure, a redelivered key can be acknowledged again.
			EventHandler handler = (sender, e) => ClearResponse(keys);
			cmd.ResponseFailed += handler;
			cmd.ResponseReceived += handler;
		}

		/// <summary>
		/// Clears the response.
		/// </summary>
		private void ClearResponse(IList<String> keys)
		{
			if (keys == null)
			{
				return;
			}
			
			for (int i = 0; i < keys.Count; ++i)
			{
				String key = keys[i];
				keysAcknowledging.Remove(key);
			}
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public void Dispose ()
		{
			handledNotificationBuffer.Clear ();
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void Reset ()
		{
			handledNotificationBuffer.Clear ();
		}

		/// <summary>
		/// Determines if the handler can handle the specified event type.
		/// </summary>
		public bool HandlesEventType (String type)
		{
			return type == "success" || type == "error" || type == "event";
		}
	}
}
