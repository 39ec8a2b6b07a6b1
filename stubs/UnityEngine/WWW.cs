// Stand-in for the Unity engine: only what the client code calls. An HTTP request over
// System.Net.Http.

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// An HTTP GET or POST that starts in the constructor and runs in the background. Read its
	/// results once it has finished (yield it from a coroutine).
	/// </summary>
	public class WWW : IDisposable
	{
		private static readonly HttpClient client = new HttpClient();

		private readonly Task task;

		/// <summary>
		/// Starts an HTTP GET of the url.
		/// </summary>
		public WWW(string url)
		{
			task = Send(HttpMethod.Get, url, null);
		}

		/// <summary>
		/// Starts an HTTP POST of the url with postData as an application/x-www-form-urlencoded
		/// body.
		/// </summary>
		public WWW(string url, byte[] postData)
		{
			task = Send(HttpMethod.Post, url, postData);
		}

		/// <summary>
		/// Null on success; otherwise the exception message, or the status (e.g. "404 Not Found")
		/// for an HTTP status of 400 or more.
		/// </summary>
		public string error { get; private set; }

		/// <summary>
		/// The response body; an empty array when there is none.
		/// </summary>
		public byte[] bytes { get; private set; } = new byte[0];

		/// <summary>
		/// The length of the response body.
		/// </summary>
		public int bytesDownloaded
		{
			get
			{
				return bytes.Length;
			}
		}

		/// <summary>
		/// Releases the request. Nothing is held once it has finished, so this does nothing.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Blocks until the request has finished.
		/// </summary>
		internal void WaitUntilDone()
		{
			task.Wait();
		}

		private async Task Send(HttpMethod method, string url, byte[] postData)
		{
			try
			{
				using (HttpRequestMessage message = new HttpRequestMessage(method, url))
				{
					if (method == HttpMethod.Post)
					{
						message.Content = new ByteArrayContent(postData);
						message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
					}
					using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
					{
						bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if ((int)response.StatusCode >= 400)
						{
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}
	}
}
