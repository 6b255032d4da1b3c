/*
 * Binding converter that turns an expander's Boolean state into an arrow image, true selecting the
 * on arrow and false the off arrow. Both bitmaps are created lazily on first use and cached in
 * static fields, so they are shared by every converter instance and loaded at most once each.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AlmeNia.BrariTec.Library
{
    [ValueConversion( typeof( Boolean ), typeof( BitmapImage ) )]
    public class ExpanderOnOffConverter : IValueConverter
    {
        /// <summary>
        /// Null until first requested; after that each call returns the same cached bitmap.
        /// </summary>
        private static BitmapImage expOnImage;
        private static BitmapImage expOffImage;

        public Object Convert( Object value, Type targetType, Object parameter, 
                               System.Globalization.CultureInfo culture )
        {
            if( (Boolean)value )
            {
                if( expOnImage == null )
                {
                    // If the URI fails to parse, nothing is cached and the binding receives null.
                    if( Uri.TryCreate( "./Assets/arrow-on.png", UriKind.Relative, out Uri uri ) )
                    {
                        expOnImage = new BitmapImage( uri );
                    }
                }
                return expOnImage;
            }
            else
            {
                if( expOffImage == null )
                {
                    if( Uri.TryCreate( "./Assets/arrow-off.png", UriKind.Relative, out Uri uri ) )
                    {
                        expOffImage = new BitmapImage( uri );
                    }
                }
                return expOffImage;
            }
        }

        public Object ConvertBack( Object value, Type targetType, Object parameter, 
                                   System.Globalization.CultureInfo culture )
        {
            // No reverse mapping exists; null is returned rather than an exception.
            return null;
        }
    }
}
