// Stand-in for WpfUtils, the maker's WPF toolkit: base view, dialog manager and editor dialog view model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WpfUtils.ViewModels;
using WpfUtils.Windows.BaseViewModels.Dialogs;
using WpfUtils.Windows.BaseViews;
using WpfUtils.Windows.BaseViews.Dialogs;

namespace WpfUtils.Windows.BaseViews
{
	public class BaseView : Window
	{
	}
}

namespace WpfUtils.ViewModels
{
	public enum DialogType
	{
		Modal
	}
}

namespace WpfUtils.Windows.BaseViews.Dialogs
{
	public class DialogInfo
	{
		public Func<BaseView> CreateView { get; }

		public bool DisposeViewModelOnClose { get; }

		public bool ShowInTaskbar { get; }

		public DialogInfo(DialogType type, Func<BaseView> create_view, bool dispose_view_model_on_close, bool show_in_taskbar)
		{
			CreateView = create_view;
			DisposeViewModelOnClose = dispose_view_model_on_close;
			ShowInTaskbar = show_in_taskbar;
		}
	}
}

namespace WpfUtils.Windows.Utils
{
	public abstract class BaseDialogManager
	{
		public abstract Dictionary<Type, DialogInfo> ViewInfoDictionary { get; }

		// Only DialogType.Modal exists here: the view is shown modally over the owner window.
		public bool? ShowDialog(BaseEditorDialogViewModel view_model, IntPtr owner_window)
		{
			DialogInfo info = ViewInfoDictionary[view_model.GetType()];
			BaseView view = info.CreateView();
			view.DataContext = view_model;
			view.ShowInTaskbar = info.ShowInTaskbar;
			new WindowInteropHelper(view).Owner = owner_window;
			view_model.CloseRequested += result => view.DialogResult = result;
			try
			{
				return view.ShowDialog();
			}
			finally
			{
				if (info.DisposeViewModelOnClose)
					view_model.Dispose();
			}
		}
	}
}

namespace WpfUtils.Windows.BaseViewModels.Dialogs
{
	// Names no WPF type, so that view models built on it load where WPF is absent.
	public abstract class BaseEditorDialogViewModel : IDisposable
	{
		public abstract string WindowTitle { get; set; }

		public ICommand OkCommand { get; }

		public ICommand CancelCommand { get; }

		public event Action<bool> CloseRequested;

		protected BaseEditorDialogViewModel()
		{
			OkCommand = new Command(() =>
			{
				if (CheckViewModel() && ViewModelToModel())
					CloseRequested?.Invoke(true);
			});
			CancelCommand = new Command(() => CloseRequested?.Invoke(false));
		}

		protected abstract void ModelToViewModel();

		protected abstract bool CheckViewModel();

		protected abstract bool ViewModelToModel();

		public abstract void Dispose();

		private class Command : ICommand
		{
			private readonly Action _execute;

			public Command(Action execute)
			{
				_execute = execute;
			}

			public event EventHandler CanExecuteChanged
			{
				add { }
				remove { }
			}

			public bool CanExecute(object parameter) => true;

			public void Execute(object parameter) => _execute();
		}
	}
}

namespace WpfUtils.Windows.Helpers
{
	public static class WindowExtensions
	{
		public static void CloseWindowByEscape(this Window window)
		{
			window.KeyDown += (s, e) =>
			{
				if (e.Key == Key.Escape)
					window.Close();
			};
		}
	}

	public static class ApplicationHelper
	{
		public static void CreateIfNotExist()
		{
			try
			{
				CreateApplication();
			}
			catch (FileNotFoundException)
			{
				// WPF is absent (Mono): there is no Application to create.
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void CreateApplication()
		{
			if (Application.Current == null)
				new Application {ShutdownMode = ShutdownMode.OnExplicitShutdown};
		}
	}
}
