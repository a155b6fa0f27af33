// Stand-in for Prism 4's RegionManager (Prism 4 is served by no package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// The regions of the application by name, created when first named. The attached property RegionName
    /// shows a region in a ContentControl (its active view) or a TabControl (a tab per view, the selected
    /// tab is the active view).
    /// </summary>
    public class RegionManager : IRegionManager, IRegionCollection
    {
        private static readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public IRegionCollection Regions
        {
            get { return this; }
        }

        /// <summary>
        /// An unknown name creates an empty region here, unlike Prism, whose region collection
        /// throws KeyNotFoundException for a region it does not hold.
        /// </summary>
        public IRegion this[string regionName]
        {
            get { return GetRegion(regionName); }
        }

        public IRegionManager AddToRegion(string regionName, object view)
        {
            GetRegion(regionName).Add(view);
            return this;
        }

        public void RequestNavigate(string regionName, Uri source)
        {
            var region = GetRegion(regionName);
            var view = region.Views.FirstOrDefault(candidate => candidate.GetType().Name == source.OriginalString);
            // When no view has that type name, this stub does nothing, whereas Prism's navigation
            // would try to create the view.
            if (view != null)
            {
                region.Activate(view);
            }
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        private static Region GetRegion(string regionName)
        {
            lock (_regions)
            {
                Region region;
                if (!_regions.TryGetValue(regionName, out region))
                {
                    region = new Region();
                    _regions.Add(regionName, region);
                }
                return region;
            }
        }

        private static void OnRegionNameChanged(DependencyObject regionTarget, DependencyPropertyChangedEventArgs e)
        {
            var region = GetRegion((string)e.NewValue);
            var tabControl = regionTarget as TabControl;
            var contentControl = regionTarget as ContentControl;

            if (tabControl != null)
            {
                tabControl.ItemsSource = region.ViewCollection;
                region.ActiveViewCollection.CollectionChanged +=
                    (sender, args) => tabControl.SelectedItem = region.ActiveViews.FirstOrDefault();
                tabControl.SelectionChanged += (sender, args) =>
                {
                    if (ReferenceEquals(args.OriginalSource, tabControl) && tabControl.SelectedItem != null)
                    {
                        region.Activate(tabControl.SelectedItem);
                    }
                };
            }
            else if (contentControl != null)
            {
                region.ActiveViewCollection.CollectionChanged +=
                    (sender, args) => contentControl.Content = region.ActiveViews.FirstOrDefault();
                contentControl.Content = region.ActiveViews.FirstOrDefault();
            }
        }
    }
}
