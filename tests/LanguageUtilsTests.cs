/*
 * Tests LanguageUtils' validation and conversion of language codes, keys and tags. It also tests
 * TranslateScript, which derives a translation key from a label's text and updates the label from
 * LanguageContext while enabled. WithUICulture pins the UI culture for one call, so lookups that
 * depend on the culture give fixed results. Tests that change the shared LanguageContext singleton
 * restore its default code or unload its languages when done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BelsaNex.ClientUnity.Common;
using BelsaNex.ClientUnity.Config.Client;
using BelsaNex.ClientUnity.Localization;
using BelsaNex.ClientUnity.Localization.Translate;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BelsaNex.Tests
{
    public class LanguageUtilsTests
    {
        /// <summary>
        /// An empty name gives the invariant culture, which the tests use to reach the default
        /// code. The finally block restores the previous culture even when action throws.
        /// </summary>
        private static T WithUICulture<T>(string name, Func<T> action)
        {
            var culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo(name);
            try
            {
                return action();
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void CodesAndKeysAreValidated()
        {
            // A code needs a lowercase language, a hyphen and an uppercase region. "en-us" fails
            // on case, "en" lacks the region, and null is rejected.
            Assert.True(LanguageUtils.ValidateLanguageCode("en-US"));
            Assert.False(LanguageUtils.ValidateLanguageCode("en-us"));
            Assert.False(LanguageUtils.ValidateLanguageCode("en"));
            Assert.False(LanguageUtils.ValidateLanguageCode(null));

            // With the second argument true the "~" prefix is required. Without it "gui_ok" passes
            // but "Gui ok" does not.
            Assert.True(LanguageUtils.ValidateLanguageEntry("~gui_ok_2", true));
            Assert.False(LanguageUtils.ValidateLanguageEntry("gui_ok", true));
            Assert.True(LanguageUtils.ValidateLanguageEntry("gui_ok", false));
            Assert.False(LanguageUtils.ValidateLanguageEntry("Gui ok", false));
            Assert.Equal("gui_ok", LanguageUtils.StripLanguagePrefix("~gui_ok"));
        }

        [Fact]
        public void TagsAndArraysAreBuiltFromText()
        {
            // Text is lowercased, spaces and hyphens become underscores, and ":" becomes "_colon".
            // Digits and "!" are dropped with no trailing underscore left, so "Level 2" gives
            // "level" and "Hi !" gives "hi".
            Assert.Equal("player_name_colon", LanguageUtils.ConvertToLanguageTag("Player Name:"));
            Assert.Equal("level", LanguageUtils.ConvertToLanguageTag("Level 2"));
            Assert.Equal("hi", LanguageUtils.ConvertToLanguageTag("Hi !"));
            Assert.Equal("re_roll", LanguageUtils.ConvertToLanguageTag("Re-roll"));

            // Indices start at 1. PopulateLanguageArray fills an existing array up to its length,
            // and a pattern without {0} throws FormatException in both methods.
            Assert.Equal(new[] { "~gui_tip_1", "~gui_tip_2", "~gui_tip_3" }, LanguageUtils.CreateLanguageArray("~gui_tip_{0}", 3));
            var array = new string[2];
            LanguageUtils.PopulateLanguageArray(array, "~gui_step_{0}");
            Assert.Equal(new[] { "~gui_step_1", "~gui_step_2" }, array);
            Assert.Throws<FormatException>(() => LanguageUtils.CreateLanguageArray("~gui_tip", 1));
            Assert.Throws<FormatException>(() => LanguageUtils.PopulateLanguageArray(array, "~gui_tip"));
        }

        [Fact]
        public void UserLanguageComesFromTheSavedSettingElseTheSystem()
        {
            // A valid saved code wins. "german" is not a valid code, so the system culture is
            // used, with fr-CA mapped to fr-FR. A null config also falls back to the system, and
            // the invariant culture gives en-US.
            Assert.Equal("de-DE", LanguageUtils.GetUserLanguageCode(new ConfigFile { Language = "de-DE" }));
            Assert.Equal("fr-FR", WithUICulture("fr-CA", () => LanguageUtils.GetUserLanguageCode(new ConfigFile { Language = "german" })));
            Assert.Equal("ja-JP", WithUICulture("ja-JP", () => LanguageUtils.GetUserLanguageCode(null)));
            Assert.Equal("en-US", WithUICulture("", () => LanguageUtils.GetSystemLanguageCode()));

            // Changes the shared default, which en-AU and SystemLanguage.Unknown then fall back
            // to. The finally block restores en-US for later tests.
            LanguageContext.Instance.SetDefaultLanguageCode("en-GB");
            try
            {
                Assert.Equal("en-GB", WithUICulture("en-AU", () => LanguageUtils.GetSystemLanguageCode()));
                Assert.Equal("en-GB", LanguageUtils.GetSystemLanguageCodeUnity(SystemLanguage.Unknown));
            }
            finally
            {
                LanguageContext.Instance.SetDefaultLanguageCode("en-US");
            }
            Assert.Equal("zh-CN", LanguageUtils.GetSystemLanguageCodeUnity(SystemLanguage.ChineseTraditional));
            Assert.Equal("nb-NO", LanguageUtils.GetSystemLanguageCodeUnity(SystemLanguage.Norwegian));
        }

        [Fact]
        public void TwoLetterCodesComeFromTheSystemLanguageOrAFullCode()
        {
            // Results are uppercase: Hebrew gives "IW" and the invariant culture "EN". From a full
            // code, "it-IT" has no mapping and gives null.
            Assert.Equal("IW", WithUICulture("he-IL", () => LanguageUtils.Get2LetterISOCodeFromSystemLanguage()));
            Assert.Equal("EN", WithUICulture("", () => LanguageUtils.Get2LetterISOCodeFromSystemLanguage()));
            Assert.Equal("ZH", WithUICulture("zh-CN", () => LanguageUtils.Get2LetterISOCodeFromSystemLanguage()));
            Assert.Equal("EN", LanguageUtils.Get2LetterISOCodeFromFull("en-GB"));
            Assert.Equal("RU", LanguageUtils.Get2LetterISOCodeFromFull("ru-RU"));
            Assert.Null(LanguageUtils.Get2LetterISOCodeFromFull("it-IT"));
        }
    }

    public class TranslateScriptTests : IDisposable
    {
        public void Dispose()
        {
            LanguageContext.Instance.UnloadLanguages();
        }

        private static TranslateScript Label(string text)
        {
            // Reset derives TranslateName from the label's text, so each script starts with its
            // key set.
            var script = new TranslateScript { label = new Text { text = text } };
            script.Reset();
            return script;
        }

        [Fact]
        public void LabelShowsItsTranslationAndStopsFollowingWhenDisabled()
        {
            var script = Label("Player Name:");
            Assert.Equal("player_name_colon", script.TranslateName.name);

            script.OnEnable();
            Assert.Equal("Player Name:", script.label.text);

            LanguageContext.Instance.SetClientLanguage(LocalizationTests.File("de-DE", "{\"~gui_player_name_colon\":\"Spielername:\"}"));
            // The label changes once a client file holding "~gui_player_name_colon" is set. The
            // test polls because the text need not change at once.
            Loop.Until(() => script.label.text == "Spielername:");

            // After OnDisable the French file must not reach the label, which keeps the German
            // text.
            script.OnDisable();
            LanguageContext.Instance.SetClientLanguage(LocalizationTests.File("fr-FR", "{\"~gui_player_name_colon\":\"Nom :\"}"));
            Loop.For(50);
            Assert.Equal("Spielername:", script.label.text);
        }

        [Fact]
        public void LongTextGivesAKeyOfAtMostFiftyCharacters()
        {
            var text = new string('a', 60);
            var script = Label(text);
            // Sixty characters give a key cut to fifty, while the default value keeps the full
            // text.
            Assert.Equal(new string('a', 50), script.TranslateName.name);
            Assert.Equal(text, script.TranslateName.defaultValue);
        }

        [Fact]
        public void ScriptsSortByNameThenDefaultAndEqualByName()
        {
            var b = Label("Beta");
            var a2 = new TranslateScript { translateName = new TranslationEntry("alpha", "z") };
            var a1 = new TranslateScript { translateName = new TranslationEntry("alpha", "y") };
            var list = new List<ITranslateWriteable> { b, a2, a1 };
            // Sorting is by name, then by default value: a1 ("y") precedes a2 ("z"), and both
            // precede the Beta label. Equality uses only the name, so a1 equals a2, while a
            // non-script value, even the same name string, is unequal. CompareTo(null) gives 1.
            list.Sort((x, y) => ((BaseTranslateScript) x).CompareTo(y));

            Assert.Equal(new ITranslateWriteable[] { a1, a2, b }, list);
            Assert.Equal(1, b.CompareTo(null));
            Assert.True(a1.Equals(a2));
            Assert.False(a1.Equals(b));
            Assert.False(a1.Equals("alpha"));
        }
    }
}
