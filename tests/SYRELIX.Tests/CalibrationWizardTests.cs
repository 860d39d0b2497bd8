using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using EVKComLIB;
using EvkitBoard;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.Presenters;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Events;
using Unity;
using Xunit;
using DomainBoardType = SYRELIX.domain.Enums.BoardType;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The calibration wizards with the EVKIT stand-in (an IPS2550, or an IPS2200, on I2C at 5 V):
    /// the TX current stage through its presenter, and the wizard's NVM write of the changed
    /// calibration registers with read-back. The wizards and stages are joined as ContentModule
    /// joins them, except the gain, offset and mismatch stages: their presenters update their view
    /// models through Application.Current.Dispatcher.Invoke(Action), already in their
    /// constructors, and under Mono neither runs (Mono ships no PresentationFramework, and its
    /// WindowsBase has no Invoke(Action)), so the wizards get no presenter for them here.
    /// </summary>
    [Collection("EVKIT board")]
    public class CalibrationWizardTests
    {
        class V : IWizardSelectSetupView, IWizardTXCurrentSetupView, ICalibrationWizardView, ICalibrationWizard2550View { public object DataContext { get; set; } }

        private readonly V _selectView = new V(), _txView = new V(), _wizardView = new V();

        private readonly DialogRecorder _dialogs = new DialogRecorder();
        private readonly IUnityContainer _container;
        private readonly SimulatedBoard _board = EvkitBoardStandIn.PlugIn();
        private readonly SimulatedSensor _sensor;
        private readonly ICalibrationService _calibration;

        public CalibrationWizardTests()
        {
            _container = ProgramContainer.Create(_dialogs);
            _sensor = _board.Sensors[0];
            _container.RegisterInstance<IWizardSelectSetupView>(_selectView);
            _container.RegisterInstance<IWizardTXCurrentSetupView>(_txView);
            _container.RegisterInstance<ICalibrationWizardView>(_wizardView);
            _container.RegisterInstance<ICalibrationWizard2550View>(_wizardView);
            // WizardSelectSetupViewPresenter and its view model are internal to the content module.
            Type selectSetup = typeof(WizardTXCurrentSetupViewPresenter).Assembly.GetType("SYRELIX.modules.content.Presenters.WizardSelectSetupViewPresenter");
            _container.RegisterType(typeof(IPresenter<,>).MakeGenericType(selectSetup.BaseType.GetGenericArguments()), selectSetup);
            _container.RegisterType<IPresenter<IWizardTXCurrentSetupView, WizardTXCurrentSetupViewModel>, WizardTXCurrentSetupViewPresenter>();
            _container.RegisterFactory<IPresenter<IWizardGainStageCalibration2550View, WizardGainStageCalibration2550ViewModel>>(c => null);
            _container.RegisterFactory<IPresenter<IWizardGainStageCalibrationView, WizardGainStageCalibrationViewModel>>(c => null);
            _container.RegisterFactory<IPresenter<IWizardOffsetCompensationView, WizardOffsetCompensationViewModel>>(c => null);
            _container.RegisterFactory<IPresenter<IWizardMismatchCompensationView, WizardMismatchCompensationViewModel>>(c => null);
            _calibration = _container.Resolve<ICalibrationService>();
        }

        private RegisterViewModel NvmImage(uint address)
        {
            return _container.Resolve<IBoardMemoryService>().ReadFileMemoryTypes[0].Registers.First(r => r.Address == address);
        }

        /// <summary>
        /// Opens the 2550 wizard, chooses the hand setup and runs the TX current stage in manual
        /// mode (coil 1.6 uH, 2 ohm, 550 pF, 3 MHz at 5 V, one module): Ibias 1103.5 uA takes the
        /// code of 1120 uA, range 3 step 35.
        /// </summary>
        private CalibrationWizard2550ViewModel RunTXCurrentStage()
        {
            ProgramContainer.ConnectBoard(_container);
            _container.Resolve<CalibrationWizard2550ViewPresenter>();
            object select = _selectView.DataContext;
            ((ICommand)select.GetType().GetProperty("CalibrationSetupChosenCommand").GetValue(select)).Execute("0");
            var tx = (WizardTXCurrentSetupViewModel)_txView.DataContext;
            tx.SelectModeIndex = 2;
            Assert.Equal("Manual", tx.SelectModeName);
            tx.SingleModule = true;
            tx.Fexc = 3;
            tx.CalculateButtonCommand.Execute("Start");
            Assert.Equal(1120, tx.TXCurrent);
            return (CalibrationWizard2550ViewModel)_wizardView.DataContext;
        }

        [Fact]
        public void TXCurrentStageSetsTheEmitterCodeWithinItsMask()
        {
            RunTXCurrentStage();
            Assert.Equal(0xE3, _sensor[1, 0x47] & _calibration.TXCurrentBitMask);
            Assert.Equal(_sensor[1, 0x47], _sensor[1, 0x47] & _calibration.TXCurrentBitMask);
            Assert.Equal("00E3", NvmImage(7).Value);
            Assert.Equal("0000", NvmImage(7).MemoryValue);
            Assert.Equal(0, _sensor[0, 7]);
            Assert.True(_calibration.CalibrationNotWritten);
        }

        [Fact]
        public void ChangedCalibrationRegistersAreWrittenToNvmAndReadBack()
        {
            RunTXCurrentStage().WriteCalibrationCommand.Execute(null);
            Assert.Equal(0xE3, _sensor[0, 7]);
            Assert.Equal("00E3", NvmImage(7).MemoryValue);
            Assert.Contains("Information: NVM write complete!", _dialogs.Boxes);
            Assert.False(_calibration.CalibrationNotWritten);
        }

        [Fact]
        public void ReadBackMismatchIsReportedAndNothingClaimedWritten()
        {
            CalibrationWizard2550ViewModel wizard = RunTXCurrentStage();
            _sensor.ReadOnlyAddresses.Add(7);
            wizard.WriteCalibrationCommand.Execute(null);
            Assert.Equal(0, _sensor[0, 7]);
            Assert.Equal(new[] { "Error: NVM write check failed at address: 07" }, _dialogs.Boxes);
            Assert.Equal("0000", NvmImage(7).MemoryValue);
            Assert.True(_calibration.CalibrationNotWritten);
        }

        [Fact]
        public void LaterRegisterFailingLeavesTheCalibrationPending()
        {
            CalibrationWizard2550ViewModel wizard = RunTXCurrentStage();
            NvmImage(_calibration.MasterGainAddressNVM2).Value = "0011";
            _sensor.ReadOnlyAddresses.Add(_calibration.MasterGainAddressNVM2);
            wizard.WriteCalibrationCommand.Execute(null);
            Assert.Equal(0xE3, _sensor[0, 7]);
            Assert.DoesNotContain("Information: NVM write complete!", _dialogs.Boxes);
            Assert.True(_calibration.CalibrationNotWritten);
        }

        /// <summary>
        /// The IPS2200 wizard's TX current stage in the Manual mode it opens in (1.6 uH, Q 26.97,
        /// 3.5 MHz at 5 V, one module): Ibias 945.8 uA takes the code of 960 uA, range 3 step 30,
        /// at SRB 0x27.
        /// </summary>
        [Fact]
        public void IPS2200TXCurrentWrittenInTheWizardReachesTheChip()
        {
            _sensor.Kind = SensorKind.IPS2200;
            _board.VersionString = "ID:7/FW:5.0.0/HW:4.0.0/IPS22x";
            ProgramContainer.ConnectBoard(_container, "IPS22X");
            _container.Resolve<CalibrationWizardViewPresenter>();
            var tx = (WizardTXCurrentSetupViewModel)_txView.DataContext;
            tx.FexcStr = "3.5";
            tx.SingleModule = true;
            tx.CalculateButtonCommand.Execute("Start");
            Assert.Equal(960, tx.TXCurrent);
            Assert.Equal(0xDE, _sensor[1, 0x27]);
        }

        [Fact]
        public void TXCurrentFieldsKeepTheirDecimalsUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var tx = new WizardTXCurrentSetupViewModel();
                tx.FexcStr = "3,5";
                Assert.Equal(3.5, tx.Fexc);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ClosingTheIPS2200WizardLetsMonitoringRestart()
        {
            var manager = _container.Resolve<IManager>();
            manager.Settings.SessionSettings.DeviceName = manager.Settings.ConfigurationSettings.Device_IPS2200;
            var comm = _container.Resolve<ICommunicationService>();
            comm.CalibrationWizardIsOpen = true;
            _container.Resolve<CalibrationWizardViewPresenter>();
            _calibration.CalibrationNotWritten = true;
            _container.Resolve<IEventAggregator>().GetEvent<WindowClosingEvent>().Publish("IPS2200 Calibration Wizard");
            Assert.Equal(new[] { "Write to NVM?: Would you like to write the new calibration data to NVM?" }, _dialogs.Boxes);
            Assert.False(comm.CalibrationWizardIsOpen);
        }
    }
}
