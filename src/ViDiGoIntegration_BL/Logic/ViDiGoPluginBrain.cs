/*
 * Turns player-state events into JSON notifications posted to the configured ViDiGo URI.
 * OnPlayerStateChanged drops an event whose XML repeats the last one and parses the ELEM children
 * into PlayerElements. It then picks the first newly playing item that is not black-listed, plus
 * the next item that is neither playing nor black-listed, and posts both after the first item's
 * start delay. Config comes from the provider at construction and again on each ConfigChanged; the
 * playing items of the previous event are remembered so the same item is not reported twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CommonUtils.Extensions.Xml;
using D23API.ViDiGo;
using D3.Core.Annotations;
using Solrovan.Events;
using Solrovan.Sys;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ViDiGoIntegrationBL.Config;
using ViDiGoIntegrationBL.Config.Items;
using ViDiGoIntegrationBL.Logic.Items;
using ViDiGoIntegrationBL.Utils;

namespace ViDiGoIntegrationBL.Logic
{
	public class ViDiGoPluginBrain:IDisposable
	{
		#region Properties

		/// <summary>
		/// True only when the config is enabled and has a non-blank target URI; false while no
		/// config is loaded.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				if (!(_config?.IsEnabled ?? false))
					return false;

				return !string.IsNullOrWhiteSpace(_config?.TargetUri);
			}
		}

		[NotNull]
		public IViDiGoConfigProvider ConfigProvider { get; }

		[NotNull]
		public D2LogStream DebugLog { get; }

		[NotNull]
		public ViDiGoLogManager ViDiGoLog { get; }

		#endregion

		/// <summary>
		/// XML of the last handled event; an identical event is ignored.
		/// </summary>
		private string _incomeData = string.Empty;
		private volatile ViDiGoPluginConfig _config = null;
		/// <summary>
		/// Items that were playing in the previous event, compared with IsSameAs to find items that
		/// just started.
		/// </summary>
		private List<PlayerElement> _lastPlayingItems = new List<PlayerElement>();
		/// <summary>
		/// Last black-listed item that was met, so consecutive events log the same black-listed
		/// item only once.
		/// </summary>
		private PlayerElement _lastBlackListItem;

		
		public ViDiGoPluginBrain([NotNull] IViDiGoConfigProvider config_provider, [NotNull] D2LogStream debug_log)
		{
			ConfigProvider = config_provider;
			DebugLog = debug_log;

			_config = ConfigProvider.GetConfig();
			ViDiGoLog = new ViDiGoLogManager(DebugLog);
			// _config already holds this config here, so ApplyConfig logs no start/stop change;
			// the constructor logs the start itself below.
			ApplyConfig(_config);

			// Re-reads the config from the provider instead of relying on event arguments.
			config_provider.ConfigChanged += (s, a) =>
			{
				ApplyConfig(ConfigProvider.GetConfig());
			};

			if (_config?.IsEnabled ?? false)
				ViDiGoLog.AddMessage("ViDiGo notification started");
		}

		public void ApplyConfig([CanBeNull] ViDiGoPluginConfig config)
		{
			if (config == null)
				return;

			ViDiGoLog.Init(config.LogFolderPath);

			if (config.IsEnabled && string.IsNullOrWhiteSpace(config.TargetUri))
				ViDiGoLog.AddError("ViDiGo setting error - Target URI is not set");

			// Logs only when the enabled flag flips; a null previous config counts as a change.
			if (_config?.IsEnabled != config.IsEnabled)
				ViDiGoLog.AddMessage(config.IsEnabled ? "ViDiGo notification started by config changes" : "ViDiGo notification stopped by config changes");
				
			_config = config;
		}

		public void OnPlayerStateChanged(IEvent incoming)
		{
			if (!IsEnabled) return;

			string xmlString = incoming.SaveToXmlStr();
			if (_incomeData.Equals(xmlString))
				return;
			_incomeData = xmlString;

			XDocument incomeData = XDocument.Parse(_incomeData);

			ViDiGoLog.AddMessage("Notification about player state changed");

			// Reads the volatile field once, so the rest of this call and the posting task use one
			// consistent config even if ApplyConfig swaps it meanwhile.
			ViDiGoPluginConfig config = _config;
			if (config == null || !config.IsEnabled || string.IsNullOrEmpty(config.TargetUri)) 
				return;

			List<PlayerElement> playerElements = ParsePlayerElements(incomeData, config);
			List<PlayerElement> found_elements = FindNowAndNextPlayingItems(playerElements);
			if (found_elements == null || found_elements.Count == 0)
				return;

			string content = CreateMessage(found_elements);

			// Runs without being awaited, so the event handler returns at once; StartPlayDelay is
			// taken in milliseconds.
			Task.Run(async () =>
			{
				if (found_elements[0].StartPlayDelay != 0)
					await Task.Delay(TimeSpan.FromMilliseconds(found_elements[0].StartPlayDelay));

				await PostMessageAsync(config.TargetUri, content);
			});
		}

		private List<PlayerElement> ParsePlayerElements(XDocument incomeData, ViDiGoPluginConfig config)
		{
			if (incomeData == null)
				return new List<PlayerElement>();

			long event_local_time = 0;
			// EventLocalTime is optional and is 0 when absent; it is passed to every
			// PlayerElement.Build.
			XElement eventLocalTimeNode = incomeData.Root?.Elements("EventLocalTime").FirstOrDefault();
			if (eventLocalTimeNode != null)
				event_local_time = eventLocalTimeNode.ToLong(0);
				
			// Build may return null for an element, and such elements are dropped.
			return incomeData.Root?.Elements("ELEM")
				.Select(x => PlayerElement.Build(x, config, event_local_time, DebugLog))
				.Where((x) => x != null)
				.ToList();
		}

		private List<PlayerElement> FindNowAndNextPlayingItems(IList<PlayerElement> elems)
		{
			PlayerElement foundElement = FindNewCurrentPlayingItem(elems);
			if (foundElement == null)
				return null;

			// Starts at the found item, skips it and the playing items after it, then the
			// black-listed ones. Example: [A playing (found), B playing, C black-listed, D] gives
			// D. When nothing is left, only the current item is sent.
			PlayerElement next = elems
				.Skip(elems.IndexOf(foundElement))
				.SkipWhile(x => x.IsPlaying)
				.SkipWhile(x => x.InBlackList)
				.Take(1)
				.FirstOrDefault();

			var result = new List<PlayerElement>(2) {foundElement};
			if (next != null)
				result.Add(next);
			return result;
		}

		private PlayerElement FindNewCurrentPlayingItem(ICollection<PlayerElement> elems)
		{
			// An empty player clears the history, so every item is new again on the next event.
			if (elems.Count == 0)
			{
				ViDiGoLog.AddMessage("Player has no loaded items");
				_lastPlayingItems = new List<PlayerElement>();
				return null;
			}


			List<PlayerElement> playingElements = elems
				.Where(x => x.IsPlaying)
				.ToList();

			// Playing now but not in the previous event; e.g. last [A], now [A, B] gives [B].
			List<PlayerElement> newPlaying = playingElements
				.Where(x=>_lastPlayingItems.Any(y => y.IsSameAs(x)) == false)
				.ToList();
			// History is updated before filtering, so a black-listed new item is also treated as
			// known on the next event.
			_lastPlayingItems = playingElements;

			if (newPlaying.Count == 0)
			{
				ViDiGoLog.AddMessage("Player has no new playing items");
				return null;
			}

			PlayerElement result = null;
			// Checks items in player order: black-listed items before the first allowed one are
			// only logged, and the first allowed item wins.
			foreach (PlayerElement elem in newPlaying)
			{
				if (elem.InBlackList)
				{
					if (!elem.IsSameAs(_lastBlackListItem))
						ViDiGoLog.AddMessage($"Black-list item found \"{elem.Name}\"");
					_lastBlackListItem = elem;
				}
				else
				{
					result = elem;
					ViDiGoLog.AddMessage($"White-list {(elem.NonTitle ? "NonTitle " : "")}item found \"{elem.Name}\"");
					break;
				}
			}

			if (result == null)
			{
				ViDiGoLog.AddMessage("Player has no new playing items");
			}

			return result;
		}

		/// <summary>
		/// Builds {"BroadcastItem": [...]} with one ToJObject entry per item, the current item
		/// first.
		/// </summary>
		private static string CreateMessage([NotNull] IEnumerable<PlayerElement> items)
		{
			JArray playerItems = new JArray();
			foreach (var item in items)
			{
				playerItems.Add(item.ToJObject());
			}

			var message_json = new JObject();
			message_json.Add("BroadcastItem", playerItems);

			return message_json.ToString(Formatting.Indented);
		}

		/// <summary>
		/// Logs every failure instead of throwing, because it runs in a task nobody awaits; the
		/// response is only logged, whatever its status.
		/// </summary>
		private async Task PostMessageAsync(string uri, string message)
		{
			try
			{
				ViDiGoLog.AddMessage($"Post to server:\r\n{message}");

				using (HttpClient client = new HttpClient())
				{
					var content = new StringContent(message, Encoding.UTF8, "application/json");
					var result = await client.PostAsync(uri, content);
					ViDiGoLog.AddMessage($"Server response:\r\n{result}");
				}
			}
			catch (Exception e)
			{
				// The full message and exception go to the ViDiGo file log, and only a short line
				// goes to the debug log.
				ViDiGoLog.AddCustomMessage(true, $"{message} \r\n Error when post to server \"{uri}\"\r\n{e}", $"Failed to post message to ViDiGo server \"{uri}\"");
			}
		}

		/// <summary>
		/// Cancels pending log-file writing in the log manager.
		/// </summary>
		public void Dispose()
		{
			ViDiGoLog?.Dispose();
		}
	}
}
