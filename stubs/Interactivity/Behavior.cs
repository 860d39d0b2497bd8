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
        #region ** properties
        /// <summary>
        /// Gets the element the behaviour is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject { get; private set; }
        #endregion

        #region ** methods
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
        /// <summary>
        /// Gets the element the behaviour is attached to, or null.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
