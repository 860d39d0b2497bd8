using SYRELIX.domain.Enums;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// The mode the GUI runs in, shared by every screen.
    /// </summary>
    public static class GuiModeManager
    {
        /// <summary>
        /// Starts as the enum's default value (Expert); screens show their debug parts only in
        /// GuiModes.DEBUG.
        /// </summary>
        public static GuiModes GuiMode { get; set; }
    }
}
