using System;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Data.Interfaces;

namespace BelsaNex.ClientUnity.Net.Session
{
	/// <summary>
	/// Class that records network a networking session.
	/// </summary>
	public class NetworkHistory : IController <NetworkHandler>
	{
		private MessageHistory messageHistory;
		private NetworkHandler networkHandler;

		/// <summary>
		/// Initializes a new instance of the <see cref="BelsaNex.ClientUnity.Net.Session.NetworkHistory"/> class.
		/// </summary>
		public NetworkHistory ()
		{
			messageHistory = new MessageHistory();
		}

		/// <summary>
		/// Get the current network history for this instance.
		/// </summary>
		public MessageHistory GetMessageHistory()
		{
			return messageHistory;
		}

		/// <summary>
		/// Determines whether this instance is attached.
		/// </summary>
		public bool IsAttached()
		{
			return networkHandler != null;
		}

		/// <summary>
		/// Attach the specified network handler.
		/// </summary>
		public void Attach(NetworkHandler networkHandler)
		{
			if (networkHandler == null)
			{
				throw new ArgumentNullException("NetworkHandler cannot be null");
			}
			
			this.networkHandler = networkHandler;
			// Attaching again without Detach subscribes twice, and every packet is then recorded
			// twice.
			networkHandler.tcpHandler.PacketReader.PacketReceived += OnPacketReceived;
			networkHandler.tcpHandler.PacketWriter.PacketSent += OnPacketSent;
		}

		/// <summary>
		/// Detach this instance from the network handler.
		/// </summary>
		public void Detach()
		{
			if (networkHandler != null)
			{
				networkHandler.tcpHandler.PacketReader.PacketReceived -= OnPacketReceived;
				networkHandler.tcpHandler.PacketWriter.PacketSent -= OnPacketSent;
				// Setting this to null makes IsAttached false and makes a second Detach do
				// nothing.
				networkHandler = null;
			}
		}
		
		/// <summary>
		/// Called when a packet is sent.
		/// </summary>
		private void OnPacketSent(object sender, EventArgs e)
		{
			TcpPacket packet = ((TcpPacketEventArgs)e).Packet;
			if (packet != null && packet.Data != null)
			{
				// Sent packets are decoded from raw bytes, while received packets arrive already
				// as text.
				String text = FileUtils.GetString(packet.Data);
				if (text != null)
				{
					// One packet can carry several messages separated by lineBreak. Each becomes
					// its own entry and empty pieces are dropped, so two messages plus a trailing
					// separator give two entries.
					String[] split = text.Split(TcpPacketHandler.lineBreak, StringSplitOptions.RemoveEmptyEntries);
					foreach (String packetText in split)
					{
						messageHistory.AddPacketSent (packetText);
					}
				}
			}
		}
		
		/// <summary>
		/// Called when a packet is received.
		/// </summary>
		private void OnPacketReceived(object sender, EventArgs e)
		{
			TcpTextPacket packet = ((TcpPacketEventArgs)e).TextPacket;
			if (packet != null)
			{
				String text = packet.text;
				if (text != null)
				{
					String[] split = text.Split(TcpPacketHandler.lineBreak, StringSplitOptions.RemoveEmptyEntries);
					foreach (String packetText in split)
					{
						messageHistory.AddPacketReceived (packetText);
					}
				}
			}
		}

		/// <summary>
		/// Reset this instance.
		/// </summary>
		public void Reset()
		{
			// Replaces the history object while still attached. Anyone holding the old history or
			// subscribed to its OnPacketAdded sees no further packets.
			messageHistory = new MessageHistory ();
		}
	}
}
