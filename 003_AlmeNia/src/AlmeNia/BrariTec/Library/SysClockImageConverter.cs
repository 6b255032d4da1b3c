/*
 * Binding converter that turns a Boolean into a toggle switch image, true giving the on toggle and
 * false the off toggle. Each image is created the first time its state is converted and kept in a
 * static field, so every instance of the converter reuses the same two bitmaps.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AlmeNia.BrariTec.Library
{
    [ValueConversion( typeof( Boolean ), typeof( BitmapImage ) )]
    public class SysClockImageConverter : IValueConverter
    {
        /// <summary>
        /// Lazy static caches that stay null until the matching state is first converted.
        /// </summary>
        private static BitmapImage sysClockOnImage;
        private static BitmapImage sysClockOffImage;

        public Object Convert( Object value, Type targetType, Object parameter, 
                               System.Globalization.CultureInfo culture )
        {
            if( (Boolean)value )
            {
                if( sysClockOnImage == null )
                {
                    // TryCreate guards the construction; if it fails, the cache stays null and the
                    // binding shows no image.
                    if( Uri.TryCreate( "./Assets/toggle-on.png", UriKind.Relative, out Uri uri ) )
                    {
                        sysClockOnImage = new BitmapImage( uri );
                    }
                }
                return sysClockOnImage;
            }
            else
            {
                if( sysClockOffImage == null )
                {
                    if( Uri.TryCreate( "./Assets/toggle-off.png", UriKind.Relative, out Uri uri ) )
                    {
                        sysClockOffImage = new BitmapImage( uri );
                    }
                }
                return sysClockOffImage;
            }
        }

        public Object ConvertBack( Object value, Type targetType, Object parameter, 
                                   System.Globalization.CultureInfo culture )
        {
            // ConvertBack returns null, so the binding is effectively one-way.
            return null;
        }
    }
}
