/*
 * Holds the bindable state of the offset compensation step and computes nothing itself. The
 * measured sine and cosine offsets, the R1 and R2 results, the sampling inputs, a status text and
 * an OxyPlot model are all written from outside. Each setter raises a change notice so a bound
 * view refreshes, except that the plot setter skips the notice when the same instance is
 * reassigned. Start and Stop visibility are one field read two ways, and the period input has a
 * visibility flag of its own.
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
    /// State of the offset compensation step: measured sine and cosine offsets, the R1 and R2
    /// offsets and a plot.
    /// </summary>
    public class WizardOffsetCompensationViewModel : ViewModelBase
    {
        #region Properties
        #region private
        /// <summary>
        /// Starts at 1; the Periods setter takes any uint, 0 included, without a check.
        /// </summary>
        private uint _Periods = 1;
        /// <summary>
        /// Starts true, so the period input is shown until a caller hides it.
        /// </summary>
        private bool _periodsVisibility = true;
        private string _CurrentAction = "";
        /// <summary>
        /// Shared by Start and Stop: true shows Start and, through the inverted getter, hides Stop.
        /// </summary>
        private bool _StartCalibrationVisibility = true;
        #endregion private
        #region public
        /// <summary>
        /// Both visibilities are raised from either setter because Stop is computed as the inverse
        /// of the same field.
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
                // Stores the inverse, so writing true for Stop leaves the field false and hides
                // Start.
                _StartCalibrationVisibility = !value;
                RaisePropertyChanged(() => StartCalibrationVisibility);
                RaisePropertyChanged(() => StopCalibrationVisibility);
            }
        }
        /// <summary>
        /// No initializer, so it starts at 0.0.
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
        /// Measured and result offsets all start at 0.0 and change only when callers write them;
        /// none of these setters updates another offset.
        /// </summary>
        private double _SinOffset = 0.0;
        public double SinOffset
        {
            get
            {
                return _SinOffset;
            }
            set
            {
                _SinOffset = value;
                RaisePropertyChanged(() => SinOffset);
            }
        }
        private double _CosOffset = 0.0;
        public double CosOffset
        {
            get
            {
                return _CosOffset;
            }
            set
            {
                _CosOffset = value;
                RaisePropertyChanged(() => CosOffset);
            }
        }
        private double _R1Offset = 0.0;
        public double R1Offset
        {
            get
            {
                return _R1Offset;
            }
            set
            {
                _R1Offset = value;
                RaisePropertyChanged(() => R1Offset);
            }
        }
        private double _R2Offset = 0.0;
        public double R2Offset
        {
            get
            {
                return _R2Offset;
            }
            set
            {
                _R2Offset = value;
                RaisePropertyChanged(() => R2Offset);
            }
        }
        public string CurrentAction
        {
            get => _CurrentAction;
            set { _CurrentAction = value; RaisePropertyChanged(() => CurrentAction); }
        }
        /// <summary>
        /// Lets the view hide the period count input on its own, separate from the Start and Stop
        /// buttons.
        /// </summary>
        public bool PeriodsVisibility
        {
            get
            {
                return _periodsVisibility;
            }
            set
            {
                _periodsVisibility = value;
                RaisePropertyChanged(() => PeriodsVisibility);
            }
        }

        /// <summary>
        /// Null until assigned, so a bound plot has no model to draw at first.
        /// </summary>
        private PlotModel _plotModel;
        /// <summary>
        /// Reassigning the same instance raises no notice, so the view does not rebind to an
        /// unchanged model.
        /// </summary>
        public PlotModel PlotModel
        {
            get => _plotModel;
            set { if(!Object.ReferenceEquals(_plotModel, value)) { _plotModel = value; RaisePropertyChanged(() => PlotModel); } }
        }

        #endregion public

        #region Commands
        /// <summary>
        /// Null until assigned from outside; the notice in the setter lets a late assignment reach
        /// a bound button.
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
