using System;
using System.Collections;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net.Http;
using BelsaNex.ClientFramework.Net.Http.Common;
using BelsaNex.ClientFramework.Threading.Messaging;
using UnityEngine;

namespace BelsaNex.ClientUnity.Net
{
	/// <summary>
	/// Unity HTTP Handler.
	/// </summary>
	public class UnityHttpHandler : MonoBehaviour, IHttpHandler
	{
		private bool disposed;
		
		/// <summary>
		/// Queues an http request.
		/// </summary>
		public void QueueHttpRequest(HttpRequestData requestData)
		{
			if (requestData == null)
			{
				FrameworkLogger.Error ("Invalid request as request data is null");
				return;
			}
			// The request is handed to MessageQueue with the request data as sender. WWW and
			// StartCoroutine are then run through that queue rather than on the caller's thread.
			MessageQueue.Invoke (CreateWWWFromRequest, requestData);
		}
		
		/// <summary>
		/// Creates the WWW coroutine for the request.
		/// </summary>
		private void CreateWWWFromRequest(object sender, EventArgs e)
		{
			// sender is the request data passed to MessageQueue.Invoke above.
			HttpRequestData requestData = (HttpRequestData) sender;
			WWW request = null;
			// Non-null postData makes this a POST, otherwise it is a GET.
			if (requestData.postData != null) {
				request = new WWW (requestData.uri, requestData.postData);
			} else {
				request = new WWW (requestData.uri);
			}
			
			StartCoroutine(HandleHttpRequest(request, requestData));
		}

		/// <summary>
		/// Handle the http request.
		/// </summary>
		private IEnumerator HandleHttpRequest(WWW request, HttpRequestData requestData)
		{
			yield return request;
			// A transport error is checked first. An empty body is also reported as an error, even
			// when no error text is set.
			if (!String.IsNullOrEmpty(request.error))
			{
				FrameworkLogger.Warning ("Http Error: " + request.error);
				requestData.HandleResponse (HttpResponse.Error);
			}
			else if (request.bytes == null || request.bytesDownloaded == 0)
			{
				FrameworkLogger.Warning ("Http Request Received: " + request.bytesDownloaded);
				requestData.HandleResponse(HttpResponse.Error);
			}
			else
			{
				// Make a copy of the received bytes
				// This is because the response is returned to the main thread (via MessageQueue) and WWW request is disposed.
				byte[] copy = new byte[request.bytes.Length];
				Array.Copy(request.bytes, copy, request.bytes.Length);
				
				requestData.HandleResponse(new HttpResponse(NetworkResult.Success, copy));
			}
			// Runs after HandleResponse on every branch, which is why the bytes are copied first.
			request.Dispose ();
		}

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="T:BelsaNex.ClientUnity.Net.UnityHttpHandler"/> is reclaimed by garbage collection.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			// Only sets the flag. Repeated calls return early.
			disposed = true;
		}

		~UnityHttpHandler()
		{
			Dispose (false);
		}
	}
}
