// Stand-in for the Solrovan host SDK: the host's debug log, written to the console.
using System;
using System.Collections.Concurrent;
using D23API;
using Solrovan.Sys;

namespace D23API
{
	public interface IDebugLog
	{
		void Register(string stream_name, string description, bool enabled);

		void Write(string stream_name, string level, string caption, string text);
	}
}

namespace Solrovan
{
	public static class D23Environment
	{
		public static IDebugLog DebugLogImpl { get; set; } = new ConsoleDebugLog();

		private class ConsoleDebugLog : IDebugLog
		{
			private readonly ConcurrentDictionary<string, bool> _streams = new ConcurrentDictionary<string, bool>();

			public void Register(string stream_name, string description, bool enabled)
			{
				_streams[stream_name] = enabled;
			}

			public void Write(string stream_name, string level, string caption, string text)
			{
				if (_streams.TryGetValue(stream_name, out bool enabled) && !enabled)
					return;

				Console.WriteLine($"[{stream_name}] {level}: {caption}: {text}");
			}
		}
	}
}

namespace Solrovan.Sys
{
	public class D2LogStream
	{
		private readonly IDebugLog _log;
		private readonly string _streamName;

		public D2LogStream(IDebugLog log, string stream_name)
		{
			_log = log;
			_streamName = stream_name;
		}

		public void Log(string caption, string text) => _log.Write(_streamName, "Log", caption, text);

		public void Warning(string caption, string text) => _log.Write(_streamName, "Warning", caption, text);

		public void Error(string caption, string text) => _log.Write(_streamName, "Error", caption, text);
	}
}
