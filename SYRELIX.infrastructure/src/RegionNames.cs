namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Gets the default prism region names used in the application.
    /// </summary>
    public static class RegionNames
    {
        /// <summary>
        /// The main region of the shell
        /// </summary>
        public const string MainRegion = "MainRegion";

        /// <summary>
        /// The project collection region in the main region of the shell
        /// </summary>
        public const string ProjectCollectionRegion = "ProjectCollectionRegion";

        /// <summary>
        /// The navigation region in the main region of the shell
        /// </summary>
        public const string NavigationRegion = "NavigationRegion";

        /// <summary>
        /// The shell content banner region in the main region of the shell
        /// </summary>
        public const string MenuBannerRegion = "MenuBannerRegion";

        /// <summary>
        /// The function region in the shell footerregion,where all function bussiness logic should be initiated
        /// </summary>
        public const string FunctionRegion = "FunctionRegion";

        /// <summary>
        /// The active device region in the footerregion
        /// </summary>
        public const string ActiveDeviceRegion = "ActiveDeviceRegion";

        /// <summary>
        /// The shell content region in the main region of the shell
        /// </summary>
        public const string ShellContentRegion = "ShellContentRegion";

        /// <summary>
        /// The common content region in the main region of the shell
        /// </summary>
        public const string ContentRegion = "ContentRegion";

        /// <summary>
        /// The statusbar region in main region of the shell
        /// </summary>
        public const string StatusbarRegion = "StatusbarRegion";

        /// <summary>
        /// The shell content region scroll in the shell
        /// </summary>
        public const string ShellContentRegionScrollViewer = "ShellContentRegionScrollViewer";

        /// <summary>
        /// The shell content region without scroll in the shell
        /// used for report templates
        /// </summary>
        public const string ShellContentRegionWithOutScrollViewer = "ShellContentRegionWithOutScrollViewer";
    }
}
