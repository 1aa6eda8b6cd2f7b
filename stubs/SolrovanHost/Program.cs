// Stand-in for the Solrovan host: loads the plug-in, sends it player status events from files, or opens its settings dialog.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using D23API.ViDiGo;
using Solrovan.Events;
using Solrovan.Plugins;
using Solrovan.Sys;
using ViDiGoIntegrationBL;
using ViDiGoIntegrationBL.Config.Items;
using ViDiGoIntegrationBL.Logic;

namespace SolrovanHost
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: SolrovanHost.exe SETTINGS.json STATUS.xml...\n       SolrovanHost.exe SETTINGS.json --settings");
				return 2;
			}

			SolrovanEnvironment.ConfigurationImpl.GetSettingsNode(typeof(ViDiGoPluginConfig), "root").SetValue("config", File.ReadAllText(args[0]));
			SolrovanEnvironment.PluginManagerImpl = new PluginManager(typeof(ViDiGoPluginManager).Assembly);
			var manager = (IViDiGoPluginManager)SolrovanEnvironment.PluginManagerImpl.CompositeImport(typeof(IViDiGoPluginManager));

			if (args[1] == "--settings")
			{
				manager.ShowConfigDialog(IntPtr.Zero);
				return 0;
			}

			using (var subscriber = new ViDiGoXPlayerSubscriber())
			{
				subscriber.Subscribe();
				foreach (string status_file in args.Skip(1))
				{
					Console.WriteLine($"Host: sending PLAYER_PLAYBACK_STATUS from {status_file}");
					EventManager.Send("PLAYER_PLAYBACK_STATUS", "NOTIFY", File.ReadAllText(status_file));
					// The plug-in posts after the item's start-play delay, which is under 10 s.
					Thread.Sleep(TimeSpan.FromSeconds(11));
				}
			}
			return 0;
		}
	}
}
