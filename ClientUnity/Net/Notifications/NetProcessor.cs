using System;
using System.Collections.Generic;

namespace BelsaNex.ClientUnity.Net.Notifications
{
	/// <summary>
	/// Buffers the event process until game is ready.
	/// </summary>
	public class BufferedNetProcess<T>
	{
		/// <summary>
		/// Keeps the original sender so buffered events reach processors with the same sender they
		/// would have had live.
		/// </summary>
		public readonly object sender;
		public readonly T netEvent;
		
		public BufferedNetProcess(object sender, T netEvent)
		{
			this.sender = sender;
			this.netEvent = netEvent;
		}
	}
	
	/// <summary>
	/// Network event processor. Takes raw network events and handles processing them.
	/// </summary>
	public class NetProcessor
	{
		/** Chat event processor. */
		private IChatEventProcessor chatProcessor;
		
		/** Notification processors map. */
		private Dictionary <String, INotificationProcessor> processors = new Dictionary<String, INotificationProcessor>();

		/** Network event processor map. */
		private Dictionary<String, INetEventProcessor> networkProcessors = new Dictionary<String, INetEventProcessor>();
		
		/** Is the processor buffering the notification and parser incoming events? - true by default. */
		private bool awaitingGameInit = true;
		
		/** Notification events buffered until game is ready to process. */
		private List<BufferedNetProcess<AbstractNotificationEvent>> bufferedNotificationEvents;
		
		/** Network events buffered until game is ready to process. */
		private List<BufferedNetProcess<AbstractNetworkEvent>> bufferedNetworkEvents;
		
		/// <summary>
		/// The chat events buffered until the game is ready to process.
		/// </summary>
		private List<BufferedNetProcess<EventArgs>> bufferedChatEvents;

		/// <summary>
		/// Occurs when chat events.
		/// </summary>
		public event EventHandler ChatEvents;
		
		/// <summary>
		/// Init the specified eventHandler.
		/// </summary>
		public void Init(NetworkEventHandler eventHandler)
		{
			// A null handler subscribes nothing. Destroy must be given the same handler to
			// unsubscribe.
			if (eventHandler != null)
			{
				eventHandler.NotificationEvents += OnNotificationEvent;
				eventHandler.NetworkEvents += OnNetworkEvents;
				eventHandler.ChatEvents += OnChatEvent;
			}
		}
		
		/// <summary>
		/// Adds a buffered notification event.
		/// </summary>
		private void AddBufferedNotificationEvent(object sender, AbstractNotificationEvent notificationEvent)
		{
			// Buffers are created on first use and set back to null once flushed.
			if (bufferedNotificationEvents == null)
			{
				bufferedNotificationEvents = new List<BufferedNetProcess<AbstractNotificationEvent>>();
			}
			bufferedNotificationEvents.Add(new BufferedNetProcess<AbstractNotificationEvent>(sender, notificationEvent));
		}
		
		/// <summary>
		/// Adds a buffered network event.
		/// </summary>
		private void AddBufferedNetworkEvent(object sender, AbstractNetworkEvent networkEvent)
		{
			if (bufferedNetworkEvents == null)
			{
				bufferedNetworkEvents = new List<BufferedNetProcess<AbstractNetworkEvent>>();
			}
			bufferedNetworkEvents.Add(new BufferedNetProcess<AbstractNetworkEvent>(sender, networkEvent));
		}
		
		/// <summary>
		/// Adds a buffered chat event.
		/// </summary>
		private void AddBufferedChatEvent(object sender, EventArgs chatEvent)
		{
			if (bufferedChatEvents == null)
			{
				bufferedChatEvents = new List<BufferedNetProcess<EventArgs>>();
			}
			bufferedChatEvents.Add(new BufferedNetProcess<EventArgs>(sender, chatEvent));
		}
		
		/// <summary>
		/// Called when game has been initialised.
		/// </summary>
		public void GameInit()
		{
			// Cleared before flushing, so events raised during the flush are processed directly
			// instead of being added to a list that is being iterated. Flush order is network
			// events, then notifications, then chat, whatever order they arrived in.
			awaitingGameInit = false;
			// flush -> buffered events
			
			
			if (bufferedNetworkEvents != null)
			{
				foreach (BufferedNetProcess<AbstractNetworkEvent> obj in bufferedNetworkEvents)
				{
					ProcessNetworkEvent(obj.sender, obj.netEvent);
				}
				// Null marks this buffer as flushed, so a second GameInit call replays nothing.
				bufferedNetworkEvents = null;
			}
			
			if (bufferedNotificationEvents != null)
			{
				foreach (BufferedNetProcess<AbstractNotificationEvent> obj in bufferedNotificationEvents)
				{
					ProcessNotificationEvent(obj.sender, obj.netEvent);
				}
				bufferedNotificationEvents = null;
			}
			
			if (bufferedChatEvents != null)
			{
				foreach (BufferedNetProcess<EventArgs> obj in bufferedChatEvents)
				{
					ProcessChatEvent(obj.sender, obj.netEvent);
				}
				bufferedChatEvents = null;
			}
		}
		
		/// <summary>
		/// Adds a notification processor for the specified key.
		/// </summary>
		public void AddNotificationProcessor(String notificationType, INotificationProcessor processor)
		{
			// Assigning replaces any processor already registered for this type. The last
			// registration wins.
			processors[notificationType] = processor;
		}

		/// <summary>
		/// Adds a network event processor for the specified key.
		/// </summary>
		public void AddNetEventProcessors(String netEventType, INetEventProcessor processor)
		{
			networkProcessors[netEventType] = processor;
		}

		/// <summary>
		/// Sets the chat event processor.
		/// </summary>
		public void SetChatEventProcessor(IChatEventProcessor processor)
		{
			chatProcessor = processor;
		}

		/// <summary>
		/// Called when notification event is recieved.
		/// </summary>
		private void OnNotificationEvent(object sender, EventArgs e)
		{
			AbstractNotificationEvent notification = e as AbstractNotificationEvent;
			if (awaitingGameInit)
			{
				AddBufferedNotificationEvent(sender, notification);
			}
			else
			{
				ProcessNotificationEvent(sender, notification);
			}
		}

		/// <summary>
		/// Called when network event is recieved.
		/// </summary>
		private void OnNetworkEvents(object sender, EventArgs e)
		{
			AbstractNetworkEvent networkEvent = e as AbstractNetworkEvent;
			if (awaitingGameInit)
			{
				AddBufferedNetworkEvent(sender, networkEvent);
			}
			else
			{
				ProcessNetworkEvent(sender, networkEvent);
			}
		}
		
		/// <summary>
		/// Called when a chat event is recieved.
		/// </summary>
		private void OnChatEvent(object sender, EventArgs e)
		{
			if (awaitingGameInit)
			{
				AddBufferedChatEvent(sender, e);
			}
			else
			{
				ProcessChatEvent(sender, e);
			}
		}
		
		private void ProcessNotificationEvent(object sender, AbstractNotificationEvent notificationEvent)
		{
			String notificationType = notificationEvent.GetNotificationType();
			INotificationProcessor processor = null;
			// Types without a registered processor are dropped silently. This includes buffered
			// ones flushed by GameInit.
			if (processors.TryGetValue(notificationType, out processor))
			{
				// The notification is stored with the processor before it is handled.
				processor.AddNotification(notificationEvent.GetNotification());
				processor.HandleNotification(sender, notificationEvent);
			}
		}
		
		private void ProcessNetworkEvent(object sender, AbstractNetworkEvent networkEvent)
		{
			String networkEventType = networkEvent.type;
			INetEventProcessor processor = null;
			if (networkProcessors.TryGetValue(networkEventType, out processor))
			{
				processor.HandleEvent(sender, networkEvent);
			}
		}
		
		private void ProcessChatEvent(object sender, EventArgs chatEvent)
		{
			// ChatEvents subscribers always run before the chat processor.
			if (ChatEvents != null)
			{
				ChatEvents.Invoke(sender, chatEvent);
			}
			
			if (chatProcessor != null)
			{
				chatProcessor.HandleEvent(sender, chatEvent);
			}
		}

		/// <summary>
		/// Gets the notification processor for the specified key.
		/// </summary>
		public INotificationProcessor GetNotificationProcessor(String key)
		{
			// Returns null for an unknown key.
			INotificationProcessor processor = null;
			processors.TryGetValue(key, out processor);
			return processor;
		}

		/// <summary>
		/// Gets the network event processor..
		/// </summary>
		public INetEventProcessor GetNetEventProcessor(String key)
		{
			INetEventProcessor processor = null;
			networkProcessors.TryGetValue(key, out processor);
			return processor;
		}

		/// <summary>
		/// Destroys this instance.
		/// </summary>
		/// <remarks>
		/// Remove event handlers.
		/// </remarks>
		public void Destroy(NetworkEventHandler eventHandler)
		{
			if (eventHandler != null)
			{
				eventHandler.NotificationEvents -= OnNotificationEvent;
				eventHandler.NetworkEvents -= OnNetworkEvents;
				eventHandler.ChatEvents -= OnChatEvent;
			}
		}
	}
}
