using System;
using BelsaNex.ClientUnity.Common;
using UnityEngine.UI;

namespace BelsaNex.ClientUnity.Localization.Translate
{
	/// <summary>
	/// Shows the translation of its entry in a UI label, and follows every language reload while
	/// enabled.
	/// </summary>
	public class TranslateScript : BaseTranslateScript
	{
		public Text label;

		public TranslationEntry translateName;

		public override TranslationEntry TranslateName
		{
			get
			{
				return translateName;
			}
		}

		/// <summary>
		/// When no entry is set, makes one from the label: its text as a language tag for the key,
		/// and the text itself as the default value.
		/// </summary>
		public override void Init()
		{
			if (translateName != null || label == null)
			{
				return;
			}

			string key = LanguageUtils.ConvertToLanguageTag(label.text);
			if (key.Length > MaxCharacters)
			{
				key = key.Substring(0, MaxCharacters);
			}

			translateName = new TranslationEntry(key, label.text);
		}

		public void OnEnable()
		{
			LanguageContext.Instance.ReloadLanguage += OnReloadLanguage;
			awaitLanguageReload = true;

			OnReloadLanguage(this, EventArgs.Empty);
		}

		protected override void OnReloadLanguage(object sender, EventArgs e)
		{
			label.text = LanguageContext.GetGuiLanguageEntry(translateName.name, translateName.defaultValue);
		}
	}
}
