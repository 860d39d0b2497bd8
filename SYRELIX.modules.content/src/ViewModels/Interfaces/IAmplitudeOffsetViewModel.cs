namespace SYRELIX.modules.content.ViewModels.Interfaces
{
    /// <summary>
    /// Marker of the amplitude offset view model; no caller uses a member through it.
    /// </summary>
    public interface IAmplitudeOffsetViewModel
    {
    }
}
