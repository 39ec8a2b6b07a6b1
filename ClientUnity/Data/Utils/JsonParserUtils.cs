using System;
using System.Reflection;
using LitJson;

namespace BelsaNex.ClientUnity.Data.Utils
{
	/// <summary>
	/// Fills an object's public fields from the JSON properties of the same name.
	/// </summary>
	public static class JsonParserUtils
	{
		/// <summary>
		/// Takes strings, numbers, booleans, enums (by name or number) and arrays of them. A field
		/// whose type is a registered mold class takes that type's mold named by the JSON string,
		/// so the molds it refers to must be built first. Properties without a field, values that
		/// don't fit the field, and null JSON change nothing.
		/// </summary>
		public static void ParseObject(MoldManager moldManager, object target, JsonData json)
		{
			if (target == null || json == null || !json.IsObject)
			{
				return;
			}

			Type targetType = target.GetType();

			foreach (string name in json.Keys)
			{
				FieldInfo field = targetType.GetField(name, BindingFlags.Public | BindingFlags.Instance);
				object value;

				if (field != null && !field.IsInitOnly && TryConvert(moldManager, field.FieldType, json[name], out value))
				{
					field.SetValue(target, value);
				}
			}
		}

		private static bool TryConvert(MoldManager moldManager, Type type, JsonData json, out object value)
		{
			value = null;

			if (json == null)
			{
				return false;
			}

			if (type.IsArray)
			{
				if (!json.IsArray)
				{
					return false;
				}

				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, json.Count);
				for (int i = 0; i < json.Count; ++i)
				{
					object element;
					if (TryConvert(moldManager, elementType, json[i], out element))
					{
						array.SetValue(element, i);
					}
				}
				value = array;
				return true;
			}

			if (type.IsEnum)
			{
				if (json.IsString)
				{
					value = Enum.Parse(type, (string)json, true);
					return true;
				}
				if (json.IsInt)
				{
					value = Enum.ToObject(type, (int)json);
					return true;
				}
				return false;
			}

			if (type == typeof(string) && json.IsString)
			{
				value = (string)json;
				return true;
			}

			if (type == typeof(bool) && json.IsBoolean)
			{
				value = (bool)json;
				return true;
			}

			if (type.IsPrimitive && type != typeof(bool))
			{
				object number = json.IsInt ? (object)(int)json : json.IsLong ? (object)(long)json : json.IsDouble ? (object)(double)json : null;
				if (number == null)
				{
					return false;
				}
				value = Convert.ChangeType(number, type);
				return true;
			}

			string moldType = moldManager == null ? null : moldManager.GetMoldType(type);
			if (moldType != null && json.IsString)
			{
				value = moldManager.GetMold(moldType, (string)json);
				return true;
			}

			return false;
		}
	}
}
