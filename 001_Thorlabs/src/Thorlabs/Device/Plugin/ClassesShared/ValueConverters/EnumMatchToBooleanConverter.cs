/*
 * Turns an enum binding value into a Boolean by comparing the value's name with a converter
 * parameter that holds one or more names separated by '|'. Convert returns true on any
 * case-insensitive match, and Invert flips the result. ConvertBack writes the first listed name
 * back only when the Boolean signals a match.
 */
using System;
using System.Windows;

namespace Thorlabs.Device.Plugin.ClassesShared.ValueConverters
{
    public class EnumMatchToBooleanConverter : System.Windows.Data.IValueConverter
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
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value or parameter returns false before Invert is applied, so an inverted
            // converter still gives false here.
            if (value == null || parameter == null)
                return false;

            string checkValue = value.ToString();
            string targetValue = parameter.ToString();
            bool retVal = false;
            // An empty parameter matches nothing, so the result is false, or true with Invert.
            if (!string.IsNullOrEmpty(targetValue))
            {
                // Example: the value Manual with the parameter "External|manual" matches the
                // second item ignoring case, which gives true.
                foreach (string targetItem in targetValue.Split('|'))
                {
                    if (checkValue.Equals(targetItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        retVal = true;
                    }
                }

            }

            return Invert ? !retVal : retVal;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;

            // Only a match (true, or false with Invert) writes back, parsing the parameter's first
            // name as the target enum; otherwise the source is left unchanged.
            bool useValue = Invert ? !(bool)value : (bool)value;
            string targetValue = parameter.ToString();
            if (useValue)
                return Enum.Parse(targetType, targetValue.Split('|')[0]);

            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
