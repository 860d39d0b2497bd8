/*
 * A TextBox that turns on automatic scroll bars once initialized and, after each text change,
 * moves the caret to the end and scrolls there so the newest text stays visible.
 */
using System;
using System.Windows.Controls;

namespace SYRELIX.infrastructure.wpf.CustomControls
{
    public class ScrollingTextBox : TextBox
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            this.CaretIndex = this.Text.Length;
            this.ScrollToEnd();
        }
    }
}
