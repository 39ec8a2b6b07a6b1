/*
 * Disposable HTTP sender that accepts request data for queued processing.
 */
using System;
using BelsaNex.ClientFramework.Net.Http.Common;

namespace BelsaNex.ClientFramework.Net.Http
{
	public interface IHttpHandler : IDisposable
	{
		void QueueHttpRequest(HttpRequestData requestData);
	}
}
