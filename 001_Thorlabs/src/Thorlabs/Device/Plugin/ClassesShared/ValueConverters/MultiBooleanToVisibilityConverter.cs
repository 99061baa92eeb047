/*
 * Combines several bound Boolean values into one Visibility. With AndOperation true (the default),
 * every value must be true. With it false, at least one value must be true. Invert swaps Visible
 * and Collapsed. An unset value met before the loop decides forces the result false. ConvertBack
 * throws, so the binding is one-way.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Thorlabs.Device.Plugin.ClassesShared.ValueConverters
{
    public class MultiBooleanToVisibilityConverter : IMultiValueConverter
    {
        private bool _invert = false;
        public bool Invert
        {
            get
            {
                return _invert;
            }
            set
            {
                _invert = value;
            }
        }

        private bool _andOperation = true;
        public bool AndOperation
        {
            get
            {
                return _andOperation;
            }
            set
            {
                _andOperation = value;
            }
        }
        public object Convert(object[] values, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            // A null values array returns null rather than any Visibility.
            if (values == null)
                return null;
            // Starting true means an empty array gives Visible, or Collapsed with Invert, in both
            // AND and OR modes.
            bool _val = true;
            foreach (var _v in values)
            {
                // In OR mode this only matters before the first true item. [false, Unset, true]
                // stops at Unset and gives Collapsed, while [true, Unset] stops at true and gives
                // Visible.
                if (_v == DependencyProperty.UnsetValue)
                {
                    _val = false;
                    break;
                }
                else
                {
                    if (AndOperation)
                    {
                        if ((bool)(_v) == false)
                        {
                            _val = false;
                            break;
                        }
                    }
                    else //Oprator or
                    {
                        // Each non-true item sets the result false, so in OR mode it ends false
                        // only if no item is true. For example, [false, true] becomes false, then
                        // true, and stops.
                        _val = false;
                        if ((bool)(_v) == true)
                        {
                            _val = true;
                            break;
                        }
                    }
                }
            }

            if (Invert)
            {
                return _val == true ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                return _val == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, object parameter,
                System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
