// Stand-in for the Unity engine: only what the client code calls. A UI label that just holds its
// text.

namespace UnityEngine.UI
{
	/// <summary>
	/// A UI label.
	/// </summary>
	public class Text : MonoBehaviour
	{
		/// <summary>
		/// The label's text.
		/// </summary>
		public string text { get; set; }
	}
}
