// Stand-in for Prism 4's Region and its ContentControl / ItemsControl adapters (Microsoft.Practices.Prism.Regions), written from the calls of this tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Keeps the views of one region and puts them into the region's control: a ContentControl
    /// shows the last added view, an ItemsControl shows every view. Views added before the control
    /// is declared are put into it when it registers.
    /// </summary>
    public class Region : IRegion
    {
        #region ** fields
        private readonly List<object> _views = new List<object>();
        private object _activeView;
        private DependencyObject _control;
        #endregion

        #region ** ctor
        public Region()
        {
            ActiveViews = new ViewsCollection(GetActiveViews);
        }
        #endregion

        #region ** properties
        /// <summary>
        /// Gets the views shown now.
        /// </summary>
        public IViewsCollection ActiveViews { get; }
        #endregion

        #region ** methods
        /// <summary>
        /// Adds a view, makes it the active one and puts it into the control.
        /// </summary>
        public void Add(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view)) throw new InvalidOperationException("The view is already in the region.");

            _views.Add(view);
            _activeView = view;
            if (_control is ItemsControl itemsControl) itemsControl.Items.Add(view);
            else if (_control is ContentControl contentControl) contentControl.Content = view;
        }

        /// <summary>
        /// Removes a view and takes it out of the control; when it was the active view, the last
        /// remaining view becomes active.
        /// </summary>
        public void Remove(object view)
        {
            if (!_views.Remove(view)) throw new ArgumentException("The region does not contain the view.", nameof(view));

            if (ReferenceEquals(_activeView, view)) _activeView = _views.LastOrDefault();
            if (_control is ItemsControl itemsControl) itemsControl.Items.Remove(view);
            else if (_control is ContentControl contentControl) contentControl.Content = _activeView;
        }

        /// <summary>
        /// Makes the control the one that shows this region's views, taking them out of the control
        /// that showed them before.
        /// </summary>
        internal void Attach(DependencyObject control)
        {
            if (ReferenceEquals(control, _control)) return;
            if (!(control is ContentControl) && !(control is ItemsControl))
                throw new InvalidOperationException("A region can be declared only on a ContentControl or an ItemsControl, not on " + control.GetType().FullName + ".");

            if (_control is ItemsControl oldItems)
            {
                foreach (var view in _views) oldItems.Items.Remove(view);
            }
            else if (_control is ContentControl oldContent && _views.Contains(oldContent.Content))
            {
                oldContent.Content = null;
            }

            _control = control;
            if (control is ItemsControl itemsControl)
            {
                if (itemsControl.ItemsSource != null) throw new InvalidOperationException("The ItemsControl of a region must not have an ItemsSource.");
                foreach (var view in _views) itemsControl.Items.Add(view);
            }
            else
            {
                ((ContentControl)control).Content = _activeView;
            }
        }

        private IEnumerable<object> GetActiveViews()
        {
            if (_control is ItemsControl) return _views.ToList();
            return _activeView == null ? new object[0] : new[] { _activeView };
        }
        #endregion
    }

    /// <summary>
    /// A live, read-only view of a region's views.
    /// </summary>
    public class ViewsCollection : IViewsCollection
    {
        private readonly Func<IEnumerable<object>> _source;

        public ViewsCollection(Func<IEnumerable<object>> source)
        {
            _source = source;
        }

        public IEnumerator<object> GetEnumerator()
        {
            return _source().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
