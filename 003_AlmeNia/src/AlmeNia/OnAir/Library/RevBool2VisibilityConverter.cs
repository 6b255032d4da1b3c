/*
 * A one-way binding converter that hides an element when the bound flag is true and shows it when
 * the flag is false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlmeNia.OnAir.Library
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class RevBool2VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes the unboxing cast throw.
            return ((bool)value) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack always throws, so two-way bindings cannot use this converter.
            throw new NotSupportedException();
        }
        #endregion
    }
}
