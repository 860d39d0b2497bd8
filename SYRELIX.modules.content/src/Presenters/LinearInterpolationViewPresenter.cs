using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace SYRELIX.modules.content.Presenters
{
	/// <summary>
	/// Presenter for the linearity correction screen. It turns measured positions into nine signed
	/// coefficients, keeps them in the global (index 0) and session (index 1) memory images, and
	/// polls three position registers while a measurement runs.
	/// </summary>
	public class LinearInterpolationViewPresenter : PresenterDisposibleBase<ILinearInterpolationView, LinearInterpolationViewModel>
	{
		readonly IEventAggregator _eventAggregator;
		readonly ILocalizationService _localizationService;
		readonly IBoardMemoryService _boardMemoryService;
		readonly IZEvkitComm _zEvkitComm;
		readonly IMessageService _messageService;
		readonly ICommunicationState _communicationState;
		readonly IManager _manager;
		readonly ILoggerService _loggerService;

		BackgroundWorker _worker;

		bool _lockWhileReadingValues = false;
		bool _runningMeasurement = false;
		bool _alreadyExecuted = false;

		object _lockSetValuesToAllCollections = new object();

		public LinearInterpolationViewPresenter(ILinearInterpolationView view, IEventAggregator eventAggregator, IZEvkitComm zEvkitComm, ILocalizationService localizationService,
			IBoardMemoryService boardMemoryService, IMessageService messageService, ICommunicationState communicationState, ILoggerService loggerService, IManager manager)
			: base(view)
		{
			Watcher.AssertNotNull(() => eventAggregator);
			Watcher.AssertNotNull(() => localizationService);
			Watcher.AssertNotNull(() => boardMemoryService);
			Watcher.AssertNotNull(() => zEvkitComm);
			Watcher.AssertNotNull(() => messageService);
			Watcher.AssertNotNull(() => communicationState);
			Watcher.AssertNotNull(() => loggerService);
			Watcher.AssertNotNull(() => manager);

			_eventAggregator = eventAggregator;
			_localizationService = localizationService;
			_boardMemoryService = boardMemoryService;
			_zEvkitComm = zEvkitComm;
			_messageService = messageService;
			_communicationState = communicationState;
			_loggerService = loggerService;
			_manager = manager;

			_eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(ExecuteClean);
			
			Initilize();
		}

		//Inicializacija...
		void Initilize()
		{
			_worker = new BackgroundWorker();
			_worker.DoWork += Worker_DoWork;
			_worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

			_eventAggregator.GetEvent<ReadClickEvent>().Subscribe(GetValuesFromCollections);
			_eventAggregator.GetEvent<WriteClickEvent>().Subscribe(GetValuesFromCollections);
			_eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(HandleCommunicationBusyEvent);

			//Stavljam komande na dugmice...
			var startMeasurementCommand = new DelegateCommand(ExecuteStartMeasurementCommand);
			ViewModel.StartMeasurement = startMeasurementCommand;

			var calculateCorrectionCommand = new DelegateCommand(CalculateCorrectionCommand);
			ViewModel.CalculateCorrection = calculateCorrectionCommand;

			HandleCommunicationBusyEvent("");

			//Restauriram vrednosti koje je korisnik kilkom, u ovom prozoru...
			RestoreLastConfigurationValues();

			//Prvi put citam vrednosti iz kolekcija...
			GetValuesFromCollections(1);

			//Izracunavam labele, nastalo usled moguceg kilka u nekom checkboxu...
			DetermineLabel();

			UpdateIdleValues();

			ViewModel.ButtonLabel = _localizationService.GetResourceString(@"LinearInterpolationViewPresenter.Button.Content.Start");

			// These are subscribed last, so the restored settings and the initial read do not echo
			// back into the settings or the memory images.
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			ViewModel.LinIntValues.CollectionChanged += LinIntValues_CollectionChanged;
			ViewModel.MeasuredValues.CollectionChanged += MeasuredValues_CollectionChanged;
		}

		//Mogucnost i onemogucavanje dugmeta Start/Stop Measurement
		void HandleCommunicationBusyEvent(string nothing)
		{
			// Start is enabled only in command mode, and only after both the command-mode and
			// non-command-mode reads have finished.
			if (_communicationState.ReadingNotInCMDModeFinished && _communicationState.ReadingInCMDModeFinished && _communicationState.InCMDMode)
				ViewModel.EnableStartMeasurementButton = true;
			else
				ViewModel.EnableStartMeasurementButton = false;
		}

		int LimitToRange(int value, int inclusiveMinimum, int inclusiveMaximum)
		{
			if (value < inclusiveMinimum) { return inclusiveMinimum; }
			if (value > inclusiveMaximum) { return inclusiveMaximum; }
			return value;
		}

		//Restauriram vrednosti ... nakon sto korisnik ponovo udje u prozor...
		void RestoreLastConfigurationValues()
		{
			ViewModel.EnSpatialDegreesIsChecked = _manager.Settings.UserSettings.LinearInterpolationPresenter.EnSpatialDegreesIsChecked;
			ViewModel.EnSpatialRawIsChecked = _manager.Settings.UserSettings.LinearInterpolationPresenter.EnSpatialRawIsChecked;
			ViewModel.SpatialIsHex = _manager.Settings.UserSettings.LinearInterpolationPresenter.SpatialIsHex;

			ViewModel.EnPos0DegreesIsChecked = _manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos0DegreesIsChecked;
			ViewModel.EnPos0RawIsChecked = _manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos0RawIsChecked;
			ViewModel.Pos0IsHex = _manager.Settings.UserSettings.LinearInterpolationPresenter.Pos0IsHex;

			ViewModel.EnPos1DegreesIsChecked = _manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos1DegreesIsChecked;
			ViewModel.EnPos1RawIsChecked = _manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos1RawIsChecked;
			ViewModel.Pos1IsHex = _manager.Settings.UserSettings.LinearInterpolationPresenter.Pos1IsHex;

			//Ucitavam stare unete vrednosti...
			ViewModel.MotionRange = _manager.Settings.SessionSettings.LinearInterpolationPresenter.motionRange;
			for (int i = 0; i < 9; i++)
				ViewModel.MeasuredValues[i] = _manager.Settings.SessionSettings.LinearInterpolationPresenter.measuredValues[i];
		}

		//Na promenu vrednosti se nesto izbrise i ponovo ucita...
		void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Mode and offset changes go to both memory images only when they come from the user,
			// not while values are being loaded.
			if (!_lockWhileReadingValues)
			{
				if (e.PropertyName == @"ChoosenCorrectionMode" || e.PropertyName == @"ChoosenAngleOffset")
				{
					//U slucaju promene da se i Label i graf ispravno azuriraju...
					DetermineLabel();

					if (e.PropertyName == @"ChoosenCorrectionMode")
						SetCorrModeToCollections();
					else
						SetAngleOffsetToCollections();

					UpdateIdleValues();
				}
			}

			switch (e.PropertyName)
			{
				// Switching units zeroes the shown value until the next poll refills it in the new
				// unit.
				case @"EnSpatialDegreesIsChecked":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.EnSpatialDegreesIsChecked = ViewModel.EnSpatialDegreesIsChecked;
					ViewModel.SpatialValue = 0;
					break;

				case @"EnSpatialRawIsChecked":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.EnSpatialRawIsChecked = ViewModel.EnSpatialRawIsChecked;
					ViewModel.SpatialValue = 0;
					break;

				case @"SpatialIsHex":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.SpatialIsHex = ViewModel.SpatialIsHex;
					break;

				case @"EnPos0DegreesIsChecked":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos0DegreesIsChecked = ViewModel.EnPos0DegreesIsChecked;
					ViewModel.Pos0Value = 0;
					break;

				case @"EnPos0RawIsChecked":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos0RawIsChecked = ViewModel.EnPos0RawIsChecked;
					ViewModel.Pos0Value = 0;
					break;

				case @"Pos0IsHex":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.Pos0IsHex = ViewModel.Pos0IsHex;
					break;

				case @"EnPos1DegreesIsChecked":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos1DegreesIsChecked = ViewModel.EnPos1DegreesIsChecked;
					ViewModel.Pos1Value = 0;
					break;

				case @"EnPos1RawIsChecked":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.EnPos1RawIsChecked = ViewModel.EnPos1RawIsChecked;
					ViewModel.Pos1Value = 0;
					break;

				case @"Pos1IsHex":
					_manager.Settings.UserSettings.LinearInterpolationPresenter.Pos1IsHex = ViewModel.Pos1IsHex;
					break;

				// The idle points depend on the range, so they are recomputed before the range is
				// stored in the session settings.
				case @"MotionRange":
					UpdateIdleValues();
					_manager.Settings.SessionSettings.LinearInterpolationPresenter.motionRange = ViewModel.MotionRange;
					break;
			}
		}

		//Ako je ChoosenCorrectionMode u stanju 1 labele se dupliraju, isto vazi i za offset...
		void DetermineLabel()
		{
			for (int i = 0; i < ViewModel.Labels.Count; i++)
				ViewModel.Labels[i] = 0d;

			//Ako je korekcija na 8 odeljka
			if (ViewModel.ChoosenCorrectionMode == 0)
			{
				//Offset ugao je na 0
				if (ViewModel.ChoosenAngleOffset == 0)
				{
					for (int i = 0; i < ViewModel.Labels.Count; i++)
						ViewModel.Labels[i] = ViewModel.Labels[i] + (45 * i);
				}
				//Offset ugao je na 1
				else
				{
					for (int i = 0; i < ViewModel.Labels.Count; i++)
						ViewModel.Labels[i] = ViewModel.Labels[i] + (45 * i + 22.5d);
				}
			}
			//Ako je ChoosenCorrectionMode u stanju 1 to jest 32 odeljka
			else
			{
				//Offset ugao je na 0
				if (ViewModel.ChoosenAngleOffset == 0)
				{
					for (int i = 0; i < ViewModel.Labels.Count; i++)
						ViewModel.Labels[i] = ViewModel.Labels[i] + (12.5d * i);
				}
				else
				{
					for (int i = 0; i < ViewModel.Labels.Count; i++)
						ViewModel.Labels[i] = ViewModel.Labels[i] + (12.5d * i + 6.25d);
				}
			}
		}

		//Kollekcija eksternih promenljivih...
		void LinIntValues_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// This waits for all nine coefficients, since the write reads indices 0-8.
			if (!_lockWhileReadingValues && ViewModel.LinIntValues.Count >= 9)
				SetValuesToAllCollections();
		}

		//Kolekcija internih promenljivih...
		void MeasuredValues_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (!_lockWhileReadingValues)
			{
				// NewStartingIndex is used directly as the coefficient index 0-8.
				if (!CalculateCoefficients(e.NewStartingIndex))
					_messageService.ShowInformation(_localizationService.GetResourceString(@"LinearInterpolationViewPresenter.Message.Error.Calculating"),
						SeverityEnum.Warning, false);
			}
		}

		//Kada se unese nova vrednost osa moze da se promeni i azuriram idle indicirane vrednosti...
		void UpdateIdleValues()
		{
			double temporary = 0;

			//Moja beta varijanta formule... svode se tacke (u ovom slucaju 9 tacaka) na interval 0-45deg...
			for (int i = 0; i < 9; i++)
			{
				//Offset ugao na 0
				if (ViewModel.ChoosenAngleOffset == 0)
					temporary = ((double)i * 45 / 360) * 65536;
				//Offset ugao na 1...
				else
					temporary = (((double)i * 45 / 360) + 0.0625) * 65536;

				//Da se zastitim od deljenja sa nulom...
				if (ViewModel.MotionRange != 0)
					ViewModel.IdleValues[i] = Math.Round((temporary / 65536) * ViewModel.MotionRange, 3);
				else
					ViewModel.IdleValues[i] = 0;
			}
		}
		
		//Racuni koeficijent na osnovu nove vrednosti koju je korisnik uneo...
		bool CalculateCoefficients(int coefIndex)
		{
			int calculatedValueBeforeSmallRange = 0;
			double temporary = 0;

			//Offset bit je na 0...
			if (ViewModel.ChoosenAngleOffset == 0)
				temporary = ((double)coefIndex * 45 / 360) * 65536;

			//U protivnom offset bit je na 1 sto podrazumeva skakanje za pola intervala u odnosu na offset 0, zbog toga dodajem 6.25%...
			else
				temporary = (((double)coefIndex * 45 / 360) + 0.0625) * 65536;

			// A zero motion range would divide by zero. The coefficient and the stored measured
			// value are then left unchanged and false is returned.
			if (ViewModel.MotionRange != 0)
			{
				// The expected position is i/8 of a turn in 16-bit units (i*8192), plus 4096 when
				// the angle offset is set. The deviation is divided by 32 and rounded. Example:
				// range 360, measured 46, i=1 gives 65536*46/360 = 8374.04, minus 8192 = 182.04,
				// divided by 32 = 5.69, which rounds to 6.
				calculatedValueBeforeSmallRange = (int)Math.Round(((65536 * ViewModel.MeasuredValues[coefIndex]) / ViewModel.MotionRange - temporary) / 32, 0);
				// The clamp keeps the magnitude within 7 bits, so WriteLinIntValues can store the
				// sign in bit 7 of a single byte.
				ViewModel.LinIntValues[coefIndex] = LimitToRange(calculatedValueBeforeSmallRange, -127, 127);

				//Posto prethodna komenda proverava opseg i security granicu dodeljuju direktno...
				_manager.Settings.SessionSettings.LinearInterpolationPresenter.measuredValues[coefIndex] = ViewModel.MeasuredValues[coefIndex];
			}
			else
				return false;

			return true;
		}
		
		void ExecuteStartMeasurementCommand()
		{
			// The same command toggles between start and stop. Starting while the worker is still
			// finishing its last pass would make RunWorkerAsync throw, so such a start is ignored.
			if (!_runningMeasurement && _worker.IsBusy)
				return;

			_runningMeasurement = !_runningMeasurement;

			if (_runningMeasurement)
			{
				// The tab is marked busy until Worker_RunWorkerCompleted clears it.
				_communicationState.ReadingInCMDModeTabFinished = false;
				_worker.RunWorkerAsync();
				ViewModel.ButtonLabel = _localizationService.GetResourceString(@"LinearInterpolationViewPresenter.Button.Content.Stop");
				ViewModel.MeasurementNotRunning = false;
			}
			else
			{
				ViewModel.ButtonLabel = _localizationService.GetResourceString(@"LinearInterpolationViewPresenter.Button.Content.Start");
				ViewModel.MeasurementNotRunning = true;
			}
		}

		//Komanda za racunanje korekcije...
		void CalculateCorrectionCommand()
		{
			_loggerService.LogData("New Linear Interpolation correction values calculated");

			//Na osnovu vrednosti na kojima se korisnik nalazi... izracuna za svih devet vrednosti i upise u file...
			for (int i = 0; i < 9; i++)
			{
				CalculateCoefficients(i);
			}

			SetValuesToAllCollections();
		}

		/// <summary>
		/// Each pass holds the DPU, reads D8 and the two registers after it, then runs the DPU
		/// again. Stopping only clears _runningMeasurement, so the loop ends after the current
		/// pass. A failed hold or run ends it at once with an error message.
		/// </summary>
		void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			do
			{
				if (_zEvkitComm.SendCommand("DPUHOLD"))
				{
					//Ocitavam reg. (D8, D9, DA)...
					bool readSuccessful;
					object[] registerValues = _zEvkitComm.ReadRegisters("D8", "uint", 3, out readSuccessful);

					// A failed read leaves the shown values as they were for this pass.
					if (readSuccessful)
					{
						//Kod spatial offset brojeva znak je maksimalan broj...
						if (ViewModel.EnSpatialDegreesIsChecked)
							ViewModel.SpatialValue = (uint)((uint)registerValues[0] / 65535d * 360d);
						else
							ViewModel.SpatialValue = (uint)(registerValues[0]);

						if (ViewModel.EnPos0DegreesIsChecked)
							ViewModel.Pos0Value = (uint)((uint)registerValues[1] / 65535d * 360d);
						else
							ViewModel.Pos0Value = (uint)(registerValues[1]);

						if (ViewModel.EnPos1DegreesIsChecked)
							ViewModel.Pos1Value = (uint)((uint)registerValues[2] / 65535d * 360d);
						else
							ViewModel.Pos1Value = (uint)(registerValues[2]);
					}

					if (!_zEvkitComm.SendCommand("DPURUN"))
					{
						_messageService.ShowInformation(_localizationService.GetResourceString(
							@"AmplitudeOffsetViewPresenter.Message.Error.StartingInternalMeasurement"), SeverityEnum.Error, true);
						return;
					}
				}
				else
				{
					_messageService.ShowInformation(_localizationService.GetResourceString(
						@"AmplitudeOffsetViewPresenter.Message.Error.StoppingInternalMeasurement"), SeverityEnum.Error, true);
					return;
				}
			} while (_runningMeasurement);
		}

		//Kada se DoWork funkcija zavrsi ova funkcija se poziva...
		void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// This clears the busy state set when the measurement was started, whether the loop
			// ended normally or on an error.
			_communicationState.ReadingInCMDModeTabFinished = true;
		}

		//Upisujem PR16-PR18 ili PR68-PR6A u GLOBAL ili SESSION file...
		void SetValuesToAllCollections()
		{
			// This lock serialises writers to the memory images.
			lock (_lockSetValuesToAllCollections)
			{
				for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
				{
					SetValuesToCollections(i);
				}
			}
		}

		//Svaki put kada se izabere nov tabcontrol iz kolekcije se citaju nove vrednosti i azurira prozor...
		void GetValuesFromCollections(int memoryType)
		{
			//Ako dodjem do broja 8 prekidam foreach zato sto sam pronasao sve registre u lin mem komandi...
			int parametersFound = 0;

			//Sluzi mi da pristupim Global ili Session fajlu...
			int memTypeIndex = 1;

			// While this flag is set, ViewModel_PropertyChanged does not write the loaded mode and
			// offset back into the memory images.
			_lockWhileReadingValues = true;

			// This always reads the session image (index 1). The memoryType argument is not used
			// for the lookup.
			for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers.Count; i++)
			{
				if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Name == @"LinInt0")
				{
					ExtractLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Value, 0);
					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Name == @"LinInt1")
				{
					ExtractLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Value, 1);
					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Name == @"LinInt2")
				{
					ExtractLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Value, 2);
					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Name == @"LinInt3")
				{
					ExtractLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Value, 3);
					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Name == @"LinInt4")
				{
					ExtractLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Value, 4);
					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Name == @"Cal_mode")
				{
					// The correction mode is bit 8 of Cal_mode. For example, 0x0100 gives 1 and
					// 0x00FF gives 0.
					ViewModel.ChoosenCorrectionMode = (Convert.ToInt32(_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].Value, 16) & 0x100);
					ViewModel.ChoosenCorrectionMode >>= 8;
					parametersFound++;

					for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].RegisterBits.Count; j++)
					{
						if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].RegisterBits[j].Name == @"Corr_mod")
						{
							ViewModel.CorrModVisible = true;
							parametersFound++;
						}
						else if (_boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].RegisterBits[j].Name == @"Angle_off")
						{
							ViewModel.ChoosenAngleOffset = _boardMemoryService.ReadFileMemoryTypes[memTypeIndex].Registers[i].RegisterBits[j].Value;
							parametersFound++;
						}
					}
				}

				// Eight hits means five LinInt registers, Cal_mode, and its two bits, so the scan
				// can stop early.
				if (parametersFound == 8)
					break;
			}

			_lockWhileReadingValues = false;
		}

		//Upisuje promenljive koje se nalaze u prozoru u kolekciju, kada se to desi pritiskom na Write ili dodirom tacke...
		void SetCorrModeToCollections()
		{
			//GLOBAL FILE...
			_boardMemoryService.ReadFileMemoryTypes[0].Registers.First(r => r.Name == @"Cal_mode").RegisterBits.First(b => b.Name == @"Corr_mod").Value = ViewModel.ChoosenCorrectionMode;
			//SESSION FILE...
			_boardMemoryService.ReadFileMemoryTypes[1].Registers.First(r => r.Name == @"Cal_mode").RegisterBits.First(b => b.Name == @"Corr_mod").Value = ViewModel.ChoosenCorrectionMode;
		}

		//Upisuje promenljive koje se nalaze u prozoru u kolekciju, kada se to desi pritiskom na Write ili dodirom tacke...
		void SetAngleOffsetToCollections()
		{
			//GLOBAL FILE...
			_boardMemoryService.ReadFileMemoryTypes[0].Registers.First(r => r.Name == @"Cal_mode").RegisterBits.First(b => b.Name == @"Angle_off").Value = ViewModel.ChoosenAngleOffset;
			//SESSION FILE...
			_boardMemoryService.ReadFileMemoryTypes[1].Registers.First(r => r.Name == @"Cal_mode").RegisterBits.First(b => b.Name == @"Angle_off").Value = ViewModel.ChoosenAngleOffset;
		}

		//Upisuje promenljive koje se nalaze u prozoru u kolekciju, kada se to desi pritiskom na Write ili dodirom tacke...
		void SetValuesToCollections(int memType)
		{
			//Ako se jednom kada pronadje sve registre prekine petlja zbog performansi...
			int parametersFound = 0;

			for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[memType].Registers.Count; i++)
			{
				if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == @"LinInt0")
				{
					_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value = WriteLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value, 0);

					parametersFound++;

				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == @"LinInt1")
				{
					_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value = WriteLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value, 1);

					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == @"LinInt2")
				{
					_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value = WriteLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value, 2);

					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == @"LinInt3")
				{
					_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value = WriteLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value, 3);

					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == @"LinInt4")
				{
					_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value = WriteLinIntValues(_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value, 4);

					parametersFound++;
				}
				else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == @"Cal_mode")
				{
					for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++)
					{
						if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == @"Corr_mod")
						{
							_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = ViewModel.ChoosenCorrectionMode;
							parametersFound++;
						}
						else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == @"Angle_off")
						{
							_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = ViewModel.ChoosenAngleOffset;
							parametersFound++;
						}
					}
				}

				// Seven hits means five LinInt registers plus the two Cal_mode bits. Cal_mode
				// itself is not counted here.
				if (parametersFound == 7)
					break;
			}
		}

		//Izvlaci iz longa na osnovu vrednosti registra 0-9 idu brojevi a A-F oznacavaju minus broj 3 bajta su pozitivni a jedan negativan...
		void ExtractLinIntValues(string registerValue, int linIntRegisterNumber)
		{
			// A string that is too short or is not hex is ignored, and the coefficients keep their
			// previous values.
			try
			{
				//Prvo dodele broj registra a zatim ide Indicirana Vrednost od 0x00-0x7F...
				int temporaryValue = Int32.Parse(registerValue.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
				int temporaryValue2 = Int32.Parse(registerValue.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);

				int signBit = temporaryValue & 0x80;

				temporaryValue &= 0x7F;

				if (signBit == 0)
				{
					ViewModel.LinIntValues[linIntRegisterNumber * 2] = temporaryValue;
				}
				else
				{
					ViewModel.LinIntValues[linIntRegisterNumber * 2] = (-1) * temporaryValue;
				}

				//4 ostali imaju 2 vrednosti...
				if (linIntRegisterNumber < 4)
				{
					int signBit2 = temporaryValue2 & 0x80;

					temporaryValue2 &= 0x7F;

					if (signBit2 == 0)
					{
						ViewModel.LinIntValues[1 + (linIntRegisterNumber * 2)] = temporaryValue2;
					}
					else
					{
						ViewModel.LinIntValues[1 + (linIntRegisterNumber * 2)] = (-1) * temporaryValue2;
					}
				}
			}
			catch
			{

			}
		}

		//Manja je mogucnost kod od ovih insert da let ocitavanja greske ako neki file nije dobro ucitan ...
		string WriteLinIntValues(string registerValue, int linIntRegisterNumber)
		{
			StringBuilder strBuilder = new StringBuilder(registerValue);
			int temporaryValue;

			//Uklanjam 3 i 4 bajt tj. retardiran paritet i vrednost u registru koji hocu da smenim...
			strBuilder.Remove(2, 2);

			#region Writing thirds least significant byte...
			//Ako je broj negativan...
			if (ViewModel.LinIntValues[0 + (linIntRegisterNumber * 2)] < 0)
			{
				temporaryValue = ViewModel.LinIntValues[0 + (linIntRegisterNumber * 2)] * (-1);

				// This is the inverse of ExtractLinIntValues: -5 becomes 0x85, written as "85". It
				// relies on the magnitude being 127 or less.
				temporaryValue |= 0x80;

				strBuilder.Insert(2, temporaryValue.ToString("X2"));
			}
			else
			{
				strBuilder.Insert(2, ViewModel.LinIntValues[0 + (linIntRegisterNumber * 2)].ToString("X2"));
			}
			#endregion

			//4 forme imaju 2 vrednosti...
			if (linIntRegisterNumber < 4)
			{
				strBuilder.Remove(0, 2);
				#region Writing senond least significant byte...
				//Ako je broj negativan...
				if (ViewModel.LinIntValues[1 + (linIntRegisterNumber * 2)] < 0)
				{
					temporaryValue = ViewModel.LinIntValues[1 + (linIntRegisterNumber * 2)] * (-1);

					temporaryValue |= 0x80;

					strBuilder.Insert(0, temporaryValue.ToString("X2"));
				}
				else
				{
					strBuilder.Insert(0, ViewModel.LinIntValues[1 + (linIntRegisterNumber * 2)].ToString("X2"));
				}
				#endregion
			}

			return strBuilder.ToString();
		}

		void ExecuteClean(string obj)
		{
			// Leaving the view unsubscribes once, guarded by _alreadyExecuted, and stops a running
			// measurement. Coming back runs Initilize again, which creates a new worker and
			// subscribes again.
			if (obj.ToString() != @"LinearInterpolationView")
			{
				if (!_alreadyExecuted)
				{
					_eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(GetValuesFromCollections);
					_eventAggregator.GetEvent<WriteClickEvent>().Unsubscribe(GetValuesFromCollections);
					_eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
					ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
					ViewModel.LinIntValues.CollectionChanged -= LinIntValues_CollectionChanged;
					ViewModel.MeasuredValues.CollectionChanged -= MeasuredValues_CollectionChanged;

					if (_runningMeasurement)
						ExecuteStartMeasurementCommand();

					_alreadyExecuted = true;
				}
			}
			else
			{
				_alreadyExecuted = false;
				Initilize();
			}
		}

		protected override void Clean()
		{
			// This is the final teardown, which also drops the view-change subscription that
			// ExecuteClean relies on.
			_eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(ExecuteClean);

			_eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(GetValuesFromCollections);
			_eventAggregator.GetEvent<WriteClickEvent>().Unsubscribe(GetValuesFromCollections);
			_eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
			ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			ViewModel.LinIntValues.CollectionChanged -= LinIntValues_CollectionChanged;
			ViewModel.MeasuredValues.CollectionChanged -= MeasuredValues_CollectionChanged;
		}
	}
}
