/*
 * Multi-value converter that multiplies every bound value that is a Double and returns the product
 * as a Double. Values of any other type, including null, are skipped rather than rejected, and
 * converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AlmeNia.BrariTec.Library
{
    [ValueConversion( typeof( Boolean ), typeof( Visibility ) )]
    public class MultiplyConverter : IMultiValueConverter
    {
        public Object Convert( Object[] values, Type targetType, Object parameter,
                               System.Globalization.CultureInfo culture )
        {
            // Starting at 1.0 means an empty array, or one with no Doubles, yields 1.0; for
            // example {3.0, null, 2.0} gives 6.0.
            Double dRes = 1.0;
            for( Int32 ix = 0;  ix < values.Length;  ++ix )
            {
                // Only boxed Doubles count; an Int32 or a string is ignored even if it holds a
                // number.
                if( values[ix] is Double )
                {
                    dRes *= (Double) values[ix];
                }
            }
            return dRes;
        }

        public Object[] ConvertBack( Object value, Type[] targetTypes, Object parameter,
                                     System.Globalization.CultureInfo culture )
        {
            throw new NotImplementedException();
        }
    }
}
