// Stand-in for Prism 4's regions (Prism 4 is served by no package registry): only the members this program calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Holds the views of a region, at most one of them active. An activated view, or else its DataContext,
    /// that is IActiveAware is told so.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ObservableCollection<object> _views = new ObservableCollection<object>();
        private readonly ObservableCollection<object> _activeViews = new ObservableCollection<object>();

        public IEnumerable<object> Views
        {
            get { return _views; }
        }

        public IEnumerable<object> ActiveViews
        {
            get { return _activeViews; }
        }

        internal ObservableCollection<object> ViewCollection
        {
            get { return _views; }
        }

        internal ObservableCollection<object> ActiveViewCollection
        {
            get { return _activeViews; }
        }

        public void Add(object view)
        {
            _views.Add(view);
        }

        public void Activate(object view)
        {
            if (_activeViews.Contains(view))
            {
                return;
            }

            foreach (var activeView in _activeViews.ToList())
            {
                Deactivate(activeView);
            }

            _activeViews.Add(view);
            SetIsActive(view, true);
        }

        public void Deactivate(object view)
        {
            if (_activeViews.Remove(view))
            {
                SetIsActive(view, false);
            }
        }

        private static void SetIsActive(object view, bool isActive)
        {
            var activeAware = view as IActiveAware;
            if (activeAware == null && view is FrameworkElement)
            {
                activeAware = ((FrameworkElement)view).DataContext as IActiveAware;
            }

            if (activeAware != null)
            {
                activeAware.IsActive = isActive;
            }
        }
    }
}
