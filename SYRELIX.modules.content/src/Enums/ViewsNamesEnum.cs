namespace SYRELIX.modules.content
{
    /// <summary>
    /// Names of the calibration wizard's step views, as CurrentCalibrationViewEvent carries them.
    /// </summary>
    public enum ViewsNamesEnum
    {
        GainStageCalibrationView
    }
}
