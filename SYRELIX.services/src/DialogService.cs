/*
 * Wraps WPF message boxes, Win32 open and save dialogs, and modal hosted windows behind
 * IDialogService, returning the service's own result types. Message boxes run synchronously
 * through the application dispatcher. File dialogs pick their starting folder from an integer type
 * code. ShowWindowInternal resolves a presenter from the Unity container and shows its view in a
 * new modal Window. When that window closes, a WindowClosingEvent carrying the window title is
 * published through the event aggregator. The result-returning ShowWindow then reads a
 * DialogReturnValue property from the view model by reflection.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Unity;
using System.Reflection;
using Microsoft.Win32;
using Microsoft.Practices.Prism.Events;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using SYRELIX.services.Properties;

namespace SYRELIX.services
{
  /// <summary>
  /// This service is used to show different dialogs.
  /// </summary>
  public class DialogService : IDialogService
  {
    #region - Members -

    /// <summary>
    /// Used to resolve a presenter each time a window is shown, so the container's registration
    /// decides whether presenters are shared or new.
    /// </summary>
    private readonly IUnityContainer _unityContainer;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogfileViewerService _logfileViewerService;

    #endregion

    #region - Constructors -

    public DialogService(IUnityContainer unityContainer, 
                         IRegionViewService regionViewService,
                         IEventAggregator eventAggregator,
                         ILogfileViewerService logfileViewerService)
    {
      Watcher.AssertNotNull(() => unityContainer);
      Watcher.AssertNotNull(() => regionViewService);
      Watcher.AssertNotNull(() => eventAggregator);
      Watcher.AssertNotNull(() => logfileViewerService);

      _unityContainer = unityContainer;
      
      _eventAggregator = eventAggregator;

      _logfileViewerService = logfileViewerService;
    }

    #endregion

    #region - Implements IDialogService -

    public DialogMessageBoxResult ShowMessageBox(string message, string caption, DialogMessageBoxButton button)
    {
      // These defaults apply when an enum value is not covered by a case. An unmapped button value
      // shows a plain OK box, and an unmapped result value is reported as Cancel.
      var msgButton = MessageBoxButton.OK;
      var msgResult = DialogMessageBoxResult.Cancel;

      switch (button)
      {
        case DialogMessageBoxButton.Ok:
          msgButton = MessageBoxButton.OK;
          break;
        case DialogMessageBoxButton.OkCancel:
          msgButton = MessageBoxButton.OKCancel;
          break;
        case DialogMessageBoxButton.YesNoCancel:
          msgButton = MessageBoxButton.YesNoCancel;
          break;
        case DialogMessageBoxButton.YesNo:
          msgButton = MessageBoxButton.YesNo;
          break;
      }

      MessageBoxResult result = MessageBoxResult.None;
      // Invoke blocks until the box is closed, so result is assigned before the mapping below
      // reads it. This lets the method be called from a non-UI thread, but it requires
      // Application.Current to be set.
      Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
        (Action)(() => result = MessageBox.Show(message, caption, msgButton)));

      switch (result)
      {
        case MessageBoxResult.None:
          msgResult = DialogMessageBoxResult.None;
          break;
        case MessageBoxResult.OK:
          msgResult = DialogMessageBoxResult.Ok;
          break;
        case MessageBoxResult.Cancel:
          msgResult = DialogMessageBoxResult.Cancel;
          break;
        case MessageBoxResult.Yes:
          msgResult = DialogMessageBoxResult.Yes;
          break;
        case MessageBoxResult.No:
          msgResult = DialogMessageBoxResult.No;
          break;
      }

      return msgResult;
    }

    /// <param name="type">
    ///   0: no especial init
    ///   1: Profile dialog
    ///   2: Memory dump dialog
    ///   3: Open logfile
    ///   4: Special folder
    /// </param>
    public SaveFileDialogResult ShowSaveFileDialog(string filter, string title, int type = 0)
    {
      // Delegates with an empty file name so the dialog starts without a preset name.
      return ShowSaveFileDialog(filter, title, string.Empty, type);
    }

    /// <param name="type">
    ///   0: no especial init
    ///   1: Profile dialog
    ///   2: Memory dump dialog
    ///   3: Open logfile
    ///   4: Special folder
    /// </param>
    public SaveFileDialogResult ShowSaveFileDialog(string filter, string title, string fileName, int type = 0)
    {
      var dialog = new SaveFileDialog
      {
        Filter = filter,
        Title = title,
        FileName = fileName
      };

      // Type codes: 1 is the profiles folder, 2 the memory dumps folder, 3 the log folder, 4 the
      // user's Documents folder. Any other value leaves InitialDirectory unset and the dialog
      // picks its own start. Path.GetFullPath resolves a relative setting against the current
      // working directory, so a setting such as "Profiles" becomes that directory plus
      // "\Profiles".
      if (type == 1)
      {
        dialog.InitialDirectory = Path.GetFullPath(Settings.Default.ProfilesFolder);
      }
      else if (type == 2)
      {
        dialog.InitialDirectory = Path.GetFullPath(Settings.Default.MemoryDumpsFolder);
      }
      else if (type == 3)
      {
        dialog.InitialDirectory = Path.GetFullPath(_logfileViewerService.LogfileFolder);
      }
      else if (type == 4)
      {
        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }

      // ShowDialog returns a nullable bool that is true only when the user confirmed. On cancel,
      // FileName still holds whatever was preset.
      var result = dialog.ShowDialog();

      return new SaveFileDialogResult
      {
        FileName = dialog.FileName,
        Result = result
      };
    }

    /// <summary>
    /// The argument order differs from the overload above: the second string here is the default
    /// extension, not the title. AddExtension appends DefaultExt when the typed name has no
    /// extension.
    /// </summary>
    public SaveFileDialogResult ShowSaveFileDialog(string filter, string defaultExtension, string title, string fileName, int type = 0)
    {
      var dialog = new SaveFileDialog
      {
        Filter = filter,
        Title = title,
        FileName = fileName,
        DefaultExt = defaultExtension,
        AddExtension = true
      };

      if (type == 1)
      {
        dialog.InitialDirectory = Path.GetFullPath(Settings.Default.ProfilesFolder);
      }
      else if (type == 2)
      {
        dialog.InitialDirectory = Path.GetFullPath(Settings.Default.MemoryDumpsFolder);
      }
      else if (type == 3)
      {
        // Unlike the other dialogs, type 3 here builds the log path directly from ApplicationData
        // instead of reading _logfileViewerService.LogfileFolder. The two agree only while
        // LogfileFolder keeps its default value.
        dialog.InitialDirectory = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Elmerex\\IPS2550\\Logs\\");
      }
      else if (type == 4)
      {
        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }

      var result = dialog.ShowDialog();

      return new SaveFileDialogResult
      {
        FileName = dialog.FileName,
        Result = result
      };
    }
    
    public OpenFileDialogResult ShowOpenFileDialog(string filter, string title, int type = 0)
    {
      // Delegates with single selection.
      return ShowOpenFileDialog(filter, title, false, type);
    }

    public OpenFileDialogResult ShowOpenFileDialog(string filter, string title, bool multiSelect, int type = 0)
    {
      var dialog = new OpenFileDialog
      {
        Filter = filter,
        Title = title,
        Multiselect = multiSelect
      };

      // The type codes match the save dialog, plus 5 for the firmware folder, which only this
      // dialog supports.
      if (type == 1)
      {
        dialog.InitialDirectory = Path.GetFullPath(Settings.Default.ProfilesFolder);
      }
      else if (type == 2)
      {
        dialog.InitialDirectory = Path.GetFullPath(Settings.Default.MemoryDumpsFolder);
      }
      else if (type == 3)
      {
        dialog.InitialDirectory = Path.GetFullPath(_logfileViewerService.LogfileFolder);
      }
      else if (type == 4)
      {
        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }
      else if (type == 5)
      {
        dialog.InitialDirectory = Path.GetFullPath(Settings.Default.FirmwareFolder);
      }

      var result = dialog.ShowDialog();

      // FileNames holds every selected path; with multiselect off it has at most one entry, the
      // same as FileName.
      return new OpenFileDialogResult
      {
        Result = result,
        FileName = dialog.FileName,
        FileNames = dialog.FileNames
      };
    }

    /// <summary>
    /// Each call resolves a new presenter from the container and wraps its view in a fixed-size
    /// window sized to its content. The window is owned by the main window only when setOwner is
    /// true, and the method returns the presenter once the modal window has closed.
    /// </summary>
    private IPresenter<TView, TViewModel> ShowWindowInternal<TView, TViewModel>(string title, bool setOwner, bool showInTaskbar) where TView : IView where TViewModel : ViewModelBase
    {
      var presenter = _unityContainer.Resolve<IPresenter<TView, TViewModel>>();

      var window = new Window
      {
        Content = presenter.View,
        SizeToContent = SizeToContent.WidthAndHeight,
        Owner = setOwner ? Application.Current.MainWindow : null,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        ShowInTaskbar = showInTaskbar,
        Title = title,
        ResizeMode = ResizeMode.NoResize,
        Icon = new BitmapImage(new Uri("pack://application:,,,/idt.ico", UriKind.RelativeOrAbsolute))
      };

      // Subscribed per window and removed in WindowClosing, so each window publishes its closing
      // event once.
      window.Closing += WindowClosing;

      // Blocks until the window closes, so the returned presenter's view model holds its final
      // state.
      window.ShowDialog();

      return presenter;
    }
    
    private void WindowClosing(object sender, CancelEventArgs e)
    {
      // Subscribers identify the window only by its title, so two windows with the same title look
      // alike to them. Because the handler detaches itself, a second Closing on the same window
      // after a cancelled close publishes nothing.
      _eventAggregator.GetEvent<WindowClosingEvent>().Publish(((Window)sender).Title);

      ((Window)sender).Closing -= WindowClosing;
    }

    public void ShowWindow<TView, TViewModel>(string title, bool setOwner = true, bool showInTaskbar = false) where TView : IView
                                                                                                             where TViewModel : ViewModelBase
    {
      // The presenter is discarded; use the TResult overload to read a value back.
      ShowWindowInternal<TView, TViewModel>(title, setOwner, showInTaskbar);
    }

    public TResult ShowWindow<TResult, TView, TViewModel>(string title, bool setOwner = true, bool showInTaskbar = false) where TView : IView
                                                                                                                           where TViewModel : ViewModelBase
    {
      var presenter = ShowWindowInternal<TView, TViewModel>(title, setOwner, showInTaskbar);

      // Looked up by name on the view model's runtime type, so the property does not need to
      // appear on ViewModelBase.
      var property = presenter.ViewModel.GetType().GetProperty("DialogReturnValue");
      if (property != null)
      {
        var value = property.GetValue(presenter.ViewModel, null);
        // The is test is false for null and for any other type, so either case falls through to
        // default(TResult), for example 0 for int or null for a class.
        if (value is TResult)
          return (TResult)value;
      }

      return default(TResult);
    }

    #endregion

  }
}
