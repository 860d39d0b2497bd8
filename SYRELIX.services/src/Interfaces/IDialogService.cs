/*
 * Contract for the dialogs that view models open. Message boxes take a button set and return the
 * button that was pressed. Save and open file dialogs take a filter, a title, and optionally a
 * file name, a default extension or multi-select. Windows are built from a view type and a
 * view-model type, and one form returns a typed result.
 */
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.infrastructure;

namespace SYRELIX.services.Interfaces
{
    public interface IDialogService
    {
        DialogMessageBoxResult ShowMessageBox(string message, string caption, DialogMessageBoxButton button);

        SaveFileDialogResult ShowSaveFileDialog(string filter, string title, int type = 0);
        SaveFileDialogResult ShowSaveFileDialog(string filter, string title, string fileName, int type = 0);
        /// <summary>
        /// Parameters here go filter, defaultExtension, title, fileName; the three-string overload
        /// goes filter, title, fileName. Both are all strings, so a wrong order still compiles.
        /// </summary>
        SaveFileDialogResult ShowSaveFileDialog(string filter, string defaultExtension, string title, string fileName, int type = 0);

        OpenFileDialogResult ShowOpenFileDialog(string filter, string title, int type = 0);
        OpenFileDialogResult ShowOpenFileDialog(string filter, string title, bool multiSelect, int type = 0);

        void ShowWindow<TView, TViewModel>(string title, bool setOwner = true, bool showInTaskbar = false)
                                           where TView : infrastructure.Interfaces.IView
                                           where TViewModel : ViewModelBase;

        TResult ShowWindow<TResult, TView, TViewModel>(string title, bool setOwner = true, bool showInTaskbar = false)
                                                       where TView : infrastructure.Interfaces.IView
                                                       where TViewModel : ViewModelBase;
    }
}
