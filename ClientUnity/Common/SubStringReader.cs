/*
 * Keeps a string with a start and length, and returns that range as a new string each time
 * ReadToEnd is called.
 */
namespace BelsaNex.ClientUnity.Common
{
	/// <summary>
	/// Reads a range of a string.
	/// </summary>
	public class SubStringReader
	{
		private readonly string text;
		private readonly int start;
		private readonly int length;

		public SubStringReader(string text, int start, int length)
		{
			this.text = text;
			this.start = start;
			this.length = length;
		}

		public string ReadToEnd()
		{
			// Substring throws ArgumentOutOfRangeException if the range runs past the text's end;
			// the range is only checked here.
			return text.Substring(start, length);
		}
	}
}
