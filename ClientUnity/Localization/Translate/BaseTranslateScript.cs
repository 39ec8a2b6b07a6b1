/*
 * Base Unity component for UI elements that take their text from a TranslationEntry; subclasses
 * supply Init, the entry and the ReloadLanguage handler. Sorting compares entry names, then
 * default values. Equality matches only TranslateScript instances with the same entry name. When
 * awaitLanguageReload is set, OnDisable detaches the handler from LanguageContext.
 */
using BelsaNex.ClientUnity.Data;
using BelsaNex.ClientUnity.Localization;
using UnityEngine;
using UnityEngine.UI;
using System;
using BelsaNex.ClientUnity.Config;
using BelsaNex.ClientUnity.Common;

namespace BelsaNex.ClientUnity.Localization.Translate
{
    public abstract class BaseTranslateScript : MonoBehaviour, ITranslateWriteable, IComparable<ITranslateWriteable>
    {
		protected const int MaxCharacters = 50;

		public string SourceName
		{
			get
			{
				return this.name;
			}
		}

		public abstract TranslationEntry TranslateName { get; }

		/// <summary>
		/// Subclasses set this; OnDisable unsubscribes only while it is true.
		/// </summary>
		protected bool awaitLanguageReload;

		public abstract void Init();

		public void Reset()
		{
			Init();
		}

		public void OnDisable()
		{
			if (awaitLanguageReload)
			{
				LanguageContext.Instance.ReloadLanguage -= OnReloadLanguage;
			}
		}

		protected abstract void OnReloadLanguage(object sender, EventArgs e);

		public int CompareTo(ITranslateWriteable other)
		{
			if (other == null)
			{
				return 1;
			}

			TranslationEntry a = this.TranslateName;
			// Names are compared first; the default values decide only when the names are equal.
			int value = a.name.CompareTo(other.TranslateName.name);

			if (value == 0)
			{
				return a.defaultValue.CompareTo(other.TranslateName.defaultValue);
			}
			else
			{
				return value;
			}
		}

		public override int GetHashCode()
		{
			//we don't need a hash code
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (this == obj)
			{
				return true;
			}

			// Only TranslateScript instances can compare equal, even for other ITranslateWriteable
			// types.
			TranslateScript other = obj as TranslateScript;

			if (other == null)
			{
				return false;
			}

			TranslationEntry entry = this.TranslateName;

			return entry == null ? other.translateName == null : other.translateName != null && entry.name.Equals(other.translateName.name);
		}
	}
}
