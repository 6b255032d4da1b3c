/*
 * Binding converter that shows a padlock image for a Boolean, where true selects the unlocked
 * image and false the locked one. The bitmaps are loaded lazily from relative asset paths and kept
 * in static fields, so every instance shares them and each is created at most once.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AlmeNia.BrariTec.Library
{
    [ValueConversion( typeof( Boolean ), typeof( BitmapImage ) )]
    public class LockImageConverter : IValueConverter
    {
        /// <summary>
        /// Despite the field name, this cache holds the unlocked image; true maps to the open
        /// padlock.
        /// </summary>
        private static BitmapImage lockOnImage;
        private static BitmapImage lockOffImage;

        public Object Convert( Object value, Type targetType, Object parameter, 
                               System.Globalization.CultureInfo culture )
        {
            if( (Boolean)value )
            {
                if( lockOnImage == null )
                {
                    // If the relative URI cannot be created, the field stays null and null is
                    // returned.
                    if( Uri.TryCreate( "./Assets/candado-unlock.png", UriKind.Relative, out Uri uri ) )
                    {
                        lockOnImage = new BitmapImage( uri );
                    }
                }
                return lockOnImage;
            }
            else
            {
                if( lockOffImage == null )
                {
                    if( Uri.TryCreate( "./Assets/candado-lock.png", UriKind.Relative, out Uri uri ) )
                    {
                        lockOffImage = new BitmapImage( uri );
                    }
                }
                return lockOffImage;
            }
        }

        public Object ConvertBack( Object value, Type targetType, Object parameter, 
                                   System.Globalization.CultureInfo culture )
        {
            // Returns null rather than mapping an image back to a Boolean.
            return null;
        }
    }
}
