using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SYRELIX.infrastructure.wpf.CustomControls
{
    /// <summary>
    /// A TextBox that edits one number as hex or decimal text. IsInt selects whether IntValue or
    /// UIntValue is the live value. NumericText and that value update each other through their
    /// property callbacks.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        // Indicates whether numbers are being handled as hex or decimal.
        public static readonly DependencyProperty IsHexProperty
            = DependencyProperty.Register("IsHex",
            typeof(bool),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = false,
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = (dp, e) =>
                {
                    NumericTextBox numericTextBox = (NumericTextBox)dp;
                    // Switching radix reformats the live value, chosen by IsInt. For example, 255
                    // with 4 nibbles becomes "00FF".
                    if (numericTextBox.IsInt)
                    {
                        numericTextBox.SetIntValue(numericTextBox.IntValue);
                    }
                    else
                    {
                        numericTextBox.SetUIntValue(numericTextBox.UIntValue);
                    }
                }
            });

        public bool IsHex
        {
            get
            {
                return (bool)GetValue(IsHexProperty);
            }
            set
            {
                SetValue(IsHexProperty, value);
            }
        }

        // Indicates the number of digits (nibbles) in this text box, if it is
        // set to format hex numbers.
        public static readonly DependencyProperty HexNibblesProperty
            = DependencyProperty.Register("HexNibbles", typeof(int),
            typeof(NumericTextBox),
            new PropertyMetadata(4),
            ((val) =>
            {
                int? nibbles = val as int?;
                // Only 1 to 8 nibbles are accepted. Any other value, or a non-int, makes SetValue
                // throw.
                return nibbles >= 1 && nibbles <= 8;
            }));

        public int HexNibbles
        {
            get
            {
                return (int)GetValue(HexNibblesProperty);
            }
            set
            {
                SetValue(HexNibblesProperty, value);
            }
        }

        // Mostly for handling int types, but can be used to place additional 
        // restrictions on uints as well.
        public static readonly DependencyProperty MinIntProperty
            = DependencyProperty.Register("MinInt", typeof(int), typeof(NumericTextBox),
            new PropertyMetadata(int.MinValue));

        public int MinInt
        {
            get
            {
                return (int)GetValue(MinIntProperty);
            }
            set
            {
                SetValue(MinIntProperty, value);
            }
        }

        // Mostly for handling int types, but can be used to place additional 
        // restrictions on uints as well.
        public static readonly DependencyProperty MaxIntProperty
            = DependencyProperty.Register("MaxInt", typeof(int), typeof(NumericTextBox),
            new PropertyMetadata(int.MaxValue));

        public int MaxInt
        {
            get
            {
                return (int)GetValue(MaxIntProperty);
            }
            set
            {
                SetValue(MaxIntProperty, value);
            }
        }

        // Lower limit on management of uints.
        public static readonly DependencyProperty MinUIntProperty
            = DependencyProperty.Register("MinUInt", typeof(uint), typeof(NumericTextBox),
            new PropertyMetadata(uint.MinValue));

        public uint MinUInt
        {
            get
            {
                return (uint)GetValue(MinUIntProperty);
            }
            set
            {
                SetValue(MinUIntProperty, value);
            }
        }

        // Upper limit on management of uints.
        public static readonly DependencyProperty MaxUIntProperty
            = DependencyProperty.Register("MaxUInt", typeof(uint), typeof(NumericTextBox),
            new PropertyMetadata(uint.MaxValue));

        public uint MaxUInt
        {
            get
            {
                return (uint)GetValue(MaxUIntProperty);
            }
            set
            {
                SetValue(MaxUIntProperty, value);
            }
        }
        
        // Indicates whether this control will handle integers or unsigned
        // integers.
        public static readonly DependencyProperty IsIntProperty
            = DependencyProperty.Register("IsInt", typeof(bool),
            typeof(NumericTextBox),
            new PropertyMetadata(false));

        public bool IsInt
        {
            get
            {
                return (bool)GetValue(IsIntProperty);
            }
            set
            {
                SetValue(IsIntProperty, value);
            }
        }

        // Stores / allows bindings to a value of integral types. This will
        // be effective is this control is not to handle integers (IsInt 
        // should be false).       
        public static readonly DependencyProperty UIntValueProperty
            = DependencyProperty.Register("UIntValue", typeof(uint),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = (uint)0,
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = (dp, e) =>
                {
                    ((NumericTextBox)dp).SetUIntValue((uint)e.NewValue);
                },
                CoerceValueCallback = (dp, o) =>
                {
                    ((NumericTextBox)dp).SetUIntValue((uint)o);
                    // The returned clamped value is what gets stored, so UIntValue stays within
                    // the limits.
                    return ((NumericTextBox)dp).GetLimitedValue((uint)o);
                }
            });

        public uint UIntValue
        {
            get
            {
                return (uint)GetValue(UIntValueProperty);
            }
            set
            {
                SetValue(UIntValueProperty, value);
            }
        }

        /// <summary>
        /// Helper function for setting unsigned integral values using the
        /// IsHex flag. (This function assumes that the uint value is under
        /// management).
        /// </summary>
        /// <param name="actualValue">A uint containing the value that will be
        /// set by this control.</param>
        private void SetUIntValue(uint actualValue)
        {
            if (!this.IsHex)
            {
                NumericText = actualValue.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // Hex digits are uppercase and left-padded to HexNibbles, so 0x1A with 4 nibbles
                // is shown as "001A". PadLeft never truncates a longer value.
                NumericText = actualValue.ToString("X", 
                    CultureInfo.InvariantCulture).PadLeft(HexNibbles, '0');
            }
        }

        // The Int version of the UIntValue property.
        public static readonly DependencyProperty IntValueProperty
            = DependencyProperty.Register("IntValue",
            typeof(int),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = 0,
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = (dp, e) =>
                {
                    ((NumericTextBox)dp).SetIntValue((int)e.NewValue);
                },
                CoerceValueCallback = (dp, o) =>
                {
                    // Coercion stores the sign-extended, clamped value rather than the raw one.
                    return ((NumericTextBox)dp).GetLimitedValue((int)o);
                }
            });

        public int IntValue
        {
            get
            {
                return (int)GetValue(IntValueProperty);
            }
            set
            {
                SetValue(IntValueProperty, value);
            }
        }

        /// <summary>
        /// Helper function for setting integer values using the IsHex flag.
        /// (This function assumes that the uint value is under management).
        /// </summary>
        /// <param name="actualValue">An integer containing the value that will be
        /// set by this control.</param>
        private void SetIntValue(int actualValue)
        {
            if (!IsHex)
            {
                NumericText = actualValue.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // Masking to the nibble width shows negative numbers as two's complement of that
                // width. With 4 nibbles, -1 is shown as "FFFF" rather than "FFFFFFFF".
                NumericText = (actualValue & GetValueMaskInt()).ToString("X",
                    CultureInfo.InvariantCulture).PadLeft(HexNibbles, '0');
            }
        }

        // Stores/ allows bindings to allow the text box to be used for string
        // values as well.
        public static readonly DependencyProperty NumericTextProperty
            = DependencyProperty.Register("NumericText", typeof(string),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = String.Empty,
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                PropertyChangedCallback = (dp, e) =>
                {
                    ((NumericTextBox)dp).SetNumericValue((string)e.NewValue, (string)e.OldValue);
                }
            });

        public string NumericText
        {
            get
            {
                return (string)GetValue(NumericTextProperty);
            }
            set
            {
                SetValue(NumericTextProperty, value);
            }
        }

        // Set while the previous text is being put back after a failed parse.
        private bool restoringText;

        /// <summary>
        /// Because we handle both hex and decimal numbers, we need to do some
        /// conversion from strings to numeric values.  This function also 
        /// applies the appropriately reasonable limits to the value.
        /// </summary>
        /// <param name="numericText">A string the contains the value that will
        /// be set as the numeric value of the box.</param>
        /// <param name="OldText">A reference to the old value in case the conversion
        /// fails.</param>
        private void SetNumericValue(String numericText, String OldText)
        {
            if (IsInt)
            {
                int actualVal;

                // HexNumber accepts hex digits with surrounding whitespace but no sign and no "0x"
                // prefix. Integer accepts a leading sign. Text that fails to parse or overflows is
                // rejected.
                if (Int32.TryParse(numericText, 
                    IsHex ? NumberStyles.HexNumber : NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out actualVal))
                {
                    // The value still passes through coercion. Its change callback then rewrites
                    // the text in canonical form, for example "ff" becomes "00FF", but only if the
                    // value actually changed.
                    this.SetValue(IntValueProperty, GetLimitedValue(actualVal));
                    return;
                }
                
                // Restoring the previous text raises this callback again, which re-parses that
                // text.
                if (!restoringText)
                {
                    restoringText = true;
                    NumericText = OldText;
                    restoringText = false;
                }
            }
            else
            {
                uint actualVal;

                // Decimal uint parsing allows only digits and surrounding whitespace, so "-1" and
                // "+1" are rejected.
                if (UInt32.TryParse(numericText,
                    IsHex ? NumberStyles.HexNumber : NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                    CultureInfo.InvariantCulture, out actualVal))
                {
                    this.SetValue(UIntValueProperty, GetLimitedValue(actualVal));
                    return;
                }

                if (!restoringText)
                {
                    restoringText = true;
                    NumericText = OldText;
                    restoringText = false;
                }
            }
        }

        /// <summary>
        /// Enforces the minimum and maximum values allowed by this control.
        /// </summary>
        /// <param name="val">The uint that will be checked for range.</param>
        private uint GetLimitedValue(uint val)
        {
            uint val2;

            // HexNibbles checking.
            val2 = Math.Min(MaxUInt, GetValueMaskUint());
         
            if (val > val2)
            {
                val = val2;
            }

            // Min/max checking.
            val2 = MinUInt;
            // The minimum is checked after the maximum, so if MinUInt exceeds the effective
            // maximum, MinUInt wins.
            if (val < val2)
            {
                val = val2;
            }

            return val;
        }

        /// <summary>
        /// Enforces the minimum and maximum values allowed by this control.
        /// </summary>
        /// <param name="val">The integer that will be checked for range.</param>
        private int GetLimitedValue(int val)
        {
            int val2;
            // This is the largest positive value that fits in HexNibbles*4 signed bits, and
            // ~hexNibMask is the most negative. With 4 nibbles they are 32767 and -32768. With 8
            // nibbles, 1 << 31 wraps to int.MinValue and subtracting 1 gives int.MaxValue.
            int hexNibMask = (1 << (HexNibbles * 4 - 1)) - 1;
            int signedVal;

            // FIRST, cut of the total length by comparing using / to the hex nibbles.
            // This allows us to check / sign-extend a number like 0xffff in sign field to 0xFFFFFFFF
            signedVal = IsHex ? ((val << (32 - (HexNibbles * 4))) >> (32 - (HexNibbles * 4))) : val;

            // NEXT, adjust to where the number is placed in the min/max range. 
            // 1 Indicates that the number is closer to the maximum. Sign extension
            // for negative values will mirror this.
            val2 = Math.Min(MaxInt, hexNibMask);

            if (signedVal > val2)
            {
                signedVal = val2;
            }

            // The minimum is applied last, so if MinInt is above the effective maximum, MinInt
            // wins.
            val2 = Math.Max(MinInt, ~hexNibMask);
            if (signedVal < val2)
            {
                signedVal = val2;
            }

            return signedVal;
        }

        private int GetValueMaskInt()
        {
            int mask;

            // Check for full-width hex nibble specifier to avoid the 2^32 bit 
            // silliness (fail that would otherwise occur).
            if (HexNibbles >= 8)
            {
                // C# uses only the low 5 bits of an int shift count, so 1 << 32 would shift by 0
                // and produce a mask of 0. Using -1 keeps all 32 bits.
                mask = -1;
            }
            else
            {
                mask = (1 << HexNibbles * 4) - 1;
            }

            return mask;
        }

        private uint GetValueMaskUint()
        {
            uint mask;

            // Check for full-width hex nibble specifier to avoid the 2^32 bit 
            // silliness (fail that would otherwise occur).
            if (HexNibbles >= 8)
            {
                // Same reason as the int mask: 1U << 32 shifts by 0, so the full-width case is set
                // directly.
                mask = UInt32.MaxValue;
            }
            else
            {
                mask = (1U << HexNibbles * 4) - 1U;
            }

            return mask;
        }

        public double FontSizeToggle
        {
            get
            {
                return (double)GetValue(FontSizeToggleProperty);
            }
            set
            {
                SetValue(FontSizeToggleProperty, value);
            }
        }

        public static readonly DependencyProperty FontSizeToggleProperty
            = DependencyProperty.Register("FontSizeToggle",
            typeof(double),
            typeof(NumericTextBox),
            new PropertyMetadata(12.0));
    }
}
