/*
 * Shows the plugin settings as a modal dialog for a SettingsViewModel that is built on the given
 * config provider. The private dialog manager maps that view model type to a factory for a new
 * SettingsView. Any exception raised while building or showing the dialog is written to the debug
 * log instead of reaching the host.
 */
using System;
using System.Collections.Generic;
using CommonUtils.Log.Helpers;
using D3.Core.Annotations;
using Solrovan.Sys;
using ViDiGoIntegrationBL.Config;
using ViDiGoIntegrationBL.UI.ViewModels;
using ViDiGoIntegrationBL.UI.Views;
using WpfUtils.ViewModels;
using WpfUtils.Windows.BaseViews;
using WpfUtils.Windows.BaseViews.Dialogs;
using WpfUtils.Windows.Utils;

namespace ViDiGoIntegrationBL.UI
{
	public static class ViDiGoDialogManager
	{
		private class DialogManager : BaseDialogManager
		{
			public override Dictionary<Type, DialogInfo> ViewInfoDictionary { get; } =
				new Dictionary<Type, DialogInfo>
				{
					{
						typeof(SettingsViewModel),
						new DialogInfo(DialogType.Modal, () => new SettingsView(), true, false)
					}
				};
		}

		/// <summary>
		/// Created on first use and shared by every later call.
		/// </summary>
		private static readonly Lazy<DialogManager> _instance = new Lazy<DialogManager>(() => new DialogManager());

		public static void ShowSettingsWindow(IntPtr owner_window, [NotNull] IViDiGoConfigProvider config_provider, [NotNull] D2LogStream debug_log)
		{
			try
			{
				var vm = new SettingsViewModel(config_provider);
				_instance.Value.ShowDialog(vm, owner_window);
			}
			catch (Exception ex)
			{
				debug_log.Error("ShowSettingsWindow fault", ExceptionExpander.Expand(ex));
			}
		}
	}
}
