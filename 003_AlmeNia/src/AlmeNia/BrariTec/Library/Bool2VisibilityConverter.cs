/*
 * Binding converter that maps true to Visible and false to Collapsed, so a hidden element also
 * gives up its layout space; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AlmeNia.BrariTec.Library
{
    [ValueConversion( typeof( Boolean ), typeof( Visibility ) )]
    public class Bool2VisibilityConverter : IValueConverter
    {
        public Object Convert( Object value, Type targetType, Object parameter,
                               System.Globalization.CultureInfo culture )
        {
            // The unboxing cast throws if the bound value is null or not a Boolean.
            return (Boolean) value ? Visibility.Visible : Visibility.Collapsed;
        }

        public Object ConvertBack( Object value, Type targetType, Object parameter, 
                                   System.Globalization.CultureInfo culture )
        {
            throw new NotImplementedException();
        }
    }
}
