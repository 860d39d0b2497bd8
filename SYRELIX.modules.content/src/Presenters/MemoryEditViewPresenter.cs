/*
 * Builds a grid view model of board memory. Each memory group read from the board memory service
 * becomes one list of register cells and one list of row labels. Address gaps between registers
 * are filled with blank cells so that every eight cells form one row. The grid is built when the
 * presenter is created and is rebuilt from scratch whenever a ReadAllMemoryEvent is published. The
 * subscription is removed again in Clean.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.Presenters
{
    public class MemoryEditViewPresenter : PresenterDisposibleBase<IMemoryEditView, ViewModels.MemoryEditViewModel>
    {
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly IManager _manager;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly ILockedContentService _lockedContentService;
        private readonly IZEvkitComm _zEvkitComm;
        /// <summary>
        /// Every dependency is asserted non-null before being stored. The grid is built only after
        /// the event subscription is in place.
        /// </summary>
        public MemoryEditViewPresenter(IMemoryEditView view, IEventAggregator eventAggregator, ICommunicationService communicationService, ILoggerService loggerService, IDialogService dialogService, ILocalizationService localizationService, IManager manager, IBoardMemoryService boardMemoryService, ILockedContentService lockedContentService, IZEvkitComm zEvkitComm)
            : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => boardMemoryService);           
            Watcher.AssertNotNull(() => lockedContentService);
            Watcher.AssertNotNull(() => zEvkitComm);
            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
          
            _localizationService = localizationService;
            _dialogService = dialogService;
            _manager = manager;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;           
            _lockedContentService = lockedContentService;
            _zEvkitComm = zEvkitComm;          
            _eventAggregator.GetEvent<ReadAllMemoryEvent>().Subscribe(ReadAllMemoryEventHandler);
            
           
            InitCollections();
        }


       

#region Data methods
        /// <summary>
        /// The integer payload is ignored. The event only triggers a full rebuild.
        /// </summary>
        private void ReadAllMemoryEventHandler(int nothing)
        {
            // fills the memory collections
            InitCollections();
        }
        private void InitCollections()
        {
            // New collection instances replace the old ones rather than being cleared, so the view
            // rebinds to the fresh grid.
            ViewModel.MemoryCollection = new ObservableCollection<ObservableCollection<RegisterViewModel>>();
            ViewModel.RowHeaders = new ObservableCollection<ObservableCollection<string>>();
            // iterate over group type
            for (int memoryGroupIndex = 0; memoryGroupIndex < _boardMemoryService.ReadFileMemoryTypes.Count; memoryGroupIndex++)
            {
                    
                // The first register's address is rounded down to a multiple of eight, so the
                // group starts at a row boundary; for example, 0x0A gives 8. ElementAt(0) requires
                // each group to have at least one register.
                int memoryRow = (int)_boardMemoryService.ReadFileMemoryTypes[memoryGroupIndex].Registers.ElementAt(0).Address / 8 * 8;
                // Acts as the address of the previous cell, so the first gap is measured from the
                // row start.
                int registerAddress = memoryRow - 1;
                ViewModel.RowHeaders.Add(new ObservableCollection<string>());
                // The first entry of each header list is the group name, so the hex row labels
                // follow it.
                ViewModel.RowHeaders.ElementAt(memoryGroupIndex).Add(_boardMemoryService.ReadFileMemoryTypes.ElementAt(memoryGroupIndex).Name);

                ViewModel.MemoryCollection.Add(new ObservableCollection<RegisterViewModel>());
                for (int boardRegisterIndex = 0;
                    boardRegisterIndex < _boardMemoryService.ReadFileMemoryTypes[memoryGroupIndex].Registers.Count;
                    boardRegisterIndex++)
                {
                    // Adds one blank cell for each address skipped since the previous register.
                    // For a first register at 0x0A, the loop runs 10 - 8 = 2 times, filling
                    // addresses 8 and 9. If an address is not above the previous one, nothing is
                    // added.
                    for (int i = 0;
                        i <
                        (long)_boardMemoryService.ReadFileMemoryTypes[memoryGroupIndex].Registers.ElementAt(boardRegisterIndex)
                            .Address - (registerAddress + 1);
                        i++)
                    {
                        ViewModel.MemoryCollection.ElementAt(memoryGroupIndex)
                            .Add(new RegisterViewModel("", "", "", "", "", "",
                                "", new ObservableCollection<BitsRegisterViewModel>(), 0));
                        // Labels a row whenever the cell being placed starts a new group of eight.
                        // Because memoryRow is then a multiple of eight, the label is its
                        // lowercase hex value plus "h", such as "8h" or "10h".
                        if (memoryRow % 8 == 0)
                        {
                            ViewModel.RowHeaders.ElementAt(memoryGroupIndex)
                                .Add(Convert.ToString(memoryRow / 8 * 8, 16) + "h");
                        }
                        memoryRow++;
                    }
                
                    // The register object itself is inserted, so the grid shows the service's
                    // registers rather than copies.
                    ViewModel.MemoryCollection.ElementAt(memoryGroupIndex)
                        .Add(
                            _boardMemoryService.ReadFileMemoryTypes[memoryGroupIndex].Registers.ElementAt(
                                boardRegisterIndex));
                    // Records this address so the next register's gap is counted from it.
                    registerAddress = (int)_boardMemoryService.ReadFileMemoryTypes[memoryGroupIndex].Registers
                        .ElementAt(boardRegisterIndex).Address;
                
                    // The same row-label check is applied to the register's own cell, because a
                    // register can also start a row.
                    if (memoryRow % 8 == 0)
                    {
                        ViewModel.RowHeaders.ElementAt(memoryGroupIndex)
                            .Add(Convert.ToString(memoryRow / 8 * 8, 16) + "h");
                    }
                    memoryRow++;
                }
            }
        }
#endregion
        /// <summary>
        /// Removes the subscription made in the constructor, so a disposed presenter no longer
        /// rebuilds on ReadAllMemoryEvent.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<ReadAllMemoryEvent>().Unsubscribe(ReadAllMemoryEventHandler);
            
        }
    }
}
