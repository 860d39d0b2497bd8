/*
 * Defines a templated control that exposes three dependency properties, one holding a
 * ContentControl and two holding Grids, so a style's template can place content the caller
 * supplies. The static constructor ties the control to the default style keyed on its own type,
 * and the property wrappers only forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYRELIX.infrastructure.wpf.CustomControls
{
    public class DetailsContainer : Control
    {
        /// <summary>
        /// Registered without metadata, so each of these properties is null until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty DetailGridProperty
            = DependencyProperty.Register("DetailGrid", typeof(ContentControl), typeof(DetailsContainer));

        public static readonly DependencyProperty MenuGridProperty
            = DependencyProperty.Register("MenuGrid", typeof(Grid), typeof(DetailsContainer));

        public static readonly DependencyProperty ActiveChipGridProperty
            = DependencyProperty.Register("ActiveChipGrid", typeof(Grid), typeof(DetailsContainer));

        static DetailsContainer()
        {
            // Without this override the default style lookup would use the base Control key
            // instead of this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DetailsContainer), 
                new FrameworkPropertyMetadata(typeof(DetailsContainer)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Bindings and XAML can set the value through SetValue directly and skip this wrapper, so
        /// logic added here would not always run.
        /// </summary>
        public ContentControl DetailGrid
        {
            get
            {
                return (ContentControl)GetValue(DetailGridProperty);
            }
            set
            {
                SetValue(DetailGridProperty, value);
            }
        }

        public Grid MenuGrid
        {
            get
            {
                return (Grid)GetValue(MenuGridProperty);
            }
            set
            {
                SetValue(MenuGridProperty, value);
            }
        }

        public Grid ActiveChipGrid
        {
            get
            {
                return (Grid)GetValue(ActiveChipGridProperty);
            }
            set
            {
                SetValue(ActiveChipGridProperty, value);
            }
        }
    }
}
