/*
 * Binding converter that chooses an action image from a Boolean, true giving the on image and
 * false the off image, both from the local Assets folder. Each image is loaded on first request
 * and cached in a static field shared across instances, so later conversions return the same
 * bitmap without reloading.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AlmeNia.BrariTec.Library
{
    [ValueConversion( typeof( Boolean ), typeof( BitmapImage ) )]
    public class Image2OnOffConverter : IValueConverter
    {
        /// <summary>
        /// Shared lazy caches; a null field means that state has not been converted yet or its URI
        /// did not parse.
        /// </summary>
        private static BitmapImage onImage;
        private static BitmapImage offImage;

        public Object Convert( Object value, Type targetType, Object parameter, 
                               System.Globalization.CultureInfo culture )
        {
            if( (Boolean)value )
            {
                if( onImage == null )
                {
                    // The bitmap is created only when TryCreate succeeds, leaving the cache null
                    // otherwise.
                    if( Uri.TryCreate( "./Assets/action-on.png", UriKind.Relative, out Uri uri ) )
                    {
                        onImage = new BitmapImage( uri );
                    }
                }
                return onImage;
            }
            else
            {
                if( offImage == null )
                {
                    if( Uri.TryCreate( "./Assets/action-off.png", UriKind.Relative, out Uri uri ) )
                    {
                        offImage = new BitmapImage( uri );
                    }
                }
                return offImage;
            }
        }

        public Object ConvertBack( Object value, Type targetType, Object parameter, 
                                   System.Globalization.CultureInfo culture )
        {
            // ConvertBack gives null, so writes from the target back to the source carry no value.
            return null;
        }
    }
}
