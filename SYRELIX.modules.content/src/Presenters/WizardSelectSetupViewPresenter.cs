/*
 * Drives the wizard step where the user picks a rotation setup. The constructor binds a command to
 * the view model and subscribes to the calibration-view event, and Clean removes that
 * subscription. Each choice highlights one option in the view model and publishes the choice as
 * "0" or "1" on SetupChosenEvent.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using SYRELIX.infrastructure;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.services.Events;

namespace SYRELIX.modules.content.Presenters
{
    internal class WizardSelectSetupViewPresenter : PresenterDisposibleBase<IWizardSelectSetupView, WizardSelectSetupViewModel>
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;

        #endregion // Fields

        #region Constructors
        public WizardSelectSetupViewPresenter(IEventAggregator eventAggregator, IWizardSelectSetupView view)
            : base(view)
        {
            // The aggregator is checked before storage because every later event call goes through
            // it.
            Watcher.AssertNotNull(() => eventAggregator);
            this._eventAggregator = eventAggregator;
            // This subscription lasts until Clean runs.
            this._eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Subscribe(ExecuteClean);
            DelegateCommand<string> calibrationSetupChosenCommand = new DelegateCommand<string>(CalibrationSetupChosenCommand);
            this.ViewModel.CalibrationSetupChosenCommand = calibrationSetupChosenCommand;
            // These are the starting flag values for the view.
            this.ViewModel.IsNotRAA2P2551 = true;
            this.ViewModel.IsRAA2P2551 = false;
        }
        #endregion // Constructors

        private void ExecuteClean(string obj)
        {
            if (obj.ToString() != "SelectSetupView")
            {
            }
        }

        public void CalibrationSetupChosenCommand(string choice)
        {
            // Only the exact string "0" selects hand rotation. Any other value, such as "1", "2"
            // or an empty string, takes the motor branch and publishes "1".
            if (choice == "0")
            {
                // exec SetupChosen with which Setup selected here 
                Console.WriteLine("Hand Rotation Setup Selected");
                // The selected option gets the accent brush and thickness 2, and the other gets
                // Gray and 1.
                this.ViewModel.RotatedByMotorBrush = "Gray";
                this.ViewModel.RotatedByMotorThickness = "1";
                this.ViewModel.RotatedByHandBrush = "#302c9c";
                this.ViewModel.RotatedByHandThickness = "2";
                this._eventAggregator.GetEvent<SetupChosenEvent>().Publish("0");
            }
            else
            {
                Console.WriteLine("Motor Setup Selected");
                this.ViewModel.RotatedByMotorBrush = "#302c9c";
                this.ViewModel.RotatedByMotorThickness = "2";
                this.ViewModel.RotatedByHandBrush = "Gray";
                this.ViewModel.RotatedByHandThickness = "1";
                this._eventAggregator.GetEvent<SetupChosenEvent>().Publish("1");
            }
        }


        #region Overrides

        /// <summary>
        /// Perform clean operations
        /// </summary>
        protected override void Clean()
        {
            // This passes the same handler that was subscribed in the constructor so the
            // subscription is removed.
            this._eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Unsubscribe(ExecuteClean);
        }

        #endregion // Overrides
    }
}
