using System;
using System.Collections.Generic;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientUnity.Data.Interfaces;
using BelsaNex.Schema;

namespace BelsaNex.ClientUnity.Data
{
	/// <summary>
	/// Holds the molds by type and subtype, the base mold of a type under the type's own name,
	/// together with the schema of the molds document and the game's mold classes by type name.
	/// </summary>
	public class MoldManager : IMoldManager
	{
		private readonly Dictionary<string, Type> moldClasses = new Dictionary<string, Type>();
		private readonly Dictionary<string, Dictionary<string, JsonGameMold>> molds = new Dictionary<string, Dictionary<string, JsonGameMold>>();
		private JsonSchema schema;

		public JsonSchema GetSchema()
		{
			return schema;
		}

		/// <summary>
		/// With a schema, the readers build each mold after the molds it refers to.
		/// </summary>
		public void SetSchema(JsonSchema schema)
		{
			this.schema = schema;
		}

		/// <summary>
		/// Molds of the type are made as instances of T.
		/// </summary>
		public void RegisterMold<T>(string type) where T : JsonGameMold, new()
		{
			moldClasses[type] = typeof(T);
		}

		/// <summary>
		/// The type name a mold class is registered under, or null.
		/// </summary>
		internal string GetMoldType(Type moldClass)
		{
			foreach (KeyValuePair<string, Type> pair in moldClasses)
			{
				if (pair.Value == moldClass)
				{
					return pair.Key;
				}
			}
			return null;
		}

		/// <summary>
		/// A new instance of the class registered for the type, or null for a type not registered.
		/// </summary>
		public JsonGameMold CreateMold(string type)
		{
			Type moldClass;
			if (!moldClasses.TryGetValue(type, out moldClass))
			{
				FrameworkLogger.Warning("No mold class registered for type: " + type);
				return null;
			}

			JsonGameMold mold = (JsonGameMold)Activator.CreateInstance(moldClass);
			mold.type = type;
			return mold;
		}

		/// <summary>
		/// A copy of the type's base mold for the subtype, so the subtype starts from the base
		/// values; null when the type has no base mold.
		/// </summary>
		public JsonGameMold CloneMold(string type, string subtype)
		{
			JsonGameMold baseMold = GetMold(type, null);
			if (baseMold == null)
			{
				return null;
			}

			JsonGameMold mold = baseMold.Clone();
			mold.subtype = subtype;
			return mold;
		}

		/// <summary>
		/// A mold without a subtype is the base mold of its type. A later mold of the same type and
		/// subtype replaces the earlier one.
		/// </summary>
		public void Add(JsonGameMold mold)
		{
			Dictionary<string, JsonGameMold> subtypes;
			if (!molds.TryGetValue(mold.type, out subtypes))
			{
				subtypes = new Dictionary<string, JsonGameMold>();
				molds[mold.type] = subtypes;
			}
			subtypes[mold.subtype ?? mold.type] = mold;
		}

		public bool HasMolds(string type)
		{
			return molds.ContainsKey(type);
		}

		public bool HasMoldsLoaded()
		{
			return molds.Count > 0;
		}

		/// <summary>
		/// A null subtype asks for the base mold. Null when there is no such mold.
		/// </summary>
		public JsonGameMold GetMold(string type, string subtype)
		{
			Dictionary<string, JsonGameMold> subtypes;
			if (type == null || !molds.TryGetValue(type, out subtypes))
			{
				return null;
			}

			JsonGameMold mold;
			subtypes.TryGetValue(subtype ?? type, out mold);
			return mold;
		}
	}
}
