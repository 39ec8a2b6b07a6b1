namespace BelsaNex.ClientFramework.Utils
{
    /// <summary>
    /// The text and byte conversions of FileUtils, in DefaultEncoding (UTF-8).
    /// </summary>
    public static partial class FileUtils
    {
        public static byte[] GetBytes(string text)
        {
            return DefaultEncoding.GetBytes(text);
        }

        public static string GetString(byte[] data)
        {
            return GetString(data, DefaultEncoding);
        }

        public static string GetString(byte[] data, int index, int count)
        {
            return DefaultEncoding.GetString(data, index, count);
        }
    }
}
