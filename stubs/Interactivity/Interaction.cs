// Stand-in for System.Windows.Interactivity's Interaction.Behaviors and BehaviorCollection, written from the calls of this tree.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Gives the Interaction.Behaviors attached collection that XAML fills.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>
        /// Gets the behaviours of an element, making the collection, attached to the element, on
        /// first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as BehaviorCollection)?.Detach();
            (e.NewValue as BehaviorCollection)?.Attach(d);
        }
    }

    /// <summary>
    /// The behaviours of one element: each one added is attached to the element, each one
    /// removed is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        #region ** fields
        private readonly List<Behavior> _attached = new List<Behavior>();
        private DependencyObject _associatedObject;
        #endregion

        #region ** ctor
        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }
        #endregion

        #region ** methods
        /// <summary>
        /// Attaches the collection and every behaviour in it to the element.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject)) return;
            if (_associatedObject != null) throw new InvalidOperationException("A behavior collection can be attached to one element only.");
            _associatedObject = dependencyObject;
            Sync();
        }

        /// <summary>
        /// Detaches every behaviour from the element.
        /// </summary>
        public void Detach()
        {
            foreach (var behavior in _attached) behavior.Detach();
            _attached.Clear();
            _associatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Sync();
        }

        /// <summary>
        /// Detaches the behaviours no longer in the collection and attaches the new ones.
        /// </summary>
        private void Sync()
        {
            if (_associatedObject == null) return;
            foreach (var behavior in _attached.Except(this).ToList())
            {
                behavior.Detach();
                _attached.Remove(behavior);
            }
            foreach (var behavior in this.Where(b => b != null).Except(_attached).ToList())
            {
                behavior.Attach(_associatedObject);
                _attached.Add(behavior);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
        #endregion
    }
}
