// Stand-in for the Unity engine: only what the client code calls. Base class of every engine object.

namespace UnityEngine
{
	/// <summary>
	/// Base class of everything the engine hands out: components and assets.
	/// </summary>
	public class Object
	{
		/// <summary>
		/// The object's name. For a loaded asset it is the resource path.
		/// </summary>
		public string name { get; set; }
	}
}
