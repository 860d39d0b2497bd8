/*
 * A WPF behavior that keeps a TextBox holding a whole number between Min and Max. It saves the
 * text whenever the box gains focus. When focus leaves, it puts that saved text back if the
 * current text does not parse as an Int32, then clamps the value to the range. Pressing Enter
 * clamps parseable text and pushes it to the Text binding's source at once. Pasting anything that
 * does not parse is cancelled. Every handler hooked in OnAttached is unhooked in OnDetaching.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SYRELIX.services.Behaviors {
    public class IntTextBoxBehavior : Behavior<TextBox> {
        /// <summary>
        /// Holds the text from the last GotFocus or GotKeyboardFocus and is put back when focus
        /// leaves with unparseable text. It holds "0" until focus first arrives.
        /// </summary>
        private string _previousText = "0";

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(int), typeof(IntTextBoxBehavior), new PropertyMetadata(0));

        /// <summary>
        /// The default maximum is short.MaxValue, which is 32767, stored as an int.
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(int), typeof(IntTextBoxBehavior), new PropertyMetadata((int)short.MaxValue));

        /// <summary>
        /// Min and Max are dependency properties so XAML can set or bind them.
        /// </summary>
        public int Min {
            get => (int)GetValue(MinProperty);
            set => SetValue(MinProperty, value);
        }

        public int Max {
            get => (int)GetValue(MaxProperty);
            set => SetValue(MaxProperty, value);
        }

        protected override void OnAttached() {
            base.OnAttached();

            AssociatedObject.KeyUp += AssociatedObjectKeyUp;
            AssociatedObject.GotFocus += AssociatedObjectGotFocus;
            AssociatedObject.GotKeyboardFocus += AssociatedObjectGotKeyboardFocus;
            AssociatedObject.LostFocus += AssociatedObjectLostFocus;
            AssociatedObject.LostKeyboardFocus += AssociatedObject_LostKeyboardFocus;
            AssociatedObject.TextChanged += AssociatedObjectTextChanged;
            AssociatedObject.DragLeave += AssociatedObjectDragLeave;

            // Pasting is caught through DataObject's attached pasting event, not through a TextBox
            // event.
            DataObject.AddPastingHandler(AssociatedObject, OnPaste);
        }

        protected override void OnDetaching() {
            base.OnDetaching();

            AssociatedObject.KeyUp -= AssociatedObjectKeyUp;
            AssociatedObject.GotFocus -= AssociatedObjectGotFocus;
            AssociatedObject.GotKeyboardFocus -= AssociatedObjectGotKeyboardFocus;
            AssociatedObject.LostFocus -= AssociatedObjectLostFocus;
            AssociatedObject.LostKeyboardFocus -= AssociatedObject_LostKeyboardFocus;
            AssociatedObject.TextChanged -= AssociatedObjectTextChanged;
            AssociatedObject.DragLeave -= AssociatedObjectDragLeave;
            DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
        }

        private void AssociatedObjectTextChanged(object sender, TextChangedEventArgs e) {
        }

        private void AssociatedObjectDragLeave(object sender, DragEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// With Min 0, Max 100 and saved text "42": "250" becomes "100" and "abc" becomes "42".
        /// </summary>
        private void AssociatedObjectLostFocus(object sender, RoutedEventArgs e) {
            var textBox = sender as TextBox;
            if (textBox == null) {
                return;
            }
            if (!ValidIntNumber(textBox.Text)) {
                textBox.Text = _previousText;
                e.Handled = true;
            }
            // This runs after a restore too, so saved text is also clamped against the current Min
            // and Max.
            textBox.Text = ValidRange(textBox.Text).ToString();
        }

        private void AssociatedObjectGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            var textBox = sender as TextBox;
            if (textBox != null) {
                _previousText = textBox.Text;
            }
        }

        private void AssociatedObjectGotFocus(object sender, RoutedEventArgs e) {
            var textBox = sender as TextBox;
            if (textBox != null) {
                _previousText = textBox.Text;
            }
        }

        /// <summary>
        /// This does the same as the LostFocus handler; if both run, the second finds valid text
        /// and leaves it as it is.
        /// </summary>
        private void AssociatedObject_LostKeyboardFocus(object sender, RoutedEventArgs e) {
            var textBox = sender as TextBox;
            if (textBox == null) {
                return;
            }
            if (!ValidIntNumber(textBox.Text)) {
                textBox.Text = _previousText;
                e.Handled = true;
            }
            textBox.Text = ValidRange(textBox.Text).ToString();
        }

        /// <summary>
        /// Text that does not parse is left alone here and is handled when focus leaves. Nothing
        /// happens when Text has no binding.
        /// </summary>
        private void AssociatedObjectKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                var textBox = sender as TextBox;
                if (textBox == null) {
                    return;
                }
                var textBoxBindingExpresison = BindingOperations.GetBindingExpression(AssociatedObject, TextBox.TextProperty);
                if (textBoxBindingExpresison != null) {
                    if (ValidIntNumber(textBox.Text)) {
                        textBox.Text = ValidRange(textBox.Text).ToString();
                        // Pushes the value now instead of waiting for the binding's own update
                        // trigger.
                        textBoxBindingExpresison.UpdateSource();
                    }
                }
            }
        }

        /// <summary>
        /// This is false for null, empty text, decimals such as "3.5", and values outside Int32
        /// such as "2147483648".
        /// </summary>
        private bool ValidIntNumber(string text) {
            return Int32.TryParse(text, out var result);
        }

        /// <summary>
        /// When parsing fails, result stays 0 and is then clamped. With Min 10 and Max 20: "5"
        /// gives 10, "25" gives 20, and "abc" gives 10.
        /// </summary>
        private int ValidRange(string text) {
            Int32.TryParse(text, out var result);
            if (result < Min) {
                return Min;
            }
            if (result > Max) {
                return Max;
            }
            return result;
        }

        /// <summary>
        /// Non-text data gives null, which fails the parse, so that paste is cancelled too.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e) {
            var text = e.DataObject.GetData(DataFormats.Text) as string;
            if (!ValidIntNumber(text)) {
                e.CancelCommand();
            }
        }
    }
}
