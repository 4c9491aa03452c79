/*
 * Declares a data adapter's life cycle (source, start, shutdown) and payload retrieval, directly
 * or as a copy.
 */
using System;

namespace ZalvaTro.Download
{
	public interface IDataAdapter
	{
		bool SetSource(string source);
		bool Start();
		void ShutDown();
		bool GetPayload(out string payloadDescription, out object payload, out DateTime lastUpdateTime);
		bool GetPayloadCopy(out string payloadDescription, out object payload, out DateTime lastUpdateTime);
	}
}
