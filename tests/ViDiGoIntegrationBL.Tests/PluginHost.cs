/*
 * The host is built in a fixed order. The loopback server starts first, then the JSON config goes
 * into a fresh SettingsStore, then the plug-in manager is imported, and last the subscriber
 * subscribes. Send delivers the event synchronously through the stub EventManager, while posts may
 * arrive later on the listener's thread. NextPost takes those posts in arrival order. Each host
 * replaces static SolrovanEnvironment members, so the assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using D23API;
using D23API.ViDiGo;
using Newtonsoft.Json;
using Solrovan.Events;
using Solrovan.Plugins;
using Solrovan.Sys;
using ViDiGoIntegrationBL.Config.Items;
using ViDiGoIntegrationBL.Logic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ViDiGoIntegrationBL.Tests
{
	// Plays the host's part: the settings in the host's store, the plug-in imported and subscribed, a ViDiGo server on loopback.
	public sealed class PluginHost : IDisposable
	{
		private readonly HttpListener _server = new HttpListener();
		private readonly BlockingCollection<string> _posts = new BlockingCollection<string>();

		public string TargetUri { get; }

		public ViDiGoPluginManager Manager { get; }

		public ViDiGoXPlayerSubscriber Subscriber { get; }

		public PluginHost(Action<ViDiGoPluginConfig> adjust_config = null)
		{
			// Port 0 lets the OS choose a free port. Stopping the finder frees that port for
			// HttpListener, whose prefix must end with "/".
			var port_finder = new TcpListener(IPAddress.Loopback, 0);
			port_finder.Start();
			TargetUri = $"http://127.0.0.1:{((IPEndPoint)port_finder.LocalEndpoint).Port}/";
			port_finder.Stop();
			_server.Prefixes.Add(TargetUri);
			_server.Start();
			// Queues each request body and closes the response, which answers 200. The loop ends
			// only through the exception GetContext throws once Dispose closes the server.
			Task.Run(() =>
			{
				while (true)
				{
					HttpListenerContext context = _server.GetContext();
					using (var reader = new StreamReader(context.Request.InputStream))
						_posts.Add(reader.ReadToEnd());
					context.Response.Close();
				}
			});

			// The config starts enabled and aimed at this server; adjust_config runs afterwards so
			// a test can override either value, e.g. TargetUri = null.
			var config = new ViDiGoPluginConfig {IsEnabled = true, TargetUri = TargetUri};
			adjust_config?.Invoke(config);
			// A fresh store keeps a previous test's settings out. The node key (config type,
			// "root") with value "config" is where the JSON is stored.
			SolrovanEnvironment.ConfigurationImpl = new SettingsStore();
			SolrovanEnvironment.ConfigurationImpl.GetSettingsNode(typeof(ViDiGoPluginConfig), "root").SetValue("config", JsonConvert.SerializeObject(config));

			// A new PluginManager starts with an empty shared-instance cache, so each host imports
			// its own ViDiGoPluginManager instead of reusing the last test's.
			SolrovanEnvironment.PluginManagerImpl = new PluginManager(typeof(ViDiGoPluginManager).Assembly);
			Manager = (ViDiGoPluginManager)SolrovanEnvironment.PluginManagerImpl.CompositeImport(typeof(IViDiGoPluginManager));
			Subscriber = new ViDiGoXPlayerSubscriber();
			Subscriber.Subscribe();
		}

		/// <summary>
		/// Wraps the ELEM fragments from Elem in a PLAYER_STATUS root, keeping their order.
		/// </summary>
		public static string Status(params string[] elems) => $"<PLAYER_STATUS>{string.Concat(elems)}</PLAYER_STATUS>";

		// One player item; id n names file Song{n}_(ABCD123{n}).mp3 that runs n * 61 s with a roll-in of n * 0.1 s.
		public static string Elem(int id, string status, int block_type = 0x10, string user_attribute = null) =>
			$"<ELEM><STATUS>{status}</STATUS><Block><FileName>block.xml</FileName><Type>{block_type}</Type></Block>" +
			$"<Elem><ID>{id}</ID><Freq>44100</Freq><Runtime>{id * 61000}</Runtime><FONO_INFO><FileName>/music/Song{id}_(ABCD123{id}).mp3</FileName>" +
			$"<RollIn>{id * 4410}</RollIn><FONO_STRING_INFO><Artist>Artist {id}</Artist><Name>Title {id}</Name><Category>Pop</Category></FONO_STRING_INFO></FONO_INFO>" +
			(user_attribute == null ? "" : $"<UserAttribs><ELEM><Name>ViDiGo</Name><Value>{user_attribute}</Value></ELEM></UserAttribs>") +
			"</Elem></ELEM>";

		/// <summary>
		/// The stub EventManager hands the event to subscribed end points on this thread, so the
		/// plug-in has it before Send returns.
		/// </summary>
		public void Send(string status_xml) => EventManager.Send("PLAYER_PLAYBACK_STATUS", "NOTIFY", status_xml);

		// The next body posted to the ViDiGo server, or null when none comes in time.
		public string NextPost(int timeout_ms = 10000) => _posts.TryTake(out string body, timeout_ms) ? body : null;

		/// <summary>
		/// The subscriber is disposed before the server closes.
		/// </summary>
		public void Dispose()
		{
			Subscriber.Dispose();
			_server.Close();
		}
	}

	/// <summary>
	/// Stores only "level: caption" and drops the stream name and text, so tests compare records
	/// such as "Error: ViDiGo error". Register is ignored.
	/// </summary>
	public class RecordingLog : IDebugLog
	{
		public List<string> Records { get; } = new List<string>();

		public void Register(string stream_name, string description, bool enabled)
		{
		}

		public void Write(string stream_name, string level, string caption, string text)
		{
			lock (Records)
				Records.Add($"{level}: {caption}");
		}
	}
}
