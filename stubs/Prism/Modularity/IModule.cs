// Stand-in for Prism 4's IModule (Microsoft.Practices.Prism.Modularity), written from the calls of this tree.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A module: the bootstrapper creates it through the container and calls Initialize.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Registers the module's types and places its views.
        /// </summary>
        void Initialize();
    }
}
