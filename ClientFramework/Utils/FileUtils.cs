/*
 * Reads a file's bytes and decodes them to text, returning null instead of throwing when the path
 * is null, the file does not exist, or decoding fails.
 */
using System;
using System.IO;
using System.Text;

namespace BelsaNex.ClientFramework.Utils {
  // A utility class for working with files.
  public static partial class FileUtils {
    public static readonly Encoding DefaultEncoding = Encoding.UTF8;

    public static string ReadTextFile(string path) {
      return ReadTextFile(path, DefaultEncoding);
    }

    public static string ReadTextFile(string path, Encoding encoding) {
      byte[] data = ReadFileSimple(path);
      if (data == null) {
        return null;
      }
      return GetString(data, encoding);
    }

    public static string GetString(byte[] data, Encoding encoding) {
      try {
        // Any exception from decoding, including one from a null encoding or null data, becomes a
        // null result.
        return encoding.GetString(data);
      } catch (Exception) {
        return null;
      }
    }

    public static byte[] ReadFileSimple(string path) {
      if (path == null || !File.Exists(path)) {
        return null;
      }
      return File.ReadAllBytes(path);
    }
  }
}
