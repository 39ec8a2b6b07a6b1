/*
 * A condition checked through IsMet, with EventHandler listeners added and removed separately.
 */
using System;

namespace BelsaNex.ClientFramework.Net.Command
{
	public interface IPrerequisite
	{
		bool IsMet();
		void AddListener(EventHandler listener);
		void RemoveListener(EventHandler listener);
	}
}
