/*
 * A response string kept together with the callbacks to run on success or error.
 */
using System;
using ServerSide.Commands;

namespace ServerSide
{
	public class CachedResponse
	{
		public string Response;
		public Action OnSuccess;
		public Action<string> OnError;
	}
}
