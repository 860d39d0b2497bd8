/*
 * Holds the bindable status bar state: device name, mode, a status message, a progress value with
 * its derived visibility text, RAM and NVM consistency and read flags, an authorized-mode flag and
 * the assembly version. Every settable property stores its value and raises a change notification
 * through ViewModelBase. Only ProgressPercent also updates another property.
 */
using SYRELIX.infrastructure;
using System.Reflection;

namespace SYRELIX.modules.content.ViewModels
{
    public class StatusbarViewModel : ViewModelBase
    {
        #region fields
        private string _mode = "";

        private string _statusMessage;
        /// <summary>
        /// Visibility is held as text rather than as a bool. It stays null until ProgressPercent or
        /// IsProgressBarVisible is first assigned.
        /// </summary>
        private string _isProgressBarVisible;

        /// <summary>
        /// Each consistency state is a pair of independent flags that starts as inconsistent. No
        /// setter keeps a pair opposite, so callers must assign both flags.
        /// </summary>
        private bool _ramInconsistentBool = true;
        private bool _ramConsistentBool;

        private bool _nvmInconsistentBool = true;
        private bool _nvmConsistentBool;

        private int _progressPercent;

        private bool _ramMemoryRead;
        private bool _nvmMemoryRead;
        private bool _authorizedModeOn;

        private string _deviceName = "";
        #endregion fields

        #region properties
        /// <summary>
        /// This is read from the assembly containing this class on each get and never raises a
        /// notification. If reading the name or version throws, an empty string is returned.
        /// </summary>
        public string VersionString
        {
            get
            {
                try
                {
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                RaisePropertyChanged(() => DeviceName);
            }
        }

        public string Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
            }
        }

        /// <summary>
        /// Any value above zero shows the bar, and zero or below collapses it: 35 gives Visible and
        /// 0 gives Collapsed. IsProgressBarVisible is raised before ProgressPercent. The value is
        /// stored without a range check, so 150 is kept as is.
        /// </summary>
        public int ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                _progressPercent = value;
                if (value > 0)
                {
                    IsProgressBarVisible = "Visible";
                }
                else
                {
                    IsProgressBarVisible = "Collapsed";
                }
                RaisePropertyChanged(() => ProgressPercent);
            }
        }

        /// <summary>
        /// This can be assigned directly, but the next ProgressPercent assignment overwrites it.
        /// </summary>
        public string IsProgressBarVisible
        {
            get { return _isProgressBarVisible; }
            set
            {
                _isProgressBarVisible = value;
                RaisePropertyChanged(() => IsProgressBarVisible);
            }
        }

        public bool RamInconsistentBool
        {
            get { return _ramInconsistentBool; }
            set
            {
                _ramInconsistentBool = value;
                RaisePropertyChanged(() => RamInconsistentBool);
            }
        }

        public bool RamConsistentBool
        {
            get { return _ramConsistentBool; }
            set
            {
                _ramConsistentBool = value;
                RaisePropertyChanged(() => RamConsistentBool);
            }
        }

        public bool NvmInconsistentBool
        {
            get { return _nvmInconsistentBool; }
            set
            {
                _nvmInconsistentBool = value;
                RaisePropertyChanged(() => NvmInconsistentBool);
            }
        }

        public bool NvmConsistentBool
        {
            get { return _nvmConsistentBool; }
            set
            {
                _nvmConsistentBool = value;
                RaisePropertyChanged(() => NvmConsistentBool);
            }
        }

        /// <summary>
        /// The read flags start false and, like the consistency flags, change only when assigned.
        /// </summary>
        public bool RamMemoryRead
        {
            get { return _ramMemoryRead; }
            set
            {
                _ramMemoryRead = value;
                RaisePropertyChanged(() => RamMemoryRead);
            }
        }

        public bool NvmMemoryRead
        {
            get { return _nvmMemoryRead; }
            set
            {
                _nvmMemoryRead = value;
                RaisePropertyChanged(() => NvmMemoryRead);
            }
        }

        public bool AuthorizedModeOn
        {
            get { return _authorizedModeOn; }
            set
            {
                _authorizedModeOn = value;
                RaisePropertyChanged(() => AuthorizedModeOn);
            }
        }

        #endregion properties
    }
}
