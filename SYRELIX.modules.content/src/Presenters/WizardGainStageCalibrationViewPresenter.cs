/*
 * Runs a gain-stage calibration on a background worker: it checks that the target rotates, finds
 * the signal period by stepping the ADC samplerate, derives a samplerate and sample count from the
 * requested periods and points per period, then steps the master gain register value down until
 * the sine/cosine peak-to-peak fits the target for the supply voltage without clipping. The
 * constructor reads the supply mode, module type and device name once and fixes the register
 * addresses, masks and limits that every later write uses. The runCalibration flag is shared
 * between the UI-side command and event handlers and the worker, which polls it at its loop
 * conditions to cancel. Worker results reach the view model only through Dispatcher.Invoke
 * helpers, and completion publishes a read-all event so the memory view reloads.
 */
namespace SYRELIX.modules.content.Presenters
{
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Threading;
	using Microsoft.Practices.Prism.Events;
	using Microsoft.Practices.Prism.Commands;
	using System.ComponentModel;
	using infrastructure;
	using modules.content.Views.Interfaces;
	using modules.content.ViewModels;
	using services.Interfaces;
	using services.Enums;
	using services.Events;
	using infrastructure.wpf;
	using infrastructure.Interfaces;
	using EVKComLIB;
	using System.Windows;
	using SYRELIX.domain.Enums;

	public class WizardGainStageCalibrationViewPresenter : PresenterDisposibleBase<IWizardGainStageCalibrationView, WizardGainStageCalibrationViewModel>
	{
		private readonly IDialogService _dialogService;
		private readonly IEventAggregator _eventAggregator;
		private readonly ILocalizationService _localizationService;
		private readonly ILoggerService _loggerService;
		private readonly ICommunicationService _communicationService;
		private readonly IBoardMemoryService _boardMemoryService;
		private readonly IZEvkitComm _zEvkitComm;
		private readonly ICommunicationState _communicationState;
		private readonly IManager _manager;
		private readonly ICalibrationService _calibrationService;
		private readonly IMessageService _messageService;

		/// <summary>
		/// Set from the selected VDD mode: 5000 or 3300, or 0 for any other mode or when the query
		/// throws; DoCalibration and ExecuteClean treat every value other than 3300, including 0,
		/// as the 5v0 case.
		/// </summary>
		private int VDD;
		/// <summary>
		/// Register contents read just before the gain search; the search writes its value over the
		/// masked field of these, and RestoreMasterGainBackup writes them back unchanged.
		/// </summary>
		private ushort MasterGainSRBBackup;
		private ushort MasterGainNVMBackup;

		private BackgroundWorker calibrator;
		/// <summary>
		/// Cleared by a Stop command, by ExecuteClean, by Clean and on completion; the worker sees
		/// a change only at its do-while conditions and at the check after PeriodDetection, so a
		/// cancel takes effect after the current read finishes.
		/// </summary>
		private bool runCalibration;
		/// <summary>
		/// Shared by PeriodDetection and DoCalibration; this initial value is overwritten with
		/// MaxSamplerate at the start of every run, then stepped by PeriodDetection and replaced by
		/// PeriodToSamplerate.
		/// </summary>
		private ADC_SAMPLERATES Samplerate = ADC_SAMPLERATES.kSamplerate_1_8189kSPS;
		private ADC_TRIGGER_MODES triggerCh;

		/// <summary>
		/// Addresses, field mask and value range for the master gain and TX current registers,
		/// chosen per device in the constructor; for a device name that matches none of the three
		/// branches they all stay 0.
		/// </summary>
		private ushort masterGainAddressSRB;
		private ushort masterGainAddressNVM;
		private ushort masterGainMinValue;
		private ushort masterGainMaxValue;
		private ushort masterGainMask;

		private ushort txCurrentAddressSRB;
		private ushort txCurrentAddressNVM;

		public WizardGainStageCalibrationViewPresenter(IWizardGainStageCalibrationView view,
			IEventAggregator eventAggregator,
			ICommunicationService communicationService,
			ILoggerService loggerService,
			IDialogService dialogService,
			ILocalizationService localizationService,
			IBoardMemoryService boardMemoryService,
			IZEvkitComm zEvkitComm,
			ICommunicationState communicationState,
			IManager manager,
			ICalibrationService calibrationService,
			IMessageService messageService) : base(view)
		{
			Watcher.AssertNotNull(() => eventAggregator);
			Watcher.AssertNotNull(() => communicationService);
			Watcher.AssertNotNull(() => loggerService);
			Watcher.AssertNotNull(() => dialogService);
			Watcher.AssertNotNull(() => localizationService);
			Watcher.AssertNotNull(() => boardMemoryService);
			Watcher.AssertNotNull(() => zEvkitComm);
			Watcher.AssertNotNull(() => communicationState);
			Watcher.AssertNotNull(() => manager);
			Watcher.AssertNotNull(() => calibrationService);
			Watcher.AssertNotNull(() => messageService);

			_eventAggregator = eventAggregator;
			_loggerService = loggerService;
			_localizationService = localizationService;
			_dialogService = dialogService;
			_communicationService = communicationService;
			_boardMemoryService = boardMemoryService;
			_zEvkitComm = zEvkitComm;
			_communicationState = communicationState;
			_manager = manager;
			_calibrationService = calibrationService;
			_messageService = messageService;

			// Subscribed here and unsubscribed in Clean; every publish of this event clears the
			// flag, so switching views cancels a running calibration.
			_eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Subscribe(ExecuteClean);

			var CalibrationCommand = new DelegateCommand<string>(HandleCalibrationCommand);
			base.ViewModel.CalibrationCommand = CalibrationCommand;

			// The calibration runs on this worker so the UI thread stays free; DoWork reaches the
			// view model only through the Dispatcher helpers below.
			calibrator = new BackgroundWorker();
			calibrator.DoWork += new DoWorkEventHandler(DoCalibration);
			calibrator.RunWorkerCompleted += Calibrator_RunWorkerCompleted;

			//get VDD
			try
			{
				// A throw here is swallowed, which leaves VDD at its default 0.
				int VDDselected = _zEvkitComm.GetSelectedVdd();

				if(VDDselected == (int)VDD_MODES.VDD_5v0)
				{
					VDD = 5000;
				}
				else if(VDDselected == (int)VDD_MODES.VDD_3v3)
				{
					VDD = 3300;
				}
				else
				{
					VDD = 0;
				}
			}
			catch
			{
			}

			base.ViewModel.CurrentAction = "";
			// Assigned before PropertyChanged is hooked on the next step, so this initial copy is
			// not echoed back into the service by HandlePropertyChanged.
			base.ViewModel.Periods = _calibrationService.Periods;

			base.ViewModel.PropertyChanged += HandlePropertyChanged;

			runCalibration = false;
			UpdateStartCalibrationVisibility(true);

			// Only a zero value is replaced, so a points-per-period already set on the view model
			// is kept.
			if(ViewModel.PointsPerPeriod == 0)
			{
				UpdatePointsPerPeriod(400);
			}

			// A 2-pin module triggers the ADC on channel 1; every other module type uses channel
			// 2.
			if(_zEvkitComm.GetSelectedModule() == (int)ZModuleType.TYPE_2pin)
			{
				triggerCh = ADC_TRIGGER_MODES.kADCTriggerChannel1;
			}
			else
			{
				triggerCh = ADC_TRIGGER_MODES.kADCTriggerChannel2;
			}

			// The first two device names load the service's "2" property set and the third loads
			// the unsuffixed set; the three blocks differ only in which set they read.
			if(_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
			{
				this.masterGainAddressSRB = _calibrationService.MasterGainAddressSRB2;
				// The service value's decimal digits are parsed again as hexadecimal, so a value
				// of 1234 becomes 0x1234 (4660); the other three addresses follow the same
				// pattern, while mask and limits are copied unchanged.
				this.masterGainAddressSRB = Convert.ToUInt16(masterGainAddressSRB.ToString(), 16);

				this.masterGainAddressNVM = _calibrationService.MasterGainAddressNVM2;
				this.masterGainAddressNVM = Convert.ToUInt16(masterGainAddressNVM.ToString(), 16);

				this.txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
				this.txCurrentAddressSRB = Convert.ToUInt16(txCurrentAddressSRB.ToString(), 16);

				this.txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
				this.txCurrentAddressNVM = Convert.ToUInt16(txCurrentAddressNVM.ToString(), 16);

				this.masterGainMask = _calibrationService.MasterGainBitMask2;

				this.masterGainMinValue = _calibrationService.MasterGainMinValue2;

				this.masterGainMaxValue = _calibrationService.MasterGainMaxValue2;
			}
			else if(_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
			{
				this.masterGainAddressSRB = _calibrationService.MasterGainAddressSRB2;
				this.masterGainAddressSRB = Convert.ToUInt16(masterGainAddressSRB.ToString(), 16);

				this.masterGainAddressNVM = _calibrationService.MasterGainAddressNVM2;
				this.masterGainAddressNVM = Convert.ToUInt16(masterGainAddressNVM.ToString(), 16);

				this.txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
				this.txCurrentAddressSRB = Convert.ToUInt16(txCurrentAddressSRB.ToString(), 16);

				this.txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
				this.txCurrentAddressNVM = Convert.ToUInt16(txCurrentAddressNVM.ToString(), 16);

				this.masterGainMask = _calibrationService.MasterGainBitMask2;

				this.masterGainMinValue = _calibrationService.MasterGainMinValue2;

				this.masterGainMaxValue = _calibrationService.MasterGainMaxValue2;
			}
			else if(_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
			{
				this.masterGainAddressSRB = _calibrationService.MasterGainAddressSRB;
				this.masterGainAddressSRB = Convert.ToUInt16(masterGainAddressSRB.ToString(), 16);

				this.masterGainAddressNVM = _calibrationService.MasterGainAddressNVM;
				this.masterGainAddressNVM = Convert.ToUInt16(masterGainAddressNVM.ToString(), 16);

				this.txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB;
				this.txCurrentAddressSRB = Convert.ToUInt16(txCurrentAddressSRB.ToString(), 16);

				this.txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM;
				this.txCurrentAddressNVM = Convert.ToUInt16(txCurrentAddressNVM.ToString(), 16);

				this.masterGainMask = _calibrationService.MasterGainBitMask;

				this.masterGainMinValue = _calibrationService.MasterGainMinValue;

				this.masterGainMaxValue = _calibrationService.MasterGainMaxValue;
			}
		}

		/// <summary>
		/// Runs after DoWork returns, whether it succeeded, was canceled or failed, since no
		/// outcome is passed through e.Result; it shows the start button again, clears the flag and
		/// publishes ReadClickEvent so the memory view reloads what the run wrote to the device.
		/// </summary>
		private void Calibrator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			UpdateStartCalibrationVisibility(true);
			runCalibration = false;

			_eventAggregator.GetEvent<ReadClickEvent>().Publish((int)READALL_NAV_TYPES.FILE_MEMORY);
		}

		/// <summary>
		/// Invoke is synchronous, so the worker waits until the UI thread has applied the value;
		/// this and the other Update helpers are the only way DoCalibration changes the view model.
		/// </summary>
		private void UpdateAction(string action)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.CurrentAction = action; }
			);
		}

		private void UpdateSinVpkpk(double value)
		{
			// Rounded to three decimals with midpoints away from zero, e.g. 0.0625 becomes 0.063;
			// the cosine helper below does the same.
			System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.SinVpkpk = Math.Round(value, 3, MidpointRounding.AwayFromZero); }
			);
		}

		private void UpdateCosVpkpk(double value)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.CosVpkpk = Math.Round(value, 3, MidpointRounding.AwayFromZero); }
			);
		}

		private void UpdateMasterGain(double value)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.MasterGain = value; }
			);
		}

		private void UpdatePointsPerPeriod(double value)
		{
			// Rounded to a whole number, e.g. 402.5 becomes 403.
			System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.PointsPerPeriod = Math.Round(value, 0, MidpointRounding.AwayFromZero); }
			);
		}

		private void UpdateOptimalVpkpk(double value)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.OptimalVpkpk = value; }
			);
		}

		private void UpdateStartCalibrationVisibility(bool value)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => { ViewModel.StartCalibrationVisibility = value; }
			);
		}

		/// <summary>
		/// "Start" launches the worker unless it is already busy; any other parameter, including
		/// null, only clears the flag, which the worker notices at its next condition check.
		/// </summary>
		private void HandleCalibrationCommand(string parameter)
		{
			if(parameter == "Start")
			{
				if(!calibrator.IsBusy)
				{
					// Set before RunWorkerAsync so the worker's first condition checks see true.
					runCalibration = true;
					Console.WriteLine("Start calibration");
					calibrator.RunWorkerAsync();
				}
				else
				{
					Console.WriteLine("Calibration bisy");
				}
			}
			else
			{
				Console.WriteLine("Stop calibration");
				runCalibration = false;
			}
		}

		/// <summary>
		/// On 4-wire or analog I2C the interfaces are closed and the IC reset before reading, then
		/// re-initialized after the loop with a different last argument for each. Each pass reads a
		/// block and asks the service for the period; below 0.08 it moves Samplerate one enum step
		/// on (the next lower rate) and retries. periodTime, sin and cos keep the last read's
		/// results for the caller.
		/// </summary>
		private void PeriodDetection(ref double periodTime, ref uint NumberOfSamplesToRead, ref double[] sin, ref double[] cos)
		{
			string text = "Detecting period length";

			//for 4 wire and iic only, close and re-open interfaces with desired samplerate
			if(_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
			{
				//remove the initialization for the IC
				_zEvkitComm.CloseInterfaces();

				//reset IC
				_zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
			}

			// Example: a period of 0.05 causes a retry one enum step on with a "." added to the
			// status text; a period of 0.2 ends the loop at once.
			do
			{
				UpdateAction(text);
				Console.WriteLine("Trying samplerate " + Samplerate.ToString());
				// Every attempt reads the NumberOfSamplesToRead passed in by DoCalibration (500).
				_calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, 0, triggerCh);
				periodTime = _calibrationService.GetPeriodTime(ref sin, Samplerate, false);
				//check if a low pass frequency is detected
				if(periodTime < 0.08)
				{
					//no low pass frequency detected, try lower samplerate
					Samplerate = (ADC_SAMPLERATES)((int)Samplerate + 1);
					//check if lowest samplerate is reached
					if(Samplerate >= ADC_SAMPLERATES.kSamplerate_91_553sps)
					{
						// Samplerate has already advanced to the limit value here, so that rate
						// itself is never read at; the caller gets the period from the last rate
						// that was read.
						break;
					}
				}
				else
				{
					Console.WriteLine("Period Detected: " + periodTime.ToString() + " | @ Samplerate " + Samplerate.ToString());
					break;
				}
				// Reached only after a retry below the limit; the loop then stops early if the
				// flag was cleared meanwhile.
				text += ".";
			}
			while(runCalibration);

			//for 4 wire and iic only, close and re-open interfaces with desired samplerate
			if(_zEvkitComm.GetIs4Wire())
			{
				//remove the initialization for the IC
				_zEvkitComm.CloseInterfaces();

				//put it again with the desired samplerate
				_zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);

				//give IC and communication hardware some time to finish
				Thread.Sleep(20);
			}
			else if (_zEvkitComm.GetIsAnalogI2c())
			{
				//remove the initialization for the IC
				_zEvkitComm.CloseInterfaces();

				//put it again with the desired samplerate
				_zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);

				//give IC and communication hardware some time to finish
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Every outcome ends in a status text, and most failures also show a message; nothing is
		/// reported back to the completion handler, which behaves the same for all of them.
		/// </summary>
		private void DoCalibration(object sender, DoWorkEventArgs e)
		{
			double[] sin;
			double[] cos;
			double spkpk = 0.0;
			double cpkpk = 0.0;
			double vpkpk = 0.0;

			int err = 0;
			bool operationSuccess = false;
			ushort MasterGainCurrentValue = 0;
			// A VDD of 0 also picks the 5v0 target and clipping limit here.
			double optimalVpkpk = VDD == 3300 ? _calibrationService.IdealPkPk3v3 : _calibrationService.IdealPkPk5v0;
			double clippingOutput = VDD == 3300 ? _calibrationService.ClippingOutput3v3 : _calibrationService.ClippingOutput5v0;
			double periodTime = 0.0;

			// Each run starts period detection from the service's maximum rate, not from where the
			// previous run stopped.
			Samplerate = _calibrationService.MaxSamplerate;
			// Used for the rotation check and every period-detection read; PeriodToSamplerate
			// later replaces it.
			uint NumberOfSamplesToRead = 500;

			UpdateOptimalVpkpk(optimalVpkpk);
			// Stays hidden until Calibrator_RunWorkerCompleted shows it again.
			UpdateStartCalibrationVisibility(false);

			try
			{
				Console.WriteLine("Start of calibration");
				UpdateAction("Calibration started");

				//find out if TX Current Sel is configured in memory
				if(!_calibrationService.TXCurrentCalibrated)
				{
					// Asked only when the service reports the TX current as uncalibrated; a No
					// answer skips the patch and calibration continues.
					if(_dialogService.ShowMessageBox("The TX Current was not configured yet." + "\n" + "Set to initial value of 1mA?", "TX Current not configured", DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
					{
						//set the tx current to 1mA
						uint txCurrentValuePatch = 0x00DF;
						try
						{
							//NVM Register write
							MemoryTypeViewModel memoryTypeViewModel = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "FTP" || mem.Name == "NVM");
							// The NVM/FTP entry is patched in the view model and written to the
							// device only on 4-wire or analog I2C; MemoryValue is copied only when
							// the write returns true.
							if(memoryTypeViewModel != null)
							{
								RegisterViewModel Register = memoryTypeViewModel.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressNVM);
								if(Register != null)
								{
									ushort txCurentValue = Convert.ToUInt16(Register.Value, 16);
									txCurentValue &= (ushort)~_calibrationService.TXCurrentBitMask;
									// Only the masked field changes: with a mask of 0x00FF, 0x1234
									// becomes 0x1200 | 0x00DF = 0x12DF, stored as "12DF".
									txCurentValue |= (ushort)(txCurrentValuePatch & _calibrationService.TXCurrentBitMask);
									Register.Value = txCurentValue.ToString("X4");

									if(_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
									{
										if(_zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eFTP, (uint)txCurrentAddressNVM, (uint)txCurentValue) == true)
										{
											Register.MemoryValue = Register.Value;
										}
									}
								}
							}
							//SRB Register write
							memoryTypeViewModel = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
							if(memoryTypeViewModel != null)
							{
								// The SRB entry is written to the device on every interface type,
								// unlike the NVM entry above.
								RegisterViewModel Register2 = memoryTypeViewModel.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressSRB);
								if(Register2 != null)
								{

									ushort txCurentValue = Convert.ToUInt16(Register2.Value, 16);
									txCurentValue &= (ushort)~_calibrationService.TXCurrentBitMask;
									txCurentValue |= (ushort)(txCurrentValuePatch & _calibrationService.TXCurrentBitMask);
									Register2.Value = txCurentValue.ToString("X4");
									if(_zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eSRB, (uint)txCurrentAddressSRB, (uint)txCurentValue) == true)
									{
										Register2.MemoryValue = Register2.Value;
									}
								}
							}
							//requirement: flag if TX current Calibration wasn't written yet
							_calibrationService.TxCurrentNotWritten = true;

							//read all actual device configuration
							_eventAggregator.GetEvent<ReadClickEvent>().Publish((int)READALL_NAV_TYPES.FILE_MEMORY);
						}
						catch
						{
						}
					}
				}

				//disable comparator
				_zEvkitComm.StartADC(false, true, false);

				//reading blank to find rotation
				UpdateAction("Target rotation check");
				// The rotation check reads one block at MaxSamplerate; a failed check only shows a
				// warning and the run still goes on to period detection.
				_calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, 0, triggerCh);
				if(!_calibrationService.DetectTargetRotation(ref sin))
				{
					//message to instruct the user to do the next command
					_messageService.ShowInformation("Please make sure that the target is rotating at a constant speed and click OK", SeverityEnum.Warning, false);
					UpdateAction("Target rotation check failed");
				}
				//2. Find Period length
				PeriodDetection(ref periodTime, ref NumberOfSamplesToRead, ref sin, ref cos);

				//if calibration canceled
				if(!runCalibration)
				{
					// Covers a Stop during PeriodDetection; no gain register has been written yet,
					// so nothing is restored.
					UpdateAction("Calibration canceled");
					Console.WriteLine("Calibration canceled");
				}
				//if a rotating target is detected
				else
				{
					//if a lowpass frequency is detected
					if(periodTime > 0)
					{
						// A positive period can still be below 0.08 when PeriodDetection stopped
						// at the samplerate limit; it goes on to PeriodToSamplerate unchanged.
						Console.WriteLine("Period to Samplerate calculation");
						// Filled by PeriodToSamplerate together with Samplerate and
						// NumberOfSamplesToRead; a false return means the requested points per
						// period and periods cannot be met.
						double pointsPerPeriod = 0;

						//calculate sample count for given period time and points per period
						//optimization function.
						//tries to find the best configuration to meet the specified requirements
						if(_calibrationService.PeriodToSamplerate(_calibrationService.Periods, (uint)ViewModel.PointsPerPeriod, periodTime, ref Samplerate, ref pointsPerPeriod, ref NumberOfSamplesToRead))
						{
							// Timespan is periodTime times Periods, e.g. 0.2 × 5 = 1.
							Console.WriteLine("Samplerate: " + Samplerate.ToString() + " | Timespan: " + (periodTime * _calibrationService.Periods).ToString() + " | Points per period: " + (Math.Round(pointsPerPeriod, 0, MidpointRounding.AwayFromZero)).ToString() + " | Points to read: " + NumberOfSamplesToRead.ToString());

							//actual points per period
							UpdatePointsPerPeriod(pointsPerPeriod);

							//backup registers in memory segments
							UpdateAction("Register backup");
							// NVM is read first and SRB only if that succeeded, so err holds the
							// last read's code and the next check fails if either read failed.
							MasterGainNVMBackup = ((ushort)_zEvkitComm.ReadRegister((uint)MEMORY_SEGMENTS.eFTP, (uint)this.masterGainAddressNVM, out err));
							if(err == (int)ERR_CODES.ZSUCCESS)
							{
								MasterGainSRBBackup = ((ushort)_zEvkitComm.ReadRegister((uint)MEMORY_SEGMENTS.eSRB, (uint)this.masterGainAddressSRB, out err));
							}

							//if registers could be read from NVM and SRB
							if(err == (int)ERR_CODES.ZSUCCESS)
							{
								UpdateAction("Initializing the Master Gain register");
								//for the worst case scenario, set the master gain to its highest value = lowest signal amplification
								MasterGainCurrentValue = masterGainMaxValue;
								// The current value is ORed in without mask or shift, so it must
								// already sit in the mask's bit positions; e.g. backup 0x12F7,
								// mask 0x00FF and value 0x20 give 0x1200 | 0x20 = 0x1220.
								operationSuccess = _zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eSRB, (uint)masterGainAddressSRB, ((uint)MasterGainSRBBackup & ~(uint)masterGainMask) | MasterGainCurrentValue);
								//for 4-wire and iic only - write to NVM
								if(_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
								{
									// This result overwrites the SRB one, so operationSuccess
									// reflects only the last write.
									operationSuccess = _zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eFTP, (uint)masterGainAddressNVM, ((uint)MasterGainNVMBackup & ~(uint)masterGainMask) | MasterGainCurrentValue);
								}

								//if register register write was successful
								if(operationSuccess)
								{
									//for in case the Vpkpk is not in range, change the master gain
									do
									{
										// Each pass reads a fresh block at the derived rate and
										// sample count, so a gain change is measured on new data.
										UpdateAction("Reading Data");
										//read data with the calculated samplerate and numebr of samples
										_calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, 0, triggerCh);
										//filter the data
										_calibrationService.FilterData(ref sin, ref cos, _calibrationService.Average);

										//find out the SIN peak to peak voltage and Cos peak to peak voltage
										UpdateAction("Calculating Peak-to-Peak voltage");
										// Example: sine from -0.4 to 1.2 gives 1.6, cosine from
										// -0.9 to 0.9 gives 1.8, so vpkpk is 1.8.
										spkpk = sin.Max() - sin.Min();
										cpkpk = cos.Max() - cos.Min();
										vpkpk = Math.Max(spkpk, cpkpk);
										Console.WriteLine("spkpk: {0} | cpkpk: {1} | vpkpk: {2}", spkpk, cpkpk, vpkpk);

										//update view
										this.UpdateSinVpkpk(spkpk);
										this.UpdateCosVpkpk(cpkpk);

										//check if Vpkpk or values of the sin/cos arrays are in the right range
										UpdateAction("Range check");
										// Out of range when the larger peak-to-peak exceeds the
										// target or any single sample's magnitude exceeds the
										// clipping limit, even if the peak-to-peak is below
										// target.
										if((vpkpk > optimalVpkpk) || (Math.Max(Math.Abs(sin.Max()), Math.Abs(sin.Min())) > clippingOutput) || (Math.Max(Math.Abs(cos.Max()), Math.Abs(cos.Min())) > clippingOutput))
										{
											//if Master Gain Register low limit is not yet reached
											if(MasterGainCurrentValue > this.masterGainMinValue)
											{
												UpdateAction("Reducing Master Gain");
												//reduce master gain
												MasterGainCurrentValue = (ushort)(MasterGainCurrentValue - 1);
												//write it to SRB
												operationSuccess = _zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eSRB, (uint)masterGainAddressSRB, ((uint)MasterGainSRBBackup & ~(uint)masterGainMask) | MasterGainCurrentValue);
												//for 4-wire and iic only - write to NVM
												if(_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
												{
													operationSuccess = _zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eFTP, (uint)masterGainAddressNVM, ((uint)MasterGainNVMBackup & ~(uint)masterGainMask) | MasterGainCurrentValue);
												}

												//update view
												this.UpdateMasterGain(MasterGainCurrentValue);

												//if register write was successful
												if(operationSuccess)
												{
													// In a do-while, continue jumps to the
													// runCalibration condition, so a Stop ends the
													// search before the next read.
													continue;
												}
												else
												{
													//write operation fail - exit loop
													break;
												}
											}
											//if Master Gain Register low limit is already reached
											else
											{
												//the Vpkpk or some of the array values is out of desired range.
												_messageService.ShowInformation("Warning: Master Gain register low limit reached!", SeverityEnum.Warning, false);

												//overflow, can't calibrate
												Console.WriteLine("Can't reduce master gain");
												UpdateAction("Can't reduce Master Gain");
												// operationSuccess is still true from the last
												// write, so a run that is not canceled goes on to
												// store this minimum value through UpdateRegisters.
												break;
											}

										}
										else
										{
											//calibration successful - vpkpk in right range
											Console.WriteLine("Vpkpk is in ideal range");
											UpdateAction("Peak-to-Peak voltage is in range");
											// If the very first read is in range, the maximum
											// value set before the loop is kept.
											break;
										}
									}
									while(runCalibration);

									//calibration not canceled
									if(runCalibration)
									{
										//if register write was successful
										if(operationSuccess)
										{
											//update registers
											if(UpdateRegisters(MasterGainCurrentValue))
											{
												UpdateAction("Calibration complete");

												//completed successfully
												//pop up information
												_messageService.ShowInformation("Calibration complete!", SeverityEnum.Warning, false);

												Console.WriteLine("End of calibration");
												// Both flags are set only on this path, after
												// UpdateRegisters has returned true.
												_calibrationService.GainStageCalibrated = true;
												_calibrationService.GainStageNotWritten = true;
											}
											else
											{
												//memory write fail
												UpdateAction("Memory write failed");

												//pop up information and sound
												_messageService.ShowInformation("Memory write failed!", SeverityEnum.Warning, true);

												// No restore on this path: the device already holds
												// the searched value from the loop's writes.
												Console.WriteLine("End of calibration - memory write failed");
											}
										}
										else
										{
											//memory write fail
											UpdateAction("Memory write failed");

											//pop up information and sound
											_messageService.ShowInformation("Memory write failed!", SeverityEnum.Warning, true);
											Console.WriteLine("memory write failed");
											// A failed write leaves the field at an unknown step,
											// so both backups are written back.
											RestoreMasterGainBackup();
										}
									}
									else
									{
										// The loop may have changed the gain before the Stop, so
										// the backups are written back.
										RestoreMasterGainBackup();
										UpdateAction("Calibration canceled");

										//calibration canceled
										//pop up information
										_messageService.ShowInformation("Calibration canceled.", SeverityEnum.Info, false);
									}
								}
								else
								{
									//memory write fail
									UpdateAction("Memory write failed");

									//pop up information and sound
									_messageService.ShowInformation("Memory write failed!", SeverityEnum.Warning, true);
									Console.WriteLine("memory write failed");
									RestoreMasterGainBackup();
								}
							}
							else
							{
								//memory read fail
								UpdateAction("Memory read failed");

								//pop up information and sound
								_messageService.ShowInformation("Memory read failed!", SeverityEnum.Warning, true);
								// Nothing was written yet, so no restore is needed.
								Console.WriteLine("memory read failed");
							}
						}
						else
						{
							// PeriodToSamplerate returned false, so neither the backup nor the
							// gain search ran.
							UpdateAction("Number of points to read is out of range");

							//pop up information and sound
							_messageService.ShowInformation("Specified combination of Points per Period and Number of Periods is out of range!", SeverityEnum.Warning, true);
							Console.WriteLine("Could not calculate Samplerate or Points to Read for specified period time and points per period");
						}
					}
					else
					{
						// Reached when periodTime is 0 or below.
						UpdateAction("Unable to detect period length");

						//no low pass frequency detected
						//pop up information and sound
						_messageService.ShowInformation("Unable to detect period length." + "\n" + "The target rotation speed could be too low!", SeverityEnum.Warning, true);
						Console.WriteLine("Could not calculate period time or samples to request");
					}
				}
			}
			catch
			{
				// Any exception above ends here; the gain registers stay as they were at the
				// throw.
				UpdateAction("Internal error");

				//pop up information and sound
				_messageService.ShowInformation("Calibration stopped due to internal error!", SeverityEnum.Warning, true);
			}

			//trigger deactivation to prevent storeBuffer to react when no rotating magnet is present
			_zEvkitComm.TriggerADC(ADC_SAMPLERATES.kSamplerate_91_553sps, 300, ADC_TRIGGER_MODES.kADCTrigger_NoTrigger);
			//end of calibration
			_zEvkitComm.StopADC();
		}

		/// <summary>
		/// Writes the master gain read before the search back to SRB, and to NVM where the search
		/// also wrote it.
		/// </summary>
		private void RestoreMasterGainBackup()
		{
			_zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eSRB, (uint)masterGainAddressSRB, (uint)MasterGainSRBBackup);
			if(_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
			{
				// Like the search writes, NVM is touched only on 4-wire or analog I2C; the return
				// values of both writes are not checked.
				_zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eFTP, (uint)masterGainAddressNVM, (uint)MasterGainNVMBackup);
			}
		}

		/// <summary>
		/// Copies the found gain into the memory view models and the device: the NVM/FTP entry is
		/// written only on 4-wire or analog I2C, the SRB entry always. It returns false only when a
		/// memory type or register is missing or something throws; a write that returns false just
		/// leaves MemoryValue unchanged.
		/// </summary>
		private bool UpdateRegisters(ushort MasterGainCurrentValue)
		{
			bool success = true;

			// X2 gives at least two hex digits, e.g. 0x1F prints as "1F".
			Console.WriteLine("Writing Master Gain Value: " + MasterGainCurrentValue.ToString("X2"));

			// Master Gain Register update
			try
			{
				//Master gain NVM register write
				MemoryTypeViewModel memoryTypeViewModel = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "NVM" || mem.Name == "FTP");
				if(memoryTypeViewModel != null)
				{
					RegisterViewModel Register = memoryTypeViewModel.Registers.FirstOrDefault(reg => reg.Address == this.masterGainAddressNVM);
					if(Register != null)
					{
						ushort MasterGainRegValue = Convert.ToUInt16(Register.Value, 16);
						MasterGainRegValue &= (ushort)~masterGainMask;
						// Unlike the search writes, the value is masked here, so bits outside the
						// field cannot leak into neighbouring fields.
						MasterGainRegValue |= (ushort)(MasterGainCurrentValue & masterGainMask);
						Register.Value = MasterGainRegValue.ToString("X4");

						if(_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
						{
							if(_zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eFTP, (uint)this.masterGainAddressNVM, (uint)MasterGainRegValue) == true)
							{
								Register.MemoryValue = Register.Value;
							}
						}
					}
					else
					{
						success = false;
					}
				}
				else
				{
					success = false;
				}
				//Master gain SRB register write
				memoryTypeViewModel = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
				if(memoryTypeViewModel != null)
				{
					RegisterViewModel Register2 = memoryTypeViewModel.Registers.FirstOrDefault(reg => reg.Address == this.masterGainAddressSRB);
					if(Register2 != null)
					{
						ushort MasterGainRegValue = Convert.ToUInt16(Register2.Value, 16);
						MasterGainRegValue &= (ushort)~masterGainMask;
						MasterGainRegValue |= (ushort)(MasterGainCurrentValue & masterGainMask);
						Register2.Value = MasterGainRegValue.ToString("X4");
						// The search already wrote this value to the device; this write also
						// updates the SRB entry's MemoryValue when it returns true.
						if(_zEvkitComm.WriteRegister((uint)MEMORY_SEGMENTS.eSRB, (uint)this.masterGainAddressSRB, (uint)MasterGainRegValue) == true)
						{
							Register2.MemoryValue = Register2.Value;
						}
					}
					else
					{
						success = false;
					}
				}
				else
				{
					success = false;
				}
			}
			catch
			{
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Keeps the service's Periods in step with the view so the next PeriodToSamplerate call
		/// uses the value entered by the user.
		/// </summary>
		private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "Periods")
			{
				_calibrationService.Periods = ViewModel.Periods;
			}
		}

		private void ExecuteClean(string obj)
		{
			// Compared by name text, so obj must not be null; any other view name only clears the
			// flag.
			if(obj.ToString() == ViewsNamesEnum.GainStageCalibrationView.ToString())
			{
				UpdateOptimalVpkpk(VDD == 3300 ? _calibrationService.IdealPkPk3v3 : _calibrationService.IdealPkPk5v0);
				if(ViewModel.PointsPerPeriod == 0)
				{
					UpdatePointsPerPeriod(400);
				}
				// Refreshes the view's Periods from the service, and the change handler then
				// writes the same value back.
				ViewModel.Periods = _calibrationService.Periods;
				runCalibration = false;
				UpdateStartCalibrationVisibility(true);
			}
			else
			{
				runCalibration = false;
			}
		}

		protected override void Clean()
		{
			// Clears the flag first so a running worker stops at its next condition check, then
			// drops the subscription made in the constructor.
			runCalibration = false;
			_eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Unsubscribe(ExecuteClean);
		}
	}
}
