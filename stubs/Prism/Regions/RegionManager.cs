// Stand-in for Prism 4's RegionManager (Microsoft.Practices.Prism.Regions), written from the calls of this tree.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Holds the regions by name, and gives the attached properties that declare them in XAML:
    /// RegionName on a ContentControl or ItemsControl, and RegionManager, which the bootstrapper
    /// sets on the shell and which every element below it inherits. A control registers as its
    /// region's control as soon as it has both a name and an (inherited) manager, so regions
    /// declared inside views added later register when those views join the tree.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        #region ** attached properties
        /// <summary>
        /// The name of the region a control shows.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionDeclarationChanged));

        /// <summary>
        /// The region manager of an element and of every element below it.
        /// </summary>
        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnRegionDeclarationChanged));

        public static string GetRegionName(DependencyObject regionTarget)
        {
            if (regionTarget == null) throw new ArgumentNullException(nameof(regionTarget));
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            if (regionTarget == null) throw new ArgumentNullException(nameof(regionTarget));
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            target.SetValue(RegionManagerProperty, value);
        }

        private static void OnRegionDeclarationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var regionName = GetRegionName(d);
            var regionManager = GetRegionManager(d) as RegionManager;
            if (string.IsNullOrEmpty(regionName) || regionManager == null) return;
            regionManager._regions.GetRegion(regionName).Attach(d);
        }
        #endregion

        #region ** fields
        private readonly RegionCollection _regions = new RegionCollection();
        #endregion

        #region ** properties
        /// <summary>
        /// Gets the regions, by name.
        /// </summary>
        public IRegionCollection Regions
        {
            get { return _regions; }
        }
        #endregion

        /// <summary>
        /// The regions of one manager; a name asked for the first time gets a new region.
        /// </summary>
        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

            public IRegion this[string regionName]
            {
                get { return GetRegion(regionName); }
            }

            public Region GetRegion(string regionName)
            {
                if (string.IsNullOrEmpty(regionName)) throw new ArgumentException("A region name must not be empty.", nameof(regionName));
                Region region;
                if (!_regions.TryGetValue(regionName, out region))
                {
                    region = new Region();
                    _regions.Add(regionName, region);
                }
                return region;
            }
        }
    }
}
