/*
 * Plugin settings that are stored as JSON. With opt-in serialization, only properties marked
 * JsonProperty are written, so LogFolderPath never reaches the stored string and is set by whoever
 * loads the config.
 */
using Newtonsoft.Json;

namespace ViDiGoIntegrationBL.Config.Items
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ViDiGoPluginConfig
	{
		[JsonProperty]
		public bool IsEnabled { get; set; }

		[JsonProperty]
		public string TargetUri { get; set; }

		[JsonProperty]
		public string BlackListAttribute { get; set; } = "ViDiGo";

		[JsonProperty]
		public string BlackListAttributeValue { get; set; } = "BlackList";

		[JsonProperty]
		public string NonTitleAttribute { get; set; } = "ViDiGo";

		[JsonProperty]
		public string NonTitleAttributeValue { get; set; } = "NonTitle";

		/// <summary>
		/// Bit mask of BlockType flags, built and split into checkboxes by SettingsViewModel.
		/// </summary>
		[JsonProperty]
		public int BlackListTypes { get; set; }

		// Not serialize to Json file
		public string LogFolderPath { get; set; }
	}
}
