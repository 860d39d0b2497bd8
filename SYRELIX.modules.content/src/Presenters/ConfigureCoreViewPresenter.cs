/*
 * Fills the configure view with the registers and register bits of the selected memory type that
 * belong to the selected tab, and shows I2C slave addresses derived from the sysconf1 register.
 * The constructor restores the last memory type from session settings, subscribes to tab-selection
 * and read events, and watches both the view model and the sysconf1 registers for changes.
 * SelectTab is the central rebuild routine, reached from the tab event, the read event and memory
 * type changes. The _ignoreSelectTabOnPropertyChanged flag stops SelectTab from re-entering itself
 * when it changes ChoosenMemoryType. Clean detaches every handler the constructor attached.
 */
namespace SYRELIX.modules.content.Presenters
{
    using SYRELIX.infrastructure;
    using SYRELIX.modules.content.Views.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using SYRELIX.services.Events;
    using SYRELIX.services.Interfaces;
    using SYRELIX.infrastructure.Interfaces;
    using System.Collections.Generic;
    using System.Linq;
    using SYRELIX.modules.content.ViewModels;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System;
    using System.Globalization;

    public class ConfigureCoreViewPresenter : PresenterDisposibleBase<IConfigureCoreView, ConfigureCoreViewModel>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IManager _manager;
        /// <summary>
        /// Last tab passed to SelectTab, reused by Refresh and on memory type changes; it starts at
        /// 0 and is not restored from settings.
        /// </summary>
        private uint _lastTab;
        /// <summary>
        /// True only while SelectTab itself sets ChoosenMemoryType, so ViewModel_PropertyChanged
        /// does not call SelectTab a second time.
        /// </summary>
        private bool _ignoreSelectTabOnPropertyChanged;
        /// <summary>
        /// Registers whose PropertyChanged this presenter has hooked, kept so Clean can detach the
        /// same instances.
        /// </summary>
        private readonly List<RegisterViewModel> _sysConf1Registers = new List<RegisterViewModel>();
        private readonly string _sysConf1Name = "sysconf1";

        public ConfigureCoreViewPresenter(IConfigureCoreView view, IEventAggregator eventAggregator, IBoardMemoryService boardMemoryService, IManager manager)
            : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => boardMemoryService, () => manager);
            _boardMemoryService = boardMemoryService;
            _eventAggregator = eventAggregator;
            _manager = manager;
            _eventAggregator.GetEvent<CurrentConfigureViewEvent>().Subscribe(SelectTabEventHandler);
            _eventAggregator.GetEvent<ReadClickEvent>().Subscribe(Refresh);
            // Runs before the PropertyChanged handler is attached on the next line, so restoring
            // the memory type neither persists it again nor triggers SelectTab.
            restoreLastConfigurationValues();
            base.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // FirstOrDefault takes the first memory type named either NVM or FTP, so at most one
            // of those two is hooked, plus SRB on the next line.
            subscribeToSysConf1(new string[] { "NVM", "FTP" });
            subscribeToSysConf1(new string[] { "SRB" });
            // Names are added in ReadFileMemoryTypes order, so the view's ChoosenMemoryType index
            // addresses the same list that SelectTab indexes.
            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
            {
                base.ViewModel.MemoryTypesList.Add(_boardMemoryService.ReadFileMemoryTypes[i].Name);
            }
            setI2CAddrList();
            _ignoreSelectTabOnPropertyChanged = false;
        }

        private void subscribeToSysConf1(string[] memoryTypeNames)
        {
            MemoryTypeViewModel memoryType = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(m => memoryTypeNames.Contains(m.Name));
            if (memoryType == null)
                return;
            RegisterViewModel sysConf1Register = memoryType.Registers.FirstOrDefault(r => r.Name == _sysConf1Name);
            if (sysConf1Register == null)
                return;
            sysConf1Register.PropertyChanged += SysConf1Register_PropertyChanged;
            _sysConf1Registers.Add(sysConf1Register);
        }

        /// <summary>
        /// Clearing the list after detaching means a second Clean call has no registers left to
        /// detach.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<CurrentConfigureViewEvent>().Unsubscribe(SelectTabEventHandler);
            _eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(Refresh);
            for (int i = 0; i < _sysConf1Registers.Count; i++)
            {
                _sysConf1Registers[i].PropertyChanged -= SysConf1Register_PropertyChanged;
            }
            _sysConf1Registers.Clear();
            base.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChoosenMemoryType")
            {
                _manager.Settings.SessionSettings.ConfigureCorePresenter_ChoosenMemoryType = base.ViewModel.ChoosenMemoryType;
                // When SelectTab caused this change it is already rebuilding the tab, so only the
                // settings and the I2C fields are updated here.
                if (!_ignoreSelectTabOnPropertyChanged)
                {
                    SelectTab(_lastTab, false);
                }
                // SelectTab sets this visibility before it may switch memory type, so it is
                // recomputed here with the new index; it is visible only on tab 1 for memory types
                // 0 and 1.
                base.ViewModel.I2CAddrVisibility = (_lastTab == 1 && base.ViewModel.ChoosenMemoryType < 2) ? "Visible" : "Collapsed";
                setI2CAddrList();
            }
        }

        private void SysConf1Register_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Editing sysconf1 re-derives the address strings, since they depend only on that
                // register's Value.
                setI2CAddrList();
            }
        }

        /// <summary>
        /// Rebuilds the current tab without moving to another memory type; the memory type number
        /// from the event is ignored.
        /// </summary>
        private void Refresh(int memoryTypeNumber)
        {
            SelectTab(_lastTab, false);
        }

        /// <summary>
        /// A tab chosen from outside may switch to another memory type when the current one has
        /// nothing on that tab.
        /// </summary>
        private void SelectTabEventHandler(uint chosenTab)
        {
            SelectTab(chosenTab, true);
        }

        /// <summary>
        /// Rebuilds MemoryBit and MemoryRegister for chosenTab. The four counters keep MemoryBit
        /// ordered as editable text boxes, read-only text boxes, editable combo boxes, then
        /// read-only combo boxes, each group in register order.
        /// </summary>
        private void SelectTab(uint chosenTab, bool shangeMemoryTypeIfTabIsEmpty = true)
        {
            int numberOfTextBoxBits = 0;
            int numberOfTextBoxReadOnlyBits = 0;
            int numberOfComboBoxBits = 0;
            int numberOfComboBoxReadOnlyBits = 0;

            // An invalid index is reset to 0 under the flag; with no memory types at all there is
            // nothing to show and the views are left unchanged.
            if (isChoosenMemoryTypeOutOfRange())
            {
                if (_boardMemoryService.ReadFileMemoryTypes.Count == 0)
                {
                    return;
                }
                _ignoreSelectTabOnPropertyChanged = true;
                base.ViewModel.ChoosenMemoryType = 0;
                _ignoreSelectTabOnPropertyChanged = false;
            }

            _lastTab = chosenTab;
            _manager.Settings.SessionSettings.ConfigureLastTab = _lastTab;
            base.ViewModel.I2CAddrVisibility = (_lastTab == 1 && base.ViewModel.ChoosenMemoryType < 2) ? "Visible" : "Collapsed";
            base.ViewModel.MemoryBit = new ObservableCollection<BitsRegisterViewModel>();
            ObservableCollection<RegisterViewModel> registers;

            if (shangeMemoryTypeIfTabIsEmpty)
            {
                registers = _boardMemoryService.ReadFileMemoryTypes[base.ViewModel.ChoosenMemoryType].Registers;

                // The tab counts as empty for this memory type when neither a register nor any
                // register bit carries its tab number; the loop below then switches to the first
                // memory type that has one, or keeps the current type if none does.
                if (registers.FirstOrDefault(reg => reg.TabNumber == chosenTab) == null &&
                    registers.FirstOrDefault(reg => reg.RegisterBits.FirstOrDefault(bit => bit.TabNumber == chosenTab) != null) == null)
                {
                    for (int memoryType = 0; memoryType < _boardMemoryService.ReadFileMemoryTypes.Count; memoryType++)
                    {
                        registers = _boardMemoryService.ReadFileMemoryTypes[memoryType].Registers;
                        if (registers.FirstOrDefault(reg => reg.TabNumber == chosenTab) != null
                            || registers.FirstOrDefault(reg => reg.RegisterBits.FirstOrDefault(bit => bit.TabNumber == chosenTab) != null) != null)
                        {
                            _ignoreSelectTabOnPropertyChanged = true;
                            // Dispatcher.Invoke runs synchronously, so the handler sees the flag
                            // set and the captured memoryType still holds the matching index.
                            System.Windows.Application.Current.Dispatcher.Invoke(() => { base.ViewModel.ChoosenMemoryType = memoryType; });
                            _ignoreSelectTabOnPropertyChanged = false;
                            break;
                        }
                    }
                }
            }

            // Read again because the memory type may have just changed.
            registers = _boardMemoryService.ReadFileMemoryTypes[base.ViewModel.ChoosenMemoryType].Registers;

            #region RegisterBits

            for (int iReg = 0; iReg < registers.Count; iReg++)
            {
                for (int iRegBits = 0; iRegBits < registers[iReg].RegisterBits.Count; iRegBits++)
                {
                    BitsRegisterViewModel registerBit = _boardMemoryService.ReadFileMemoryTypes[base.ViewModel.ChoosenMemoryType].Registers[iReg].RegisterBits[iRegBits];
                    // These three bits are never listed on any tab.
                    if ((registerBit.Name == "agc_lpf_cutoff_trim") || (registerBit.Name == "afe_lcautocal_dis") || (registerBit.Name == "lc_autocal_chg_tc"))
                    {
                        continue;
                    }

                    // The supply bit always comes from sysconf2 of the first memory type,
                    // whichever memory type is chosen.
                    BitsRegisterViewModel vddaSupplyBit = _boardMemoryService.ReadFileMemoryTypes[0].Registers.FirstOrDefault(r => r.Name == "sysconf2").RegisterBits.FirstOrDefault(rb => rb.Name == "vdda_3v_5v");

                    // The select1p5Vpeak option is offered only while vdda_3v_5v is nonzero. With
                    // vdda 0 and the option present, it is removed, then the third test matches
                    // and the value is reset to 0; with vdda nonzero and the option absent, it is
                    // added back and the value is left alone.
                    if (registerBit.Name == "agc_mode")
                    {
                        if (registerBit.DescRangeList.Contains("select1p5Vpeak") && (vddaSupplyBit.Value == 0))
                        {
                            registerBit.DescRangeList.Remove("select1p5Vpeak");
                        }
                        if (!registerBit.DescRangeList.Contains("select1p5Vpeak") && (vddaSupplyBit.Value != 0))
                        {

                            registerBit.DescRangeList.Add("select1p5Vpeak");
                        }
                        if (!registerBit.DescRangeList.Contains("select1p5Vpeak") && (vddaSupplyBit.Value == 0))
                        {
                            registerBit.Value = 0;

                        }
                    }
                    // The fourth option of cyber_security is replaced by null when it reads
                    // ReadWriteAllowed.
                    if (registerBit.Name == "cyber_security" && registerBit.DescRangeList[3] == "ReadWriteAllowed")
                    {
                        registerBit.DescRangeList[3] = null;
                    }

                    // A bit is placed by its own TabNumber, which can differ from its register's
                    // tab.
                    if (chosenTab == registerBit.TabNumber)
                    {
                        if (registerBit.ElementType == "TextBox")
                        {
                            if (!registerBit.ReadOnly)
                            {
                                // Insert positions are sums of the group counts; after two
                                // editable and one read-only text box, an editable combo box goes
                                // in at index 3.
                                System.Windows.Application.Current.Dispatcher.Invoke(() => { base.ViewModel.MemoryBit.Insert(numberOfTextBoxBits, registerBit); });
                                numberOfTextBoxBits++;
                            }
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(() => { base.ViewModel.MemoryBit.Insert(numberOfTextBoxBits + numberOfTextBoxReadOnlyBits, registerBit); });
                                numberOfTextBoxReadOnlyBits++;
                            }
                        }
                        else
                        {
                            if (!registerBit.ReadOnly)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(() => { base.ViewModel.MemoryBit.Insert(numberOfTextBoxBits + numberOfTextBoxReadOnlyBits + numberOfComboBoxBits, registerBit); });
                                numberOfComboBoxBits++;
                            }
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(() => { base.ViewModel.MemoryBit.Insert(numberOfTextBoxBits + numberOfTextBoxReadOnlyBits + numberOfComboBoxBits + numberOfComboBoxReadOnlyBits, registerBit); });
                                numberOfComboBoxReadOnlyBits++;
                            }
                        }
                    }
                }
            }
            #endregion

            #region Registers

            // Registers are listed separately, in register order, by their own TabNumber.
            base.ViewModel.MemoryRegister = new ObservableCollection<RegisterViewModel>();
            for (int i = 0; i < registers.Count; i++)
            {
                if (chosenTab == registers[i].TabNumber)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { base.ViewModel.MemoryRegister.Add(registers[i]); });
                }
            }
            #endregion
        }

        /// <summary>
        /// Falls back to memory type 0 when the saved index no longer fits the loaded memory types.
        /// </summary>
        private void restoreLastConfigurationValues()
        {
            base.ViewModel.ChoosenMemoryType = _manager.Settings.SessionSettings.ConfigureCorePresenter_ChoosenMemoryType;
            if (isChoosenMemoryTypeOutOfRange())
            {
                base.ViewModel.ChoosenMemoryType = 0;
            }
        }

        private bool isChoosenMemoryTypeOutOfRange()
        {
            // Valid indexes run from 0 to Count minus 1; with no memory types every index is out
            // of range.
            return (base.ViewModel.ChoosenMemoryType < 0) || (!(base.ViewModel.ChoosenMemoryType < _boardMemoryService.ReadFileMemoryTypes.Count));
        }

        /// <summary>
        /// Clears all six address fields first, so memory types above 1, a missing sysconf1 or an
        /// invalid index leave them empty.
        /// </summary>
        private void setI2CAddrList()
        {
            base.ViewModel.I2CSlaveAddr1 = "";
            base.ViewModel.I2CSlaveAddr1x = "";
            base.ViewModel.I2CSlaveAddr1m = "";
            base.ViewModel.I2CSlaveAddr2 = "";
            base.ViewModel.I2CSlaveAddr2x = "";
            base.ViewModel.I2CSlaveAddr2m = "";

            if (base.ViewModel.ChoosenMemoryType > 1 || isChoosenMemoryTypeOutOfRange())
            {
                return;
            }

            RegisterViewModel reg = _boardMemoryService.ReadFileMemoryTypes[base.ViewModel.ChoosenMemoryType].Registers.FirstOrDefault(r => r.Name == _sysConf1Name);
            if (reg == null)
            {
                return;
            }

            // Value is parsed as hex digits without a prefix; "31" gives 0x31, so pfxa_set is 3
            // from bits 4 to 7 and i2c_pin_sel is 1 from bit 0.
            int regVal = int.Parse(reg.Value, NumberStyles.HexNumber);
            int pfxa_set = (regVal & 0x00f0) >> 4;
            int i2c_pin_sel = (regVal & 0x0001);
            int addrL_ADJ = 0;
            int addrH_ADJ = 0;

            // With i2c_pin_sel 0 only one address is shown, pfxa_set times 8; "20" gives pfxa_set
            // 2 and "16 (0x10)".
            if (i2c_pin_sel == 0)
            {
                addrL_ADJ = pfxa_set * 8;
                base.ViewModel.I2CSlaveAddr1 = addrL_ADJ.ToString() + " (0x" + addrL_ADJ.ToString("x") + ")";

                return;
            }

            string tmpAddrX = "  ADR";

            // Even and odd pfxa_set share one address pair: 4 and 5 both give low 33 and high 40,
            // and "31" (pfxa_set 3) gives 17 and 24.
            if (0 == (pfxa_set % 2))
            {
                addrL_ADJ = pfxa_set * 8 + 1;
                addrH_ADJ = (pfxa_set + 1) * 8;
            }
            else
            {
                addrL_ADJ = (pfxa_set - 1) * 8 + 1;
                addrH_ADJ = pfxa_set * 8;
            }

            // The low address is shown only for pfxa_set 2 and up; an asterisk marks whichever
            // address equals the I2C address in the communication settings.
            if (pfxa_set > 1)
            {
                if (addrL_ADJ == _manager.Settings.UserSettings.CommSettings.I2CAddress)
                {
                    base.ViewModel.I2CSlaveAddr1m = "*";
                }
                base.ViewModel.I2CSlaveAddr1 = addrL_ADJ.ToString() + " / 0x" + addrL_ADJ.ToString("x");
                base.ViewModel.I2CSlaveAddr1x = tmpAddrX + " pin \"Low\"";
            }

            // The separator is appended only when both a low and a high address are shown, that is
            // for pfxa_set 2 to 13.
            if ((pfxa_set > 1) && (pfxa_set < 14))
            {
                base.ViewModel.I2CSlaveAddr1x = base.ViewModel.I2CSlaveAddr1x + "  |  ";
            }

            // The high address is shown only for pfxa_set below 14.
            if (pfxa_set < 14)
            {
                if (addrH_ADJ == _manager.Settings.UserSettings.CommSettings.I2CAddress)
                {
                    base.ViewModel.I2CSlaveAddr2m = "*";
                }
                base.ViewModel.I2CSlaveAddr2 = addrH_ADJ.ToString() + " / 0x" + addrH_ADJ.ToString("x");
                base.ViewModel.I2CSlaveAddr2x = tmpAddrX + " pin \"High\"";
            }
        }
    }
}
