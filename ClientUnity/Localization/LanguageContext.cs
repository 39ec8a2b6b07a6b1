/*
 * Holds the client, client-init and server language tables in one lazily created shared instance
 * and answers key lookups from them. Loading goes through the externally set LanguageLoader, which
 * must be assigned before any load. Synchronous loads store the loader's result straight away.
 * Async loads are tracked in languageLoadRequests and finish in OnRequestStateChanged, which may
 * switch a failed request to the default language before it gives up. Every table change posts
 * ReloadLanguage through MessageQueue, and the request success and failure events are posted there
 * too. The static lookup helpers rewrite keys with ConvertLanguageKey into the "~" + prefix form
 * before searching.
 */
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Threading;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Config.Client;
using BelsaNex.ClientUnity.Localization.Loader;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelsaNex.ClientUnity.Localization
{
    public class LanguageContext
    {
		/// <summary>
		/// Created on first access through Instance; the getter does no locking.
		/// </summary>
		private static LanguageContext instance;

		public static LanguageContext Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LanguageContext();
				}

				return instance;
			}
		}

		/// <summary>
		/// One table per LanguageFileType; null means that table is not loaded.
		/// </summary>
		private LanguageFile serverLanguage;
		private LanguageFile clientLanguage;
		private LanguageFile initLanguage;

		public ILanguageLoader LanguageLoader { get; set; }

		/// <summary>
		/// Async requests in flight, kept to one per file type by LoadLanguageFileAsync;
		/// OnRequestStateChanged ignores any request not in this list.
		/// </summary>
		private List<LanguageLoadRequest> languageLoadRequests = new List<LanguageLoadRequest>(3);

        private string defaultLanguageCode;

		public LanguageContext()
		{
			// GetDefaultVersionInfo builds the fallback version from this code.
			defaultLanguageCode = "en-US";
		}

		public LanguageFile GetLanguageFile(LanguageFileType fileType)
		{
			switch (fileType)
			{
				case LanguageFileType.Client:
					{
						return clientLanguage;
					}
				case LanguageFileType.ClientInit:
					{
						return initLanguage;
					}
				case LanguageFileType.Server:
					{
						return serverLanguage;
					}
			}

			// Reached for any other enum value.
			return null;
		}

		public void SetLanguageFile(LanguageFile languageFile, LanguageFileType fileType)
		{
			switch (fileType)
			{
				case LanguageFileType.Client:
					{
						clientLanguage = languageFile;
						break;
					}
				case LanguageFileType.ClientInit:
					{
						initLanguage = languageFile;
						break;
					}
				case LanguageFileType.Server:
					{
						serverLanguage = languageFile;
						break;
					}
			}

			// Posted even when fileType matched no case and nothing was stored.
			OnLanguageChanged(languageFile);
		}

		public void ClearLoadRequests()
		{
			// Unsubscribed before cancelling, so the cancel starts no fallback load.
			foreach (var request in languageLoadRequests)
			{
				request.OnFileStateChanged -= OnRequestStateChanged;
				request.SetState(LanguageFileState.Cancelled);
			}

			// Cleared after the loop, since removing items inside the foreach would throw.
			languageLoadRequests.Clear();
		}

		private LanguageLoadRequest GetExistingRequest(LanguageFileType fileType)
		{
			foreach (var request in languageLoadRequests)
			{
				// Returns the first match.
				if (request.GetFileType() == fileType)
				{
					return request;
				}
			}

			return null;
		}

		public void LoadLanguages(LanguageVersionInfo languageVersionInfo)
		{
			// The three types are loaded synchronously in this order, and their boolean results
			// are discarded.
			LoadLanguageFile(new LanguageLoadRequest(LanguageFileType.ClientInit, languageVersionInfo, true));
			LoadLanguageFile(new LanguageLoadRequest(LanguageFileType.Client, languageVersionInfo, true));
			LoadLanguageFile(new LanguageLoadRequest(LanguageFileType.Server, languageVersionInfo, true));
		}

		/// <summary>
		/// Returns true only if the table is already cached at the requested version, or if the
		/// loader produced a non-empty file and left the request in the Loaded state.
		/// </summary>
		public bool LoadLanguageFile(LanguageLoadRequest request)
		{
			if (LanguageLoader == null)
			{
				FrameworkLogger.Error("Unable to load language as no Language Loader is set.");
				return false;
			}
			else
			{
				// CHECK IF FILE EXISTS WITH THAT VERSION - if so, don't even bother loading it
				LanguageFile file = GetLanguageFile(request.GetFileType());

				// Versions match on language code and number, so a cached en-US v3 skips loading
				// for an en-US v3 request but not for v4.
				if (file != null && file.version.Equals(request.GetVersionInformation()))
				{
					// file already exists and is the version we want
					request.SetExistingLanguageFile(file);
					request.SetState(LanguageFileState.Loaded);

					MessageQueue.Invoke(OnLanguageRequestSuccess, request);

					return true;
				}

				// Delegate to the Loader
				LanguageLoader.LoadLanguage(request);

				// and set it now
				file = request.GetLanguageFile();

				// An empty or missing result is not stored, so any table already loaded for that
				// type stays in place.
				if (file != null && !file.IsEmpty())
				{
					SetLanguageFile(file, request.GetFileType());
				}
				else
				{
					return false;
				}

				// A non-empty file has already been stored even when the state is not Loaded; only
				// the return value reports that.
				return (request.GetState() == LanguageFileState.Loaded);
			}
		}

		/// <summary>
		/// Async Non-Mobile ONLY
		/// </summary>
		/// <param name="request">Request.</param>
		public bool LoadLanguageFileAsync(LanguageLoadRequest request)
		{
			// Returning true means only that the request was handed to the loader; the outcome
			// arrives later through the success or failure event.
			if (LanguageLoader == null)
			{
				FrameworkLogger.Error("Unable to load language as no Language Loader is set.");
				return false;
			}
			else
			{
				// CHECK IF FILE EXISTS WITH THAT VERSION - if so, don't even bother loading it
				LanguageFile file = GetLanguageFile(request.GetFileType());

				if (file != null && file.version.Equals(request.GetVersionInformation()))
				{
					// file already exists and is the version we want
					request.SetExistingLanguageFile(file);
					request.SetState(LanguageFileState.Loaded);

					MessageQueue.Invoke(OnLanguageRequestSuccess, request);

					return true;
				}

				// Cancel any existing request of the same type
				LanguageLoadRequest existingRequest = GetExistingRequest(request.GetFileType());

				if (existingRequest != null)
				{
					// Removed from the list first, so its later state changes are dropped by the
					// Contains check in OnRequestStateChanged.
					languageLoadRequests.Remove(existingRequest);

					if (existingRequest.GetState() != LanguageFileState.Cancelled)
					{
						existingRequest.SetState(LanguageFileState.Cancelled);
					}
				}

				// OnRequestStateChanged reads this flag to retry through LoadLanguageAsync.
				request.SetAsyncRequest(true);
				languageLoadRequests.Add(request);

				// Set before subscribing, so this change is not handled here.
				request.SetState(LanguageFileState.Loading);
				// Removing before adding keeps a single subscription if the same request object is
				// submitted again.
				request.OnFileStateChanged -= OnRequestStateChanged;
				request.OnFileStateChanged += OnRequestStateChanged;

				// Delegate to the Loader
				LanguageLoader.LoadLanguageAsync(request);

				return true;
			}
		}

		private void OnRequestStateChanged(object sender, EventArgs e)
		{
			var request = (LanguageLoadRequest)sender;

			// Requests that were replaced or cleared land here.
			if (!languageLoadRequests.Contains(request))
			{
				FrameworkLogger.Warning("Language request was not present, ignoring. State: " + request.GetState());
				return;
			}

			// State has changed
			LanguageFileState state = request.GetState();

			if (state == LanguageFileState.Cancelled || state == LanguageFileState.Failed)
			{
				// Check if we can use a fallback language
				if (request.IsFallbackAllowed())
				{
					// Is the current request version equal to the Default Version?
					LanguageVersionInfo versionInfo = request.GetVersionInformation();
					LanguageVersionInfo defaultVersionInfo = GetDefaultVersionInfo();

					// Example: fr-FR v2 fails, so the request is switched to en-US v0 and
					// reloaded. If en-US v0 then fails, the versions are equal and the failure
					// path runs.
					if (!versionInfo.Equals(defaultVersionInfo))
					{
						// switch version and try again
						request.SetVersionInformation(defaultVersionInfo);
						// The request stays in the list, so the retry's outcome comes back through
						// this handler. A Loading state matches neither branch.
						request.SetState(LanguageFileState.Loading);

						if (request.IsAsyncRequest())
						{
							LanguageLoader.LoadLanguageAsync(request);
						}
						else
						{
							LanguageLoader.LoadLanguage(request);
						}
					}
					else
					{
						// We already tried to load the default language and failed
						languageLoadRequests.Remove(request);
						MessageQueue.Invoke(OnLanguageRequestFailure, request);
						FrameworkLogger.Warning("Unable to load language file: " + request.GetFileName());
					}
				}
				else
				{
					languageLoadRequests.Remove(request);
					MessageQueue.Invoke(OnLanguageRequestFailure, request);
					FrameworkLogger.Warning("Unable to load language file: " + request.GetFileName());
				}
			}
			else if (state == LanguageFileState.Loaded)
			{
				// attempt to load into File..
				LanguageFile file = request.GetLanguageFile();

				// When the file is null, the request is not removed from the list.
				if (file != null)
				{
					languageLoadRequests.Remove(request);
					SetLanguageFile(file, request.GetFileType());

					MessageQueue.Invoke(OnLanguageRequestSuccess, request);
				}
				else
				{
					MessageQueue.Invoke(OnLanguageRequestFailure, request);
					FrameworkLogger.Warning("Unable to load language file: " + request.GetFileName());
				}
			}
		}

		public LanguageVersionInfo GetDefaultVersionInfo()
		{
			// The version number is always 0.
			return new LanguageVersionInfo(defaultLanguageCode);
		}

		public string GetDefaultLanguageCode()
		{
			return defaultLanguageCode;
		}

		public void SetDefaultLanguageCode(string languageCode)
		{
			// Stored without any format check.
			this.defaultLanguageCode = languageCode;
		}

		public bool HasClientLanguageLoaded()
		{
			return clientLanguage != null;
		}

		public bool HasServerLanguageLoaded()
		{
			return serverLanguage != null;
		}

		public bool HasInitLanguageLoaded()
		{
			return initLanguage != null;
		}

		/// <summary>
		/// Raises no ReloadLanguage and leaves pending requests untouched.
		/// </summary>
		public void UnloadLanguages()
		{
			clientLanguage = null;
			serverLanguage = null;
			initLanguage = null;
		}

		public void SetClientLanguage(LanguageFile languageFile)
		{
			clientLanguage = languageFile;
			// Clearing the init table stops lookups from falling back to it.
			initLanguage = null;

			OnLanguageChanged(clientLanguage);
		}

		public void SetServerLanguage(LanguageFile languageFile)
		{
			serverLanguage = languageFile;

			OnLanguageChanged(serverLanguage);
		}

		public void SetInitLanguage(LanguageFile languageFile)
		{
			initLanguage = languageFile;

			OnLanguageChanged(initLanguage);
		}

		public event EventHandler ReloadLanguage;

		private void OnLanguageChanged(LanguageFile file)
		{
			// The changed file is passed as the event sender.
			MessageQueue.Invoke(MessageEvent.TryCreate(ReloadLanguage, file, null));
		}

		public LanguageFile GetServerLanguage()
		{
			return serverLanguage;
		}

		public LanguageFile GetClientLanguage()
		{
			return clientLanguage;
		}

		public event EventHandler OnLanguageRequestSuccess;
		public event EventHandler OnLanguageRequestFailure;

		/// <summary>
		/// With prefix "gui_": "ok", "gui_ok" and "~ok" all become "~gui_ok", and "~gui_ok" is
		/// returned unchanged. A null or empty key returns null.
		/// </summary>
		public static string ConvertLanguageKey(string key, string prefix)
		{
			if (key == null || key.Length == 0)
			{
				return null;
			}

			if (key[0] != LanguageUtils.LanguageStringIdentifier)
			{
				// Does start with prefix ?
				if (key.StartsWithFast(prefix))
				{
					key = LanguageUtils.LanguageStringIdentifier + key;
				}
				else
				{
					key = LanguageUtils.LanguageStringIdentifier + prefix + key;
				}
			}
			else
			{
				if (!key.StartsWithFast(LanguageUtils.LanguageStringIdentifier + prefix))
				{
					// Insert prefix after the first character
					key = LanguageUtils.LanguageStringIdentifier + prefix + key.Substring(1);
				}
			}

			return key;
		}

		private static string GetClientLanguageEntry(string key, string prefix)
		{
			// The init table is used only while no client table is loaded, not when a key is
			// merely missing from the client table.
			if (Instance.clientLanguage == null)
			{
				if (Instance.initLanguage != null)
				{
					return Instance.initLanguage.Get(ConvertLanguageKey(key, prefix));
				}
				return null;
			}

			return Instance.clientLanguage.Get(ConvertLanguageKey(key, prefix));
		}

		public static string GetScriptLanguageEntry(string key, string defaultValue = null)
		{
			string langEntry = GetClientLanguageEntry(key, LanguageUtils.ScriptLanguagePrefix);

			// The default is returned both for a missing entry and when no table is loaded.
			return langEntry == null ? defaultValue : langEntry;
		}

		public static string GetGuiLanguageEntry(string key, string defaultValue = null)
		{
			string langEntry = GetClientLanguageEntry(key, LanguageUtils.GuiLanguagePrefix);

			return langEntry == null ? defaultValue : langEntry;
		}

		public static string GetServerLanguageEntry(string key)
		{
			if (key == null || Instance.serverLanguage == null)
			{
				return null;
			}

			// Server keys are looked up as given, without conversion.
			return Instance.serverLanguage.Get(key);
		}

		public static bool HasScriptLanguageEntry(string key)
		{
			// Only the client table is checked, never the init table.
			if (Instance.clientLanguage == null)
			{
				return false;
			}

			return Instance.clientLanguage.ContainsKey(ConvertLanguageKey(key, LanguageUtils.ScriptLanguagePrefix));
		}

		public static bool HasGuiLanguageEntry(string key)
		{
			if (Instance.clientLanguage == null)
			{
				return false;
			}

			return Instance.clientLanguage.ContainsKey(ConvertLanguageKey(key, LanguageUtils.GuiLanguagePrefix));
		}

		public static bool HasServerLanguageEntry(string key)
		{
			if (Instance.serverLanguage == null)
			{
				return false;
			}

			return Instance.serverLanguage.ContainsKey(key);
		}
    }
}
