using System;
using System.Collections.Generic;
using BelsaNex.ClientFramework.Log;
using LitJson;

namespace BelsaNex.ClientFramework.Utils
{
    /// <summary>
    /// Parsing and null-safe reading of LitJson data. Each reader takes a null receiver, so calls
    /// chain as data.Get("data").Get("server").GetString(true) without checks in between.
    /// </summary>
    public static class JsonUtils
    {
        /// <summary>
        /// Null, not an exception, for null or malformed text.
        /// </summary>
        public static JsonData ConvertToJsonData(string text)
        {
            if (text == null)
                return null;

            try
            {
                return JsonMapper.ToObject(text);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Null for a null receiver, a value that is not an object, or a missing key.
        /// </summary>
        public static JsonData Get(this JsonData data, string key)
        {
            if (data == null || !data.IsObject || !data.ContainsKey(key))
                return null;
            return data[key];
        }

        /// <summary>
        /// The string value, or null. A value that is not optional is logged when it is missing.
        /// </summary>
        public static string GetString(this JsonData data, bool optional)
        {
            if (data != null && data.IsString)
                return (string) data;

            if (!optional)
                FrameworkLogger.Warning("Missing json string value");
            return null;
        }

        public static int GetInt(this JsonData data)
        {
            return data != null && data.IsInt ? (int) data : 0;
        }

        public static bool GetBoolean(this JsonData data)
        {
            return data != null && data.IsBoolean && (bool) data;
        }

        /// <summary>
        /// Integer JSON is read as a double too.
        /// </summary>
        public static double GetDouble(this JsonData data)
        {
            if (data == null)
                return 0.0;
            if (data.IsDouble)
                return (double) data;
            if (data.IsInt)
                return (int) data;
            if (data.IsLong)
                return (long) data;
            return 0.0;
        }

        /// <summary>
        /// A missing array gives null when optional, else an empty array.
        /// </summary>
        public static int[] GetIntArray(this JsonData data, bool optional)
        {
            if (data == null || !data.IsArray)
                return optional ? null : new int[0];

            var values = new int[data.Count];
            for (var i = 0; i < values.Length; i++)
                values[i] = data[i].GetInt();
            return values;
        }
    }
}
