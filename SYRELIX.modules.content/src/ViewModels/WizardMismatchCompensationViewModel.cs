/*
 * Holds the bindable state of the mismatch compensation step and computes nothing itself.
 * Amplitudes, the derived mismatch and gains, the sampling inputs, a status text and the
 * calibration command are all written from outside, and each setter raises a change notice so a
 * bound view refreshes. The plot setter is the exception: it stays silent when the same instance
 * is assigned again. Start and Stop visibility are one field read two ways, while the Vpkpk and
 * RMS display flags are two separate fields.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;
using SYRELIX.infrastructure;
using CommonServiceLocator;
using System.Windows.Controls;
using System.Windows;
using OxyPlot;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// State of the mismatch compensation step: sine and cosine amplitudes as Vpkpk or RMS, the
    /// resulting gains and a plot.
    /// </summary>
    public class WizardMismatchCompensationViewModel : ViewModelBase
    {
        #region Properties
        #region private
        /// <summary>
        /// Starts true while _ShowRmsFields starts false; if a caller sets only one of the two
        /// flags, both field sets can end up shown, or both hidden, at once.
        /// </summary>
        private bool _ShowVpkpkFields = true;
        /// <summary>
        /// Starts at 1 so a first run covers one period; the Periods setter accepts 0 without a
        /// check.
        /// </summary>
        private uint _Periods = 1;
        /// <summary>
        /// Empty until a status message is written.
        /// </summary>
        private string _CurrentAction = "";
        /// <summary>
        /// True at start, so Start is shown and Stop, read as the inverse of this field, is hidden.
        /// </summary>
        private bool _StartCalibrationVisibility = true;
        #endregion private
        #region public
        /// <summary>
        /// Start and Stop share one field. Both notices are raised from either setter so the two
        /// buttons are never visible together.
        /// </summary>
        public bool StartCalibrationVisibility
        {
            get
            {
                return _StartCalibrationVisibility;
            }
            set
            {
                _StartCalibrationVisibility = value;
                RaisePropertyChanged(() => StartCalibrationVisibility);
                RaisePropertyChanged(() => StopCalibrationVisibility);
            }
        }
        public bool StopCalibrationVisibility
        {
            get
            {
                return !_StartCalibrationVisibility;
            }
            set
            {
                // Stores the inverse, so writing true here sets the shared field to false and both
                // bound buttons flip together.
                _StartCalibrationVisibility = !value;
                RaisePropertyChanged(() => StartCalibrationVisibility);
                RaisePropertyChanged(() => StopCalibrationVisibility);
            }
        }
        /// <summary>
        /// No initializer, so it starts at 0.0 like the other measured values.
        /// </summary>
        private double _PointsPerPeriod;
        public double PointsPerPeriod
        {
            get => _PointsPerPeriod;
            set { _PointsPerPeriod = value; RaisePropertyChanged(() => PointsPerPeriod); }
        }
        public uint Periods
        {
            get
            {
                return _Periods;
            }
            set
            {
                _Periods = value;
                RaisePropertyChanged(() => Periods);
            }
        }
        /// <summary>
        /// Vpkpk and RMS values live in separate fields; setting one form never updates the other,
        /// so a caller has to write both when it wants them to agree.
        /// </summary>
        private double _SinVpkpk = 0.0;
        public double SinVpkpk
        {
            get
            {
                return _SinVpkpk;
            }
            set
            {
                _SinVpkpk = value;
                RaisePropertyChanged(() => SinVpkpk);
            }
        }
        private double _CosVpkpk = 0.0;
        public double CosVpkpk
        {
            get
            {
                return _CosVpkpk;
            }
            set
            {
                _CosVpkpk = value;
                RaisePropertyChanged(() => CosVpkpk);
            }
        }
        private double _SinRms = 0.0;
        public double SinRms
        {
            get
            {
                return _SinRms;
            }
            set
            {
                _SinRms = value;
                RaisePropertyChanged(() => SinRms);
            }
        }
        private double _CosRms = 0.0;
        public double CosRms
        {
            get
            {
                return _CosRms;
            }
            set
            {
                _CosRms = value;
                RaisePropertyChanged(() => CosRms);
            }
        }
        /// <summary>
        /// The Vpkpk and RMS field sets are switched on their own. They start with Vpkpk shown and
        /// RMS hidden, and neither setter changes the other.
        /// </summary>
        public bool ShowVpkpkFields
        {
            get
            {
                return _ShowVpkpkFields;
            }
            set
            {
                _ShowVpkpkFields = value;
                RaisePropertyChanged(() => ShowVpkpkFields);
            }
        }
        private bool _ShowRmsFields = false;
        public bool ShowRmsFields
        {
            get
            {
                return _ShowRmsFields;
            }
            set
            {
                _ShowRmsFields = value;
                RaisePropertyChanged(() => ShowRmsFields);
            }
        }
        /// <summary>
        /// Mismatch and both gains start at 0.0 from the field default and only change when a
        /// caller writes them.
        /// </summary>
        private double _Mismatch;
        public double Mismatch
        {
            get
            {
                return _Mismatch;
            }
            set
            {
                _Mismatch = value;
                RaisePropertyChanged(() => Mismatch);
            }
        }
        private double _R1Gain;
        public double R1Gain
        {
            get
            {
                return _R1Gain;
            }
            set
            {
                _R1Gain = value;
                RaisePropertyChanged(() => R1Gain);
            }
        }
        private double _R2Gain;
        public double R2Gain
        {
            get
            {
                return _R2Gain;
            }
            set
            {
                _R2Gain = value;
                RaisePropertyChanged(() => R2Gain);
            }
        }
        public string CurrentAction
        {
            get => _CurrentAction;
            set { _CurrentAction = value; RaisePropertyChanged(() => CurrentAction); }
        }

        /// <summary>
        /// Null until a model is assigned, so a bound plot view has nothing to draw at first.
        /// </summary>
        private PlotModel _plotModel;
        /// <summary>
        /// Notifies only when a different PlotModel instance is assigned. Changing series inside
        /// the same model raises nothing here, so the plot has to be invalidated on the model
        /// itself.
        /// </summary>
        public PlotModel PlotModel
        {
            get => _plotModel;
            // Compares references, not contents: assigning a new model with identical series still
            // notifies, and assigning null when the field is already null does not.
            set { if (!Object.ReferenceEquals(_plotModel, value)) { _plotModel = value; RaisePropertyChanged(() => PlotModel); } }
        }
        #endregion public

        #region Commands
        /// <summary>
        /// Null until assigned from outside; the setter's notice lets a later assignment reach a
        /// bound button.
        /// </summary>
        private ICommand _CalibrationCommand;
        public ICommand CalibrationCommand
        {
            get => _CalibrationCommand;
            set
            {
                _CalibrationCommand = value;
                RaisePropertyChanged(() => CalibrationCommand);
            }
        }
        #endregion Commands
        #endregion Properties
    }
}
