/*
 * Writes timestamped plugin messages to one text file per day in a log folder and also sends each
 * message to the debug log. File writes go through a queue: adding to an empty queue starts a
 * background task that writes and removes rows in order until the queue is empty. A failed write
 * is retried up to five times with half-second pauses, and Dispose cancels the queue processing
 * and any retry wait.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommonUtils.Annotations;
using D3.Core;
using Solrovan.Sys;
using NetHelpers;
using ViDiGoIntegrationBL.Config;

namespace ViDiGoIntegrationBL.Utils
{
	public class ViDiGoLogManager : IDisposable
	{
		private string _logPath;
		
		[NotNull]
		private readonly D2LogStream _debugLog;

		private readonly ThreadSafeList<LogRow> _queue = new ThreadSafeList<LogRow>();

		private readonly CancellationTokenSource _cts = new CancellationTokenSource();

		private class LogRow
		{
			public string FileName { get; set; }

			public string Message { get; set; }
		}

		public ViDiGoLogManager([NotNull] D2LogStream debug_log)
		{
			_debugLog = debug_log ?? throw new ArgumentNullException(nameof(debug_log));
			Init(null);
		}

		public void Init(string log_path)
		{
			// Null falls back to the default relative folder, so the constructor always leaves a
			// usable path.
			_logPath = log_path ?? ViDiGoConfigProvider.LOG_FOLDER_PATH;
		}

		public void AddMessage(string msg)
		{
			AddCustomMessage(false, msg, msg);
		}

		public void AddError(string msg)
		{
			AddCustomMessage(true, msg, msg);
		}

		public void AddCustomMessage(bool error, string msg_to_vidigo_log, string msg_to_dbg_log)
		{
			AddToQueue(msg_to_vidigo_log, error);

			if (error)
				_debugLog.Error("ViDiGo error", $"ViDiGo error \r\n{msg_to_dbg_log}");
			else
				_debugLog.Log("ViDiGo info", $"ViDiGo info \r\n{msg_to_dbg_log}");
		}

		private void AddToQueue(string msg, bool error)
		{
			DateTime log_date = DateTime.Now;
			// One file per local date, named yyyy-MM-dd.txt.
			string log_filename = $"{log_date:yyyy-MM-dd}.txt";

			
			string log_time = log_date.TimeOfDay.ToString(@"hh\:mm\:ss\.fff");
			string log_error = error ? "Error!" : string.Empty;
			// The line holds the time of day, "Error!" for errors, then " === " and the message.
			string log_message = log_time + log_error + " === " + msg + Environment.NewLine;

			LogRow row = new LogRow {FileName = log_filename, Message = log_message};

			// A processing task starts only when AddCheckEmpty reports an empty queue; rows added
			// while it runs are picked up by its loop.
			if (_queue.AddCheckEmpty(row))
				Task.Run(() => ProcessQueue(_cts.Token), _cts.Token);
		}

		private void ProcessQueue(CancellationToken ct)
		{
			while (_queue.TryPeekHead(out LogRow row))
			{
				// Cancellation throws inside the task, and rows still queued are not written.
				ct.ThrowIfCancellationRequested();
				
				SaveToFile(row);

				// The row is removed only after the write call, so the queue is not empty while
				// the row is being handled.
				_queue.PopHead(out _);
			}

			// SaveToFile is async void, so after a failed attempt it returns at the await and the
			// loop pops the row while the retries continue on their own.
			async void SaveToFile(LogRow row)
			{
				string file_path = Path.Combine(_logPath, row.FileName);

				string error = string.Empty;
				
				for (int i = 0; i < 5; i++)
				{
					try
					{
						if (!Directory.Exists(_logPath))
							Directory.CreateDirectory(_logPath);

						File.AppendAllText(file_path, row.Message);

						return;
					}
					catch (Exception e)
					{
						error = ExceptionExpander.Expand(e);
						
						try
						{
							await Task.Delay(500, ct);
						}
						catch (OperationCanceledException)
						{
							break;
						}
					}
				}

				// Reached only when all five attempts fail or the retry wait is cancelled.
				_debugLog.Error("ViDiGo error", $"Failed to write log to file '{file_path}' \r\n{error}");
			}
		}

		public void Dispose()
		{
			_cts?.Cancel();
		}
	}
}
