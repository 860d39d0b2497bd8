/*
 * Code-behind for a user control that loads its XAML layout and rearranges it whenever the wrap
 * panel resizes. When the panel is wider than twice the sensor configuration grid's minimum width,
 * the controls and sliders sit side by side at half width each. Otherwise each takes the full
 * width and the two are stacked.
 */
namespace SYRELIX.modules.content.Views
{
    using infrastructure.Interfaces;
    using System.Windows.Controls;
    using SYRELIX.modules.content.Views.Interfaces;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for GainOffsetView.xaml
    /// </summary>
    public partial class GainOffsetView : UserControl, IGainOffsetView
    {
        public GainOffsetView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each resize picks the layout again from the panel's current actual size, so the
        /// arrangement switches back and forth as the width crosses the threshold.
        /// </summary>
        private void wrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = ControlsGrid.Height;
            // For example, with MinWidth 400 and ActualWidth 1001, 1001 > 800 gives the
            // side-by-side layout, and each half is truncated by the int cast to 500.
            if (wrapPanel.ActualWidth > (SensorConfigurationGrid.MinWidth * 2))
            {
                ControlsGrid.Width = (int)(wrapPanel.ActualWidth / 2);
                DisplayAsBorder.Height = wrapPanel.ActualHeight;
                TxCurrentBorder.Height = wrapPanel.ActualHeight;
                GainBorder.Height = wrapPanel.ActualHeight;
                SlidersGrid.Width = (int)(wrapPanel.ActualWidth / 2);
                SlidersGrid.Height = wrapPanel.ActualHeight;
            }
            else if (wrapPanel.ActualWidth <= (SensorConfigurationGrid.MinWidth * 2))
            {
                ControlsGrid.Width = wrapPanel.ActualWidth;
                // In the stacked layout the borders take ControlsGrid's declared Height, which
                // this handler never changes, instead of the panel height.
                DisplayAsBorder.Height = height;
                TxCurrentBorder.Height = height;
                GainBorder.Height = height;
                SlidersGrid.Width = wrapPanel.ActualWidth;
                // The sliders fill whatever height the sensor grid has left below the controls
                // grid.
                SlidersGrid.Height = SensorConfigurationGrid.ActualHeight - ControlsGrid.ActualHeight;
            }
        }
    }
}
