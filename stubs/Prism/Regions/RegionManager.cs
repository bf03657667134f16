// Stand-in for Prism 4's Microsoft.Practices.Prism.Regions (Prism is not served by any registry).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Holds the regions by name. A shell names a region in XAML with the attached property
    /// <c>RegionManager.RegionName</c> on a ContentControl; once a region manager is set on the
    /// shell (<see cref="SetRegionManager"/>), each named ContentControl within it becomes a region
    /// of that manager, and the first view added to the region is shown as its content.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        private readonly RegionCollection regions = new RegionCollection();

        public IRegionCollection Regions
        {
            get { return regions; }
        }

        #region Attached properties

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionManagerChanged));

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        private static void OnRegionManagerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            IRegionManager regionManager = e.NewValue as IRegionManager;
            if (regionManager != null)
            {
                CreateRegions(target, regionManager);
            }
        }

        /// <summary>
        /// Walks the logical tree below the element and makes a region of each element named by
        /// <c>RegionName</c>. Only a ContentControl can hold a region.
        /// </summary>
        private static void CreateRegions(DependencyObject element, IRegionManager regionManager)
        {
            string regionName = GetRegionName(element);
            if (!String.IsNullOrEmpty(regionName))
            {
                ContentControl contentControl = element as ContentControl;
                if (contentControl == null)
                {
                    throw new InvalidOperationException(String.Format("Region '{0}' is set on a {1}; only a ContentControl can hold a region.", regionName, element.GetType().Name));
                }
                Region region = new Region(regionName);
                region.Views.CollectionChanged += (sender, args) =>
                {
                    if (contentControl.Content == null && args.NewItems != null)
                    {
                        contentControl.Content = args.NewItems[0];
                    }
                };
                regionManager.Regions.Add(region);
            }

            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                DependencyObject childElement = child as DependencyObject;
                if (childElement != null)
                {
                    CreateRegions(childElement, regionManager);
                }
            }
        }

        #endregion

        private class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, IRegion> regionsByName = new Dictionary<string, IRegion>();

            public IRegion this[string regionName]
            {
                get { return regionsByName[regionName]; }
            }

            public void Add(IRegion region)
            {
                regionsByName.Add(region.Name, region);
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return regionsByName.ContainsKey(regionName);
            }
        }
    }
}
