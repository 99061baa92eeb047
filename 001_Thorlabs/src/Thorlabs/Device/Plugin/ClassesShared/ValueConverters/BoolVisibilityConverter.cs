/*
 * Maps a Boolean binding value to Visibility, with Invert swapping the two outcomes. It works one
 * way only, because ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Thorlabs.Device.Plugin.ClassesShared.ValueConverters
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class BoolVisibilityConverter : IValueConverter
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
            // Hidden is never produced. The false side gives Collapsed, so the element takes no
            // layout space. With Invert, true gives Collapsed and false gives Visible.
            if (Invert)
            {
                return (bool)value ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                return (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
