using System;

namespace BelsaNex.ClientUnity.Localization.Loader
{
	/// <summary>
	/// One language file to load: its type and version, whether the default language may stand in
	/// for it, and, once loaded, the file itself.
	/// </summary>
	public class LanguageLoadRequest
	{
		private readonly LanguageFileType fileType;
		private readonly bool fallbackAllowed;
		private LanguageVersionInfo versionInfo;
		private LanguageFileState state;
		private LanguageFile languageFile;
		private bool asyncRequest;

		/// <summary>
		/// Raised at once on every change of state, with the request as sender.
		/// </summary>
		public event EventHandler OnFileStateChanged;

		public LanguageLoadRequest(LanguageFileType fileType, LanguageVersionInfo versionInfo, bool fallbackAllowed)
		{
			this.fileType = fileType;
			this.versionInfo = versionInfo;
			this.fallbackAllowed = fallbackAllowed;
		}

		public LanguageFileType GetFileType()
		{
			return fileType;
		}

		public LanguageVersionInfo GetVersionInformation()
		{
			return versionInfo;
		}

		public void SetVersionInformation(LanguageVersionInfo versionInfo)
		{
			this.versionInfo = versionInfo;
		}

		public bool IsFallbackAllowed()
		{
			return fallbackAllowed;
		}

		public bool IsAsyncRequest()
		{
			return asyncRequest;
		}

		public void SetAsyncRequest(bool asyncRequest)
		{
			this.asyncRequest = asyncRequest;
		}

		public LanguageFileState GetState()
		{
			return state;
		}

		public void SetState(LanguageFileState state)
		{
			if (this.state == state)
			{
				return;
			}

			this.state = state;

			if (OnFileStateChanged != null)
			{
				OnFileStateChanged(this, EventArgs.Empty);
			}
		}

		public LanguageFile GetLanguageFile()
		{
			return languageFile;
		}

		public void SetExistingLanguageFile(LanguageFile languageFile)
		{
			this.languageFile = languageFile;
		}

		/// <summary>
		/// For en-US: "client_en-US", "client_init_en-US" or "en-US".
		/// </summary>
		public string GetFileName()
		{
			switch (fileType)
			{
				case LanguageFileType.Client:
					{
						return LanguageUtils.ClientFilenamePrefix + versionInfo.languageCode;
					}
				case LanguageFileType.ClientInit:
					{
						return LanguageUtils.ClientFilenamePrefix + LanguageUtils.InitLanguagePrefix + versionInfo.languageCode;
					}
			}

			return versionInfo.languageCode;
		}
	}
}
