using System.IO;
using System.IO.Compression;
using BelsaNex.ClientFramework.Utils;

namespace BelsaNex.ClientFramework.IO
{
    /// <summary>
    /// Gzip helpers for packets the server sends compressed.
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// Gunzips count bytes from index and decodes them as UTF-8.
        /// </summary>
        public static string GetString(byte[] data, int index, int count)
        {
            using (var input = new GZipStream(new MemoryStream(data, index, count), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, FileUtils.DefaultEncoding))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
