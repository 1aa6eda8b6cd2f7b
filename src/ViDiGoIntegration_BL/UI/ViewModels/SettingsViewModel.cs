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
			Config = _configProvider.GetConfig();

			CommercialInBlackList = (Config.BlackListTypes & 0x1) != 0;
			NewsInBlackList = (Config.BlackListTypes & 0x2) != 0;
			BroadcastInBlackList = (Config.BlackListTypes & 0x4) != 0;
			MusicInBlackList = (Config.BlackListTypes & 0x10) != 0;
			UndefinedInBlackList = (Config.BlackListTypes & 0x40000000) != 0;
		}
		
		protected override bool CheckViewModel()
		{
			return true;
		}

		protected override bool ViewModelToModel()
		{
			Config.BlackListTypes = 0;
			if (CommercialInBlackList)
				Config.BlackListTypes |= 0x1;
			if (NewsInBlackList)
				Config.BlackListTypes |= 0x2;
			if (BroadcastInBlackList)
				Config.BlackListTypes |= 0x4;
			if (MusicInBlackList)
				Config.BlackListTypes |= 0x10;
			if (UndefinedInBlackList)
				Config.BlackListTypes |= 0x40000000;

			return _configProvider.SaveConfig(Config);
		}

		public override void Dispose()
		{
		}
	}
}
