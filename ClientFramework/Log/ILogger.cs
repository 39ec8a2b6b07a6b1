/*
 * Logging contract with one method per severity, where exceptions are passed whole rather than as
 * text.
 */
using System;

namespace BelsaNex.ClientFramework.Log
{
	public interface ILogger
	{
		void MessageLog(string message);
        void MessageLogWarning(string message);
        void MessageLogError(string message);
        void MessageLogException(Exception exception);
	}
}
