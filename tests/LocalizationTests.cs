/*
 * Tests LanguageFile parsing and the loading, lookup and fallback rules of the LanguageContext
 * singleton. TestLanguageLoader serves files by name from a dictionary and records each name it
 * loads. It holds async requests until the test calls Finish, so the test decides their order and
 * timing. Each test installs that loader on the shared context. Dispose clears pending requests,
 * unloads languages and detaches the loader so no state carries into the next test. File is a
 * helper that TranslateScriptTests also uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BelsaNex.ClientUnity.Config.Client;
using BelsaNex.ClientUnity.Localization;
using BelsaNex.ClientUnity.Localization.Loader;
using BelsaNex.ClientUnity.Localization.Translate;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BelsaNex.Tests
{
    /// <summary>
    /// The game's loader: files by name from a dictionary; async loads wait for the test to
    /// finish them.
    /// </summary>
    public class TestLanguageLoader : ILanguageLoader
    {
        /// <summary>
        /// A name with no entry here makes the request fail.
        /// </summary>
        public readonly Dictionary<string, string> files = new Dictionary<string, string>();
        /// <summary>
        /// Names in the order the loader handled them. Async requests are added only when Finish
        /// runs them.
        /// </summary>
        public readonly List<string> loads = new List<string>();
        /// <summary>
        /// Async requests waiting for Finish, oldest first.
        /// </summary>
        public readonly List<LanguageLoadRequest> pending = new List<LanguageLoadRequest>();

        /// <summary>
        /// A missing name sets Failed. Otherwise the text is parsed with ParseFast and the file is
        /// attached before the state becomes Loaded.
        /// </summary>
        public void LoadLanguage(LanguageLoadRequest request)
        {
            loads.Add(request.GetFileName());
            string text;
            if (!files.TryGetValue(request.GetFileName(), out text))
            {
                request.SetState(LanguageFileState.Failed);
                return;
            }
            var file = new LanguageFile(request.GetVersionInformation());
            file.ParseFast(text);
            request.SetExistingLanguageFile(file);
            request.SetState(LanguageFileState.Loaded);
        }

        public void LoadLanguageAsync(LanguageLoadRequest request)
        {
            pending.Add(request);
        }

        /// <summary>
        /// Completes the oldest pending request synchronously. With nothing pending, the list
        /// indexer throws.
        /// </summary>
        public void Finish()
        {
            var request = pending[0];
            pending.RemoveAt(0);
            LoadLanguage(request);
        }
    }

    public class LocalizationTests : IDisposable
    {
        private readonly TestLanguageLoader loader = new TestLanguageLoader();
        private readonly LanguageContext context = LanguageContext.Instance;

        public LocalizationTests()
        {
            context.LanguageLoader = loader;
        }

        public void Dispose()
        {
            context.ClearLoadRequests();
            context.UnloadLanguages();
            context.LanguageLoader = null;
            Loop.For(20);
        }

        public static LanguageFile File(string code, string json)
        {
            var file = new LanguageFile(new LanguageVersionInfo(code));
            file.Parse(json);
            return file;
        }

        [Fact]
        public void ParseParseFastAndParseFileGiveTheSameMap()
        {
            // The parsers must agree on every case here. "plain" lacks the "~" marker and is
            // skipped, the second "~gui_ok" is dropped and logged as a duplicate, the numeric
            // "~num" is dropped, and every escape is decoded.
            var json = "{ \"~gui_ok\": \"OK\", \"plain\": \"skipped\", \"~gui_ok\": \"second\", \"~num\": 5,\n"
                + " \"~gui_quote\": \"say \\\"hi\\\" \\\\ \\/ \\b\\f\\n\\r\\t \\u00e9\" }";
            var path = SchemaTests.WriteFile(json);
            var version = new LanguageVersionInfo("en-US");

            using (var log = new RecordingLogger())
            {
                var parsed = new LanguageFile(version);
                Assert.True(parsed.ParseFile(path));
                var fast = new LanguageFile(version);
                fast.ParseFast(json);
                var bytes = new LanguageFile(version);
                // Reading from a file, a string and UTF-8 bytes must give one map.
                bytes.Parse(System.Text.Encoding.UTF8.GetBytes(json));

                var expected = new Dictionary<string, string> { { "~gui_ok", "OK" }, { "~gui_quote", "say \"hi\" \\ / \b\f\n\r\t \u00e9" } };
                Assert.Equal(expected, parsed.GetRawDictionary());
                Assert.Equal(expected, fast.GetRawDictionary());
                Assert.Equal(expected, bytes.GetRawDictionary());
                Assert.True(log.Has("Duplicate language entry: ~gui_ok"));
            }
            // A missing file makes ParseFile return false.
            Assert.False(new LanguageFile(version).ParseFile(path + ".missing"));
        }

        [Fact]
        public void MalformedTextIsLoggedAndKeepsTheEntriesBeforeIt()
        {
            // The colon after "~gui_b" is missing. Parse logs an exception and ParseFast logs an
            // error, yet both keep "~gui_a", which was read before the fault.
            var json = "{\"~gui_a\":\"A\", \"~gui_b\" \"B\"}";
            using (var log = new RecordingLogger())
            {
                var parsed = File("en-US", json);
                Assert.True(log.Has("exception"));
                var fast = new LanguageFile(new LanguageVersionInfo("en-US"));
                fast.ParseFast(json);
                Assert.True(log.Has("error Invalid language file"));

                Assert.Equal(new[] { "~gui_a" }, parsed.GetRawDictionary().Keys);
                Assert.Equal(new[] { "~gui_a" }, fast.GetRawDictionary().Keys);
            }
        }

        [Fact]
        public void LoadLanguagesFillsTheLookupsAndAHeldVersionIsReused()
        {
            // The init, client and server files are named client_init_, client_ and the bare code,
            // and the assertion below expects them to load in that order.
            loader.files["client_init_de-DE"] = "{\"~gui_loading\":\"Lade...\"}";
            loader.files["client_de-DE"] = "{\"~gui_ok\":\"Gut\",\"~script_hint\":\"Tipp\"}";
            loader.files["de-DE"] = "{\"unit_name\":\"x\",\"~unit_name\":\"Bogenschütze\"}";
            var version = new LanguageVersionInfo("de-DE", 2);

            context.LoadLanguages(version);

            Assert.Equal(new[] { "client_init_de-DE", "client_de-DE", "de-DE" }, loader.loads);
            // Lookups add the marker and prefix: "ok" finds "~gui_ok" and "~hint" finds
            // "~script_hint". Server entries need the "~", so "unit_name" was never stored.
            Assert.Equal("Gut", LanguageContext.GetGuiLanguageEntry("ok"));
            Assert.Equal("Tipp", LanguageContext.GetScriptLanguageEntry("~hint"));
            Assert.Equal("Bogenschütze", LanguageContext.GetServerLanguageEntry("~unit_name"));
            Assert.True(LanguageContext.HasGuiLanguageEntry("gui_ok"));
            Assert.False(LanguageContext.HasScriptLanguageEntry("ok"));
            Assert.True(LanguageContext.HasServerLanguageEntry("~unit_name"));
            // Once the client file is loaded the init file no longer answers, so "loading" returns
            // the fallback.
            Assert.Equal("fallback", LanguageContext.GetGuiLanguageEntry("loading", "fallback"));

            var succeeded = 0;
            context.OnLanguageRequestSuccess += (s, e) => succeeded++;
            // The version already held (de-DE, 2) reuses the loaded client file without calling
            // the loader, keeping the count at 3. Success is raised later, hence the polling.
            var again = new LanguageLoadRequest(LanguageFileType.Client, new LanguageVersionInfo("de-DE", 2), false);
            Assert.True(context.LoadLanguageFile(again));
            Assert.Equal(3, loader.loads.Count);
            Assert.Same(context.GetClientLanguage(), again.GetLanguageFile());
            Loop.Until(() => succeeded == 1);

            // fr-FR has no file, so this request fails and the held client language stays.
            Assert.False(context.LoadLanguageFile(new LanguageLoadRequest(LanguageFileType.Client, new LanguageVersionInfo("fr-FR"), true)));
            Assert.Same(context.GetClientLanguage(), again.GetLanguageFile());
        }

        [Fact]
        public void AsyncLoadCancelsTheOlderRequestAndFallsBackOnceToTheDefault()
        {
            var failed = new List<LanguageLoadRequest>();
            var succeeded = new List<LanguageLoadRequest>();
            EventHandler onFailure = (s, e) => failed.Add((LanguageLoadRequest) s);
            EventHandler onSuccess = (s, e) => succeeded.Add((LanguageLoadRequest) s);
            context.OnLanguageRequestFailure += onFailure;
            context.OnLanguageRequestSuccess += onSuccess;
            try
            {
                var older = new LanguageLoadRequest(LanguageFileType.Client, new LanguageVersionInfo("it-IT", 1), true);
                var newer = new LanguageLoadRequest(LanguageFileType.Client, new LanguageVersionInfo("fr-FR", 3), true);
                Assert.True(context.LoadLanguageFileAsync(older));
                Assert.True(context.LoadLanguageFileAsync(newer));
                // A newer async request for the same file type cancels the older one.
                Assert.Equal(LanguageFileState.Cancelled, older.GetState());
                Assert.True(newer.IsAsyncRequest());

                // The cancelled request is taken off the loader's queue so that Finish runs the
                // newer one. Its fr-FR load fails, and the request is switched to en-US version 0
                // and queued again as client_en-US.
                loader.pending.Remove(older);
                loader.Finish();
                Assert.Equal(new LanguageVersionInfo("en-US", 0), newer.GetVersionInformation());
                Assert.Equal("client_en-US", loader.pending[0].GetFileName());

                // The default fails too. Failure is raised once for the newer request and nothing
                // is queued again, so the fallback happens only once.
                loader.Finish();
                Loop.Until(() => failed.Count == 1);
                Assert.Same(newer, failed[0]);
                Assert.Empty(loader.pending);

                loader.files["client_en-US"] = "{\"~gui_ok\":\"OK\"}";
                var last = new LanguageLoadRequest(LanguageFileType.Client, new LanguageVersionInfo("en-US"), true);
                context.LoadLanguageFileAsync(last);
                loader.Finish();
                Loop.Until(() => succeeded.Count == 1);
                Assert.Equal("OK", LanguageContext.GetGuiLanguageEntry("ok"));

                // ClearLoadRequests cancels this request, but the loader's own queue still holds
                // it.
                var cleared = new LanguageLoadRequest(LanguageFileType.Server, new LanguageVersionInfo("fr-FR", 3), true);
                context.LoadLanguageFileAsync(cleared);
                context.ClearLoadRequests();
                Assert.Equal(LanguageFileState.Cancelled, cleared.GetState());
                Assert.Single(loader.pending);
            }
            finally
            {
                // Handlers are removed because the context is a singleton shared with other tests.
                context.OnLanguageRequestFailure -= onFailure;
                context.OnLanguageRequestSuccess -= onSuccess;
            }
        }

        [Fact]
        public void InitFileServesOnlyWhileNoClientFileIsLoaded()
        {
            // The init file answers Get, but Has still reports false. Setting a client file
            // unloads it, so "loading" then gives null.
            context.SetInitLanguage(File("en-US", "{\"~gui_loading\":\"Loading\"}"));
            Assert.Equal("Loading", LanguageContext.GetGuiLanguageEntry("loading"));
            Assert.False(LanguageContext.HasGuiLanguageEntry("loading"));

            context.SetClientLanguage(File("en-US", "{\"~gui_ok\":\"OK\"}"));
            Assert.Null(LanguageContext.GetGuiLanguageEntry("loading"));
            Assert.False(context.HasInitLanguageLoaded());
        }

        [Fact]
        public void ConvertLanguageKeyAddsMarkerAndPrefixOnce()
        {
            // The "~" marker and the "gui_" prefix are each added only when missing, so all four
            // forms give "~gui_ok". An empty key gives null.
            Assert.Equal("~gui_ok", LanguageContext.ConvertLanguageKey("ok", "gui_"));
            Assert.Equal("~gui_ok", LanguageContext.ConvertLanguageKey("gui_ok", "gui_"));
            Assert.Equal("~gui_ok", LanguageContext.ConvertLanguageKey("~ok", "gui_"));
            Assert.Equal("~gui_ok", LanguageContext.ConvertLanguageKey("~gui_ok", "gui_"));
            Assert.Null(LanguageContext.ConvertLanguageKey("", "gui_"));
        }
    }
}
