/*
 * Checks ViDiGoConfigProvider and SettingsViewModel. Saving is expected to raise ConfigChanged,
 * read back field for field, and fill LogFolderPath with "ViDiGo_LOG". A plug-in that is already
 * running must obey the saved config. Missing settings give defaults without logging, while
 * unreadable JSON gives defaults plus one logged error. Each BlackListTypes bit maps to one
 * view-model flag, and OK writes it back. The assembly must embed the compiled settings view.
 */
using System;
using System.Collections;
using System.Linq;
using System.Resources;
using Newtonsoft.Json;
using Solrovan.Sys;
using ViDiGoIntegrationBL.Config;
using ViDiGoIntegrationBL.Config.Items;
using ViDiGoIntegrationBL.UI.ViewModels;
using Xunit;
using static ViDiGoIntegrationBL.Tests.PluginHost;

namespace ViDiGoIntegrationBL.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SavedConfigIsReadBackAndTheRunningPluginFollowsIt()
		{
			using (var host = new PluginHost())
			{
				host.Send(Status(Elem(1, "playing"), Elem(2, "")));
				Assert.NotNull(host.NextPost());

				bool changed = false;
				host.Manager.ConfigProvider.ConfigChanged += (s, a) => changed = true;
				// The saved config is disabled, so the absence of a post after the next status
				// shows that the running plug-in picks up the change.
				var saved = new ViDiGoPluginConfig {IsEnabled = false, TargetUri = host.TargetUri, BlackListAttribute = "Mark", BlackListTypes = 0x4};
				Assert.True(host.Manager.ConfigProvider.SaveConfig(saved));

				Assert.True(changed);
				ViDiGoPluginConfig read = host.Manager.ConfigProvider.GetConfig();
				Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(read));
				// LogFolderPath was not set in the saved config, yet "ViDiGo_LOG" is expected,
				// which is the folder LogTests reads.
				Assert.Equal("ViDiGo_LOG", read.LogFolderPath);

				host.Send(Status(Elem(1, "played"), Elem(2, "playing")));
				Assert.Null(host.NextPost(1000));
			}
		}

		[Fact]
		public void MissingOrUnreadableSettingsGiveTheDefaults()
		{
			var log = new RecordingLog();
			// The provider is created before the store is replaced, so the test relies on
			// GetConfig reading whichever store is current at call time.
			var provider = new ViDiGoConfigProvider(new D2LogStream(log, "test"));
			SolrovanEnvironment.ConfigurationImpl = new SettingsStore();
			string defaults = JsonConvert.SerializeObject(new ViDiGoPluginConfig());

			Assert.Equal(defaults, JsonConvert.SerializeObject(provider.GetConfig()));
			Assert.Empty(log.Records);

			// Truncated JSON that cannot be parsed.
			SolrovanEnvironment.ConfigurationImpl.GetSettingsNode(typeof(ViDiGoPluginConfig), "root").SetValue("config", "{IsEnabled: tru");
			Assert.Equal(defaults, JsonConvert.SerializeObject(provider.GetConfig()));
			Assert.Equal(new[] {"Error: Failed to read ViDiGo settings"}, log.Records);
		}

		[Fact]
		public void SettingsDialogShowsAndStoresTheBlackListBits()
		{
			var provider = new ViDiGoConfigProvider(new D2LogStream(new RecordingLog(), "test"));
			SolrovanEnvironment.ConfigurationImpl = new SettingsStore();
			// The flag values of BlockType, in order: Commercial, News, Broadcast, Music and
			// Unknown.
			foreach (int bit in new[] {0x1, 0x2, 0x4, 0x10, 0x40000000})
			{
				provider.SaveConfig(new ViDiGoPluginConfig {BlackListTypes = bit});
				var vm = new SettingsViewModel(provider);
				Assert.Equal("ViDiGo settings", vm.WindowTitle);
				Assert.Equal(new[] {bit == 0x1, bit == 0x2, bit == 0x4, bit == 0x10, bit == 0x40000000},
					new[] {vm.CommercialInBlackList, vm.NewsInBlackList, vm.BroadcastInBlackList, vm.MusicInBlackList, vm.UndefinedInBlackList});

				// The stored config is reset after the view model has loaded. This makes the check
				// at 941 pass only if OK writes the view model's flags, not the earlier stored
				// value.
				provider.SaveConfig(new ViDiGoPluginConfig());
				vm.OkCommand.Execute(null);
				Assert.Equal(bit, provider.GetConfig().BlackListTypes);
			}
		}

		[Fact]
		public void AssemblyHoldsTheSettingsViewBaml()
		{
			var assembly = typeof(SettingsViewModel).Assembly;
			// A WPF build compiles XAML to BAML and stores it, under lowercase paths, in the
			// resource "<assembly name>.g.resources".
			using (var reader = new ResourceReader(assembly.GetManifestResourceStream("ViDiGoIntegrationBL.g.resources")))
				Assert.Contains("ui/views/settingsview.baml", reader.Cast<DictionaryEntry>().Select(x => (string)x.Key));
		}
	}
}
