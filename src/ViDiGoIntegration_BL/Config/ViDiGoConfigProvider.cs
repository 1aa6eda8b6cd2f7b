/*
 * Loads and stores the plugin config as one JSON string under the "config" value of the settings
 * node for ViDiGoPluginConfig. Reading never throws: a missing node, an empty string or a parse
 * error leads to a default config, and errors are logged with the raw string. A successful save
 * raises ConfigChanged, which ViDiGoPluginBrain uses to reload.
 */
using System;
using Solrovan;
using Solrovan.Sys;
using Newtonsoft.Json;
using NetHelpers;
using D3.Core.Annotations;
using ViDiGoIntegrationBL.Config.Items;

namespace ViDiGoIntegrationBL.Config
{
	public class ViDiGoConfigProvider : IViDiGoConfigProvider
	{
		[NotNull]
		private readonly D2LogStream _debugLog;

		public const string LOG_FOLDER_PATH = "ViDiGo_LOG";

		public event EventHandler ConfigChanged;

		public ViDiGoConfigProvider([NotNull] D2LogStream debug_log)
		{
			_debugLog = debug_log;
		}


		public ViDiGoPluginConfig GetConfig()
		{
			ViDiGoPluginConfig GetFromSettings()
			{
				string config_str = string.Empty;
				try
				{
					IValueContainer settings =
						SolrovanEnvironment.ConfigurationImpl?.GetSettingsNode(typeof(ViDiGoPluginConfig), "root");
					
					config_str = settings?.GetValue("config") as string;
					
					if (string.IsNullOrEmpty(config_str))
						return null;

					ViDiGoPluginConfig res = JsonConvert.DeserializeObject<ViDiGoPluginConfig>(config_str);
					// LogFolderPath is not serialized, so it has to be set again after every
					// deserialization.
					res.LogFolderPath = LOG_FOLDER_PATH;
					return res;
				}
				catch (Exception e)
				{
					_debugLog.Error("Failed to read ViDiGo settings", $"{config_str}\r\n{ExceptionExpander.Expand(e)}");
					return null;
				}
			}

			// Callers always get a non-null config; the default one has IsEnabled false, which
			// keeps notifications off.
			return GetFromSettings() ?? new ViDiGoPluginConfig();
		}

		public bool SaveConfig(ViDiGoPluginConfig config)
		{
			try
			{
				string config_str = JsonConvert.SerializeObject(config);
				IValueContainer settings = SolrovanEnvironment.ConfigurationImpl.GetSettingsNode(typeof(ViDiGoPluginConfig), "root");
				if (settings == null)
					return false;

				settings.SetValue("config", config_str);

				// Raised only after SetValue returns without throwing, so handlers that call
				// GetConfig read the new settings.
				ConfigChanged?.Invoke(this, EventArgs.Empty);
				return true;
			}
			catch(Exception e)
			{
				_debugLog.Error("Failed to store ViDiGo settings", ExceptionExpander.Expand(e));
				return false;
			}
		}

	}
}
