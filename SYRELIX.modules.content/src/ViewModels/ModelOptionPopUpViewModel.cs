/*
 * Holds three bindable command slots named after device numbers 2551, 2550 and 2200. Each property
 * only stores the command assigned to it and raises a change notification, so a bound control
 * picks up a replacement. The commands' behaviour comes entirely from whoever assigns them.
 */
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using SYRELIX.infrastructure;
using CommonServiceLocator;
using System.Windows;

namespace SYRELIX.modules.content.ViewModels
{
    public class ModelOptionPopUpViewModel : ViewModelBase
    {
        #region Properties
        private ICommand _saveDevice2551Command;
        /// <summary>
        /// Stays null until assigned; nothing in this class sets it.
        /// </summary>
        public ICommand SaveDevice2551Command
        {
            get => _saveDevice2551Command;
            set 
            { 
                _saveDevice2551Command = value; 
                RaisePropertyChanged(() => SaveDevice2551Command); 
            }
        }

        private ICommand _saveDevice2550Command;
        public ICommand SaveDevice2550Command
        {
            get => _saveDevice2550Command;
            set 
            { 
                _saveDevice2550Command = value; 
                RaisePropertyChanged(() => SaveDevice2550Command); 
            }
        }

        private ICommand _saveDevice2200Command;
        public ICommand SaveDevice2200Command
        {
            get => _saveDevice2200Command;
            set 
            { 
                _saveDevice2200Command = value;
                RaisePropertyChanged(() => SaveDevice2200Command); 
            }
        }
        #endregion Properties

    }
}
