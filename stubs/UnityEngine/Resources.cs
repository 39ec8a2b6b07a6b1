// Stand-in for the Unity engine: only what the client code calls. Assets are read from the
// Resources folder under the current working directory.

using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Loads assets from Resources/&lt;path&gt;.&lt;any extension&gt; under the current working
	/// directory.
	/// </summary>
	public static class Resources
	{
		/// <summary>
		/// Reads the first file whose name without extension equals path into a new
		/// <see cref="TextAsset"/>; null when there is none.
		/// </summary>
		public static Object Load(string path)
		{
			string directory = Path.Combine(Directory.GetCurrentDirectory(), "Resources", Path.GetDirectoryName(path));
			if (!Directory.Exists(directory))
			{
				return null;
			}
			string fileName = Path.GetFileName(path);
			string[] files = Directory.GetFiles(directory);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				if (Path.GetFileNameWithoutExtension(file) == fileName)
				{
					return new TextAsset(path, File.ReadAllBytes(file));
				}
			}
			return null;
		}

		/// <summary>
		/// Does what <see cref="Load"/> does on a background task and returns at once.
		/// </summary>
		public static ResourceRequest LoadAsync(string path)
		{
			return new ResourceRequest(Task.Run(() => Load(path)));
		}

		/// <summary>
		/// Does nothing in the stand-in; the garbage collector frees assets. Null is allowed.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}
	}

	/// <summary>
	/// A load started by <see cref="Resources.LoadAsync"/>. Safe to poll from any thread.
	/// </summary>
	public class ResourceRequest
	{
		private readonly Task<Object> task;

		internal ResourceRequest(Task<Object> task)
		{
			this.task = task;
		}

		/// <summary>
		/// True once the background load has ended, also when no file was found.
		/// </summary>
		public bool isDone
		{
			get
			{
				return task.IsCompleted;
			}
		}

		/// <summary>
		/// The loaded <see cref="TextAsset"/>, or null (no file found, load failed, or not done yet).
		/// </summary>
		public Object asset
		{
			get
			{
				return task.Status == TaskStatus.RanToCompletion ? task.Result : null;
			}
		}
	}

	/// <summary>
	/// The contents of a resource file.
	/// </summary>
	public class TextAsset : Object
	{
		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			this.bytes = bytes;
		}

		/// <summary>
		/// The file's contents.
		/// </summary>
		public byte[] bytes { get; }

		/// <summary>
		/// The file's contents decoded as UTF-8.
		/// </summary>
		public string text
		{
			get
			{
				return Encoding.UTF8.GetString(bytes);
			}
		}
	}
}
