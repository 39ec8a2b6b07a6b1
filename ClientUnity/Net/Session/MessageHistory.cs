using System;
using System.Collections.Generic;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Utils;

namespace BelsaNex.ClientUnity.Net.Session
{
	/// <summary>
	/// An entry in the network message history.
	/// </summary>
	public class MessageHistoryEntry
	{
		/** The timestamp in ticks the event was recorded. */
		public readonly long receivedTime;

		/** The packet sent or received. */
		public readonly String packet;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BelsaNex.ClientUnity.Net.Session.MessageHistoryEntry"/> class.
		/// </summary>
		public MessageHistoryEntry (String packet)
		{
			// UTC ticks are 100 ns units and unaffected by the local time zone.
			receivedTime = DateTime.UtcNow.Ticks;
			this.packet = packet;
		}
	}
	
	/// <summary>
	/// The packets sent or received on a single network session.
	/// </summary>
	public class MessageHistory
	{
		/** All packets received. */
		private List<MessageHistoryEntry> receivedPackets;
		
		/** All packets sent. */
		private List<MessageHistoryEntry> sentPackets;

		/// <summary>
		/// Fired when a new packet is added to the history. This is fired on the main thread.
		/// </summary>
		public EventHandler OnPacketAdded;

		/// <summary>
		/// Initializes a new instance of the <see cref="BelsaNex.ClientUnity.Net.Session.MessageHistory"/> class.
		/// </summary>
		public MessageHistory ()
		{
			// Both lists grow without limit until Clear is called.
			receivedPackets = new List<MessageHistoryEntry>();
			sentPackets = new List<MessageHistoryEntry>();
		}

		/// <summary>
		/// Gets the received packets.
		/// </summary>
		public List<MessageHistoryEntry> GetReceivedPackets()
		{
			// Returns the live list, so callers see later additions and clears.
			return receivedPackets;
		}
		
		/// <summary>
		/// Gets the sent packets.
		/// </summary>
		public List<MessageHistoryEntry> GetSentPackets()
		{
			return sentPackets;
		}

		/// <summary>
		/// Adds a packet received.
		/// </summary>
		/// <param name="packet">Packet.</param>
		public void AddPacketReceived(String packet)
		{
			// Packets arrive on the network thread. The entry is made there and added through
			// MessageQueue, on the main loop where the lists are read, before the event with the
			// packet text as sender.
			MessageHistoryEntry entry = new MessageHistoryEntry(packet);
			MessageQueue.Invoke(delegate { receivedPackets.Add (entry); });
			
			// Signal gui is dirty...
			MessageQueue.Invoke(OnPacketAdded, packet);
		}

		/// <summary>
		/// Adds a packet sent.
		/// </summary>
		/// <param name="packet">Packet.</param>
		public void AddPacketSent(String packet)
		{
			sentPackets.Add (new MessageHistoryEntry(packet));
			
			// Signal gui is dirty...
			MessageQueue.Invoke(OnPacketAdded, packet);
		}

		/// <summary>
		/// Clear this instance.
		/// </summary>
		public void Clear()
		{
			// No OnPacketAdded event is raised here.
			receivedPackets.Clear ();
			sentPackets.Clear ();
		}
	}
}
