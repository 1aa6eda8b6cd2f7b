/*
 * Checks ViDiGoLogManager. Messages and errors are expected in a file under ViDiGo_LOG named by
 * today's date, with only error rows holding "Error!". Each call also leaves one "level: caption"
 * record in the debug log. Disposing while a write waits to retry is expected to report one more
 * error there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Solrovan.Sys;
using ViDiGoIntegrationBL.Utils;
using Xunit;

namespace ViDiGoIntegrationBL.Tests
{
	public class LogTests
	{
		[Fact]
		public void MessagesLandInTheDailyLogFile()
		{
			var debug_log = new RecordingLog();
			// A fresh GUID picks this run's rows out of a daily file that earlier runs may share.
			string mark = Guid.NewGuid().ToString();
			using (var log = new ViDiGoLogManager(new D2LogStream(debug_log, "test")))
			{
				log.AddMessage("info " + mark);
				log.AddError("failure " + mark);

				string path = Path.Combine("ViDiGo_LOG", $"{DateTime.Now:yyyy-MM-dd}.txt");
				string[] rows = new string[0];
				// Polls up to 50 times at 100 ms, about 5 s, because the rows may reach the file
				// only after the calls return.
				for (int i = 0; i < 50 && rows.Length < 2; i++, Thread.Sleep(100))
					rows = File.Exists(path) ? File.ReadAllLines(path).Where(x => x.Contains(mark)).ToArray() : rows;

				Assert.Equal(2, rows.Length);
				Assert.DoesNotContain("Error!", rows.Single(x => x.Contains("info")));
				Assert.Contains("Error!", rows.Single(x => x.Contains("failure")));
				Assert.Equal(new[] {"Log: ViDiGo info", "Error: ViDiGo error"}, debug_log.Records);
			}
		}

		[Fact]
		public void DisposingWhileAWriteWaitsToRetryReportsTheFailure()
		{
			var debug_log = new RecordingLog();
			var log = new ViDiGoLogManager(new D2LogStream(debug_log, "test"));
			// Init gets a file path that Path.GetTempFileName has just created. Going by the
			// test's name, "blocked" then waits to retry, and the 400 ms sleep lets it reach that
			// wait before Dispose.
			log.Init(Path.GetTempFileName());
			log.AddMessage("blocked");
			Thread.Sleep(400);
			log.Dispose();

			// Waits up to about 2 s for the failure record that follows Dispose.
			for (int i = 0; i < 20 && debug_log.Records.Count < 2; i++)
				Thread.Sleep(100);
			Assert.Equal(new[] {"Log: ViDiGo info", "Error: ViDiGo error"}, debug_log.Records);
		}
	}
}
