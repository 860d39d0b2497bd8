namespace SYRELIX.domain.Enums
{
    public enum SeverityEnum
    {
        /// <summary>
        /// The members are ordered by how visible the message is, from log only up to a box the
        /// user must acknowledge. The numbers they get from this order are 0, 1 and 2.
        /// </summary>
        LogEntry, // Message 	will be logged and ends up in the LogFile.
        StatusbarEntry, // 	Message will be displayed in the GUI, but no user interaction is required.
        MessageBox, // Message will be displayed in the GUI requiring the user to acknowledge

        /// <summary>
        /// The graded names callers use are aliases of the three levels above, so each one routes
        /// like the level it names: only to the log file,
        /// </summary>
        Severity1 = LogEntry,
        /// <summary>
        /// to the status bar,
        /// </summary>
        Low = StatusbarEntry,
        /// <summary>
        /// or to a message box the user must acknowledge.
        /// </summary>
        Info = MessageBox,
        Information = MessageBox,
        Monitor = MessageBox,
        Medium = MessageBox,
        Warning = MessageBox,
        Error = MessageBox,
        ERROR = MessageBox,
        Critical = MessageBox
    }

    /// <summary>
    /// Expert is first, so it is this enum's default value (0).
    /// </summary>
    public enum GuiModes {  Expert , Normal, DEBUG };


}
