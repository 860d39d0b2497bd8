using System.Collections.ObjectModel;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the register grid of the memory edit screen: one register list and one list of row
    /// headers per memory type. Gaps between register addresses are filled with empty registers, so
    /// each list runs in rows of eight.
    /// </summary>
    public class MemoryEditViewModel : ViewModelBase
    {
        #region fields
        private ObservableCollection<ObservableCollection<RegisterViewModel>> _memoryCollection;
        private ObservableCollection<ObservableCollection<string>> _rowHeaders;
        #endregion fields

        #region properties
        /// <summary>
        /// The registers of each memory type, in address order.
        /// </summary>
        public ObservableCollection<ObservableCollection<RegisterViewModel>> MemoryCollection
        {
            get { return _memoryCollection; }
            set
            {
                _memoryCollection = value;
                RaisePropertyChanged(() => MemoryCollection);
            }
        }

        /// <summary>
        /// Per memory type: its name first, then one label per row of eight registers, such as "10h".
        /// </summary>
        public ObservableCollection<ObservableCollection<string>> RowHeaders
        {
            get { return _rowHeaders; }
            set
            {
                _rowHeaders = value;
                RaisePropertyChanged(() => RowHeaders);
            }
        }
        #endregion properties
    }
}
