// Stand-in for System.Windows.Interactivity's Behavior and Behavior<T>, written from the calls of this tree.
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A piece of behaviour attached to one element. It is a Freezable, so its dependency
    /// properties can be bound from XAML.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        #region ** fields
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;
        #endregion

        #region ** ctor
        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }
        #endregion

        #region ** properties
        /// <summary>
        /// Gets the element the behaviour is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return _associatedObject; }
        }
        #endregion

        #region ** methods
        /// <summary>
        /// Attaches the behaviour to an element of its associated type and calls OnAttached.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, _associatedObject)) return;
            if (_associatedObject != null) throw new InvalidOperationException("A behavior can be attached to one element only.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(GetType().Name + " can be attached only to a " + _associatedType.Name + ".");

            _associatedObject = dependencyObject;
            if (dependencyObject != null) OnAttached();
        }

        /// <summary>
        /// Calls OnDetaching and lets go of the element.
        /// </summary>
        public void Detach()
        {
            if (_associatedObject == null) return;
            OnDetaching();
            _associatedObject = null;
        }

        /// <summary>
        /// Called after the behaviour is attached; AssociatedObject is set.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behaviour is detached; AssociatedObject is still set.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
        #endregion
    }

    /// <summary>
    /// A behaviour for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        /// <summary>
        /// Gets the element the behaviour is attached to, or null.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
