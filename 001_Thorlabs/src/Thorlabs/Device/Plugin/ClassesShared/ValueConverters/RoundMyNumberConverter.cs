/*
 * Shows a numeric binding value as text rounded to a whole number. ConvertBack returns only the
 * value's string.
 */
using System;
using System.Windows.Data;

namespace Thorlabs.Device.Plugin.ClassesShared.ValueConverters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class RoundMyNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            double convertedNumber = 0.0;
            // TryParse here uses the current culture, not the culture argument passed to the
            // converter.
            if (value != null && double.TryParse(value.ToString(), out convertedNumber))
            {
                // Math.Round with no mode rounds halves to even, so 2.5 gives "2" and 3.5 gives
                // "4".
                return (Math.Round(convertedNumber, 0)).ToString();
            }

            // A non-numeric value such as "abc" shows as "abc%", because a string ignores the "0"
            // format. A null value shows as "%".
            return String.Format("{0:0}%", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }
    }
}
