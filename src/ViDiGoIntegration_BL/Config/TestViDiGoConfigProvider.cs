/*
 * Supplies a fixed, enabled config that points at a local test endpoint, and reports every save as
 * successful without storing it or raising ConfigChanged.
 */
using System;
using ViDiGoIntegrationBL.Config.Items;

namespace ViDiGoIntegrationBL.Config
{
	public class TestViDiGoConfigProvider : IViDiGoConfigProvider
	{
		public event EventHandler ConfigChanged;

		public ViDiGoPluginConfig GetConfig()
		{
			return new ViDiGoPluginConfig
			{
				IsEnabled = true,
				TargetUri = "http://localhost:51963/api/test",
				LogFolderPath = ViDiGoConfigProvider.LOG_FOLDER_PATH
			};
		}

		public bool SaveConfig(ViDiGoPluginConfig config)
		{
			return true;
		}
	}
}
