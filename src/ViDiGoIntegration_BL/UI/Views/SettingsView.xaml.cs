using WpfUtils.Windows.BaseViews;
using WpfUtils.Windows.Helpers;

namespace ViDiGoIntegrationBL.UI.Views
{
	/// <summary>
	/// Логика взаимодействия для SettingsView.xaml
	/// </summary>
	public class SettingsView : BaseView, System.Windows.Markup.IComponentConnector
	{
		private bool _contentLoaded;

		public SettingsView()
		{
			InitializeComponent();

			this.CloseWindowByEscape();
		}

		/// <summary>
		/// Пример ссылки : ViDiGoIntegrationBL;component/ui/views/settingsview.xaml
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}

			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/ViDiGoIntegrationBL;component/ui/views/settingsview.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			_contentLoaded = true;
		}
	}
}
