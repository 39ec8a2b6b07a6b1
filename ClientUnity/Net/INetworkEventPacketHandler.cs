using System;
using BelsaNex.ClientUnity.Data;
using LitJson;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// Takes the events that server packets carry.
	/// </summary>
	public interface INetworkEventPacketHandler
	{
		void ParseEvent(MoldManager moldManager, JsonData networkData);
		bool HandlesEventType(String type);
		void Reset();
	}
}
