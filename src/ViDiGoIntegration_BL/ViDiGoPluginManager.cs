/*
 * Exported as a shared IViDiGoPluginManager. It registers the "ViDiGoIntegration" debug-log
 * channel, calls ApplicationHelper.CreateIfNotExist before any dialog can be shown, and creates
 * the settings-backed config provider. It then opens the settings dialog on request with that
 * provider and log.
 */
using Solrovan.Plugins;
using Solrovan.Sys;
using D23API;
using D23API.ViDiGo;
using D3.Core.Annotations;
using ViDiGoIntegrationBL.Config;
using ViDiGoIntegrationBL.Logic;
using ViDiGoIntegrationBL.UI;
using WpfUtils.Windows.Helpers;

namespace ViDiGoIntegrationBL
{
	[Exporting(typeof(IViDiGoPluginManager), CreationPolicy.Shared)]
	public class ViDiGoPluginManager : IViDiGoPluginManager
	{
		[NotNull]
		public D2LogStream DebugLog { get; }

		[NotNull]
		public IViDiGoConfigProvider ConfigProvider { get; }

		public ViDiGoPluginManager()
		{
			IDebugLog log_impl = Solrovan.D23Environment.DebugLogImpl;
			log_impl.Register("ViDiGoIntegration", string.Empty, true);
			DebugLog = new D2LogStream(log_impl, "ViDiGoIntegration");

			ApplicationHelper.CreateIfNotExist();
			
			ConfigProvider = new ViDiGoConfigProvider(DebugLog);
		}

		public void ShowConfigDialog(nint owner_window)
		{
			ViDiGoDialogManager.ShowSettingsWindow(owner_window, ConfigProvider, DebugLog);
		}
	}
}
