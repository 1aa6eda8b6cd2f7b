/*
 * Edits the plugin config in a dialog and shows the BlackListTypes bit mask as one checkbox flag
 * per BlockType. The constructor loads the config from the provider and splits the mask into these
 * flags. ViewModelToModel rebuilds the mask from the flags and saves the whole Config through the
 * provider, returning the provider's result.
 */
using Solrovan.AirSchedule;
using WpfUtils.Windows.BaseViewModels.Dialogs;
using WpfUtils.Windows.Utils;
using ViDiGoIntegrationBL.Config;
using ViDiGoIntegrationBL.Config.Items;
using ViDiGoIntegrationBL.Properties;

namespace ViDiGoIntegrationBL.UI.ViewModels
{
	public class SettingsViewModel : BaseEditorDialogViewModel
	{
		private readonly IViDiGoConfigProvider _configProvider;

		public sealed override string WindowTitle { get; set; }

		public ViDiGoPluginConfig Config { get; set; }

		public bool CommercialInBlackList { get; set; }

		public bool NewsInBlackList { get; set; }

		public bool BroadcastInBlackList { get; set; }

		public bool MusicInBlackList { get; set; }

		public bool UndefinedInBlackList { get; set; }

		public SettingsViewModel(IViDiGoConfigProvider config_provider)
		{
			_configProvider = config_provider;
			WindowTitle = Resources.SettingWindowTitile;

			ModelToViewModel();
		}
		
		protected sealed override void ModelToViewModel()
		{
			// Loads a fresh copy from the provider each time, which replaces any unsaved edits
			// held in Config.
			Config = _configProvider.GetConfig();

			// Each flag tests one bit; for a mask of Commercial|Music, only CommercialInBlackList
			// and MusicInBlackList become true.
			CommercialInBlackList = (Config.BlackListTypes & (int)BlockType.Commercial) != 0;
			NewsInBlackList = (Config.BlackListTypes & (int)BlockType.News) != 0;
			BroadcastInBlackList = (Config.BlackListTypes & (int)BlockType.Broadcast) != 0;
			MusicInBlackList = (Config.BlackListTypes & (int)BlockType.Music) != 0;
			UndefinedInBlackList = (Config.BlackListTypes & (int)BlockType.Unknown) != 0;
		}
		
		protected override bool CheckViewModel()
		{
			// No validation: any input is accepted.
			return true;
		}

		protected override bool ViewModelToModel()
		{
			// Cleared before OR-ing, so unchecked boxes remove their bits; the other Config fields
			// are saved as they are bound.
			Config.BlackListTypes = 0;
			if (CommercialInBlackList)
				Config.BlackListTypes |= (int)BlockType.Commercial;
			if (NewsInBlackList)
				Config.BlackListTypes |= (int)BlockType.News;
			if (BroadcastInBlackList)
				Config.BlackListTypes |= (int)BlockType.Broadcast;
			if (MusicInBlackList)
				Config.BlackListTypes |= (int)BlockType.Music;
			if (UndefinedInBlackList)
				Config.BlackListTypes |= (int)BlockType.Unknown;

			return _configProvider.SaveConfig(Config);
		}

		public override void Dispose()
		{
		}
	}
}
