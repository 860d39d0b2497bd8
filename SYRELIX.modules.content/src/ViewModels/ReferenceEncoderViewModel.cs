/*
 * Exposes reference encoder configuration, live readings, a plot model and six button commands as
 * bindable properties for a view. Each getter returns its backing field. Each setter stores the
 * value unchanged and raises a change notification for that one property only. No property is
 * derived from another, so nothing is recomputed here. The commands are not created in this class
 * and stay null until code outside it assigns them.
 */
using SYRELIX.infrastructure;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows.Input;
using System.Windows;
using System.Security.Policy;
using SYRELIX.services;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the reference encoder settings, the current reading and the plot, plus the commands
    /// bound to the encoder buttons. Each setter announces its change so the screen updates.
    /// </summary>
    public class ReferenceEncoderViewModel: ViewModelBase
    {
        #region Private Fields
        /// <summary>
        /// Stays null until a model is assigned through PlotModel.
        /// </summary>
        private PlotModel _plotModel;
        /// <summary>
        /// Defaults to 0 until a value is entered or read.
        /// </summary>
        private uint _pulsesPerRotation = 0;
        /// <summary>
        /// Unsigned like the pulse count, so negative settings cannot be stored; both also default
        /// to 0.
        /// </summary>
        private uint _electricalPeriods = 0;
        private uint _zeroPosition = 0;
        /// <summary>
        /// Signed, unlike the configuration values above, so the count can hold negative readings.
        /// </summary>
        private int _encoderCount = 0;
        /// <summary>
        /// A whole-number angle held as a signed int, so it can be negative, and stored
        /// independently of the count.
        /// </summary>
        private int _encoderAngle = 0;
        /// <summary>
        /// All six command fields start null and are filled only through their property setters.
        /// </summary>
        private ICommand _pulsesPerRotationCommand;
        private ICommand _scaleToElectricalPeriodsCommand;
        private ICommand _zeroPositionCommand;
        private ICommand _readEncoderCommand;
        private ICommand _startCommand;
        private ICommand _stopCommand;

        #endregion

        #region Public Properties
        /// <summary>
        /// Replacing the whole model raises a notification. Changes made inside the existing model
        /// raise none.
        /// </summary>
        public PlotModel PlotModel
        {
            get { return _plotModel; }

            set
            {
                _plotModel = value;
                RaisePropertyChanged(() => PlotModel);
            }
        }

        public uint PulsesPerRotation
        {
            get { return _pulsesPerRotation; }

            set
            {
                // Any uint is accepted, including 0, with no range or equality check, so assigning
                // the current value again still raises a notification.
                _pulsesPerRotation = value;
                RaisePropertyChanged(() => PulsesPerRotation);
            }
        }

        public uint ElectricalPeriods
        {
            get { return _electricalPeriods; }

            set
            {
                _electricalPeriods = value;
                RaisePropertyChanged(() => ElectricalPeriods);
            }
        }

        public uint ZeroPosition
        {
            get { return _zeroPosition; }

            set
            {
                _zeroPosition = value;
                RaisePropertyChanged(() => ZeroPosition);
            }
        }
        public int EncoderCount
        {
            get { return _encoderCount; }

            set
            {
                // Setting the count leaves EncoderAngle untouched; code that updates the reading
                // must set both for them to agree.
                _encoderCount = value;
                RaisePropertyChanged(() => EncoderCount);
            }
        }
        public int EncoderAngle
        {
            get { return _encoderAngle; }

            set
            {
                _encoderAngle = value;
                RaisePropertyChanged(() => EncoderAngle);
            }
        }
        #endregion

        #region Commands Properties

        public ICommand PulsesPerRotationCommand
        {
            get { return _pulsesPerRotationCommand; }
            set
            {
                // Replacing a command raises a notification so a bound button switches to the new
                // command.
                _pulsesPerRotationCommand = value;
                RaisePropertyChanged(() => PulsesPerRotationCommand);
            }
        }

        public ICommand ScaleToElectricalPeriodsCommand
        {
            get { return _scaleToElectricalPeriodsCommand; }
            set
            {
                _scaleToElectricalPeriodsCommand = value;
                RaisePropertyChanged(() => ScaleToElectricalPeriodsCommand);
            }
        }

        public ICommand ZeroPositionCommand
        {
            get { return _zeroPositionCommand; }
            set
            {
                _zeroPositionCommand = value;
                RaisePropertyChanged(() => ZeroPositionCommand);
            }
        }

        public ICommand ReadEncoderCommand
        {
            get { return _readEncoderCommand; }
            set
            {
                _readEncoderCommand = value;
                RaisePropertyChanged(() => ReadEncoderCommand);
            }
        }
        /// <summary>
        /// Start and Stop are separate commands, and this class tracks no running state, so nothing
        /// here prevents both being invoked.
        /// </summary>
        public ICommand StartCommand
        {
            get { return _startCommand; }
            set
            {
                _startCommand = value;
                RaisePropertyChanged(() => StartCommand);
            }
        }
        public ICommand StopCommand
        {
            get { return _stopCommand; }
            set
            {
                // A null value is stored as is, leaving bindings to StopCommand with no command to
                // run.
                _stopCommand = value;
                RaisePropertyChanged(() => StopCommand);
            }
        }
        #endregion
    }
}
