/*
 * Handler signature for desync notifications, carrying the sender and the DesyncEventArgs details.
 */
using BelsaNex.ClientFramework.Net.Event;

namespace BelsaNex.ClientFramework.Net
{
	public delegate void DesyncEvent(object source, DesyncEventArgs eventArgs);
}
