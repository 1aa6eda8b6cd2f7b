/*
 * Contract for reading and saving the plugin configuration, with a notification event for
 * configuration changes.
 */
using System;
using ViDiGoIntegrationBL.Config.Items;

namespace ViDiGoIntegrationBL.Config
{
	public interface IViDiGoConfigProvider
	{
		event EventHandler ConfigChanged;

		ViDiGoPluginConfig GetConfig();

		bool SaveConfig(ViDiGoPluginConfig config);
  }
}
