// Stand-in for Prism 4's region interfaces (Microsoft.Practices.Prism.Regions), written from the calls of this tree.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Holds the regions of the application by name.
    /// </summary>
    public interface IRegionManager
    {
        /// <summary>
        /// Gets the regions, by name.
        /// </summary>
        IRegionCollection Regions { get; }
    }

    /// <summary>
    /// The regions of a region manager, by name.
    /// </summary>
    public interface IRegionCollection
    {
        /// <summary>
        /// Gets the region of this name. A region not yet declared in XAML is made here and shows
        /// its views once its control is declared.
        /// </summary>
        IRegion this[string regionName] { get; }
    }

    /// <summary>
    /// A named place in the UI that shows views.
    /// </summary>
    public interface IRegion
    {
        /// <summary>
        /// Gets the views shown now: the last added view of a ContentControl region, every view of
        /// an ItemsControl region.
        /// </summary>
        IViewsCollection ActiveViews { get; }

        /// <summary>
        /// Adds a view to the region and shows it.
        /// </summary>
        void Add(object view);

        /// <summary>
        /// Removes a view from the region.
        /// </summary>
        void Remove(object view);
    }

    /// <summary>
    /// A read-only set of views.
    /// </summary>
    public interface IViewsCollection : IEnumerable<object>
    {
    }
}
