/*
 * Binding converter that turns a Boolean into one of two images loaded from relative asset paths:
 * true gives the on image and false the off image. Each bitmap is built the first time it is asked
 * for and then kept in a static field, so every instance of the converter returns the same two
 * objects.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AlmeNia.BrariTec.Library
{
    [ValueConversion( typeof( Boolean ), typeof( BitmapImage ) )]
    public class BrariTecImageConverter : IValueConverter
    {
        /// <summary>
        /// Static lazy caches shared by all instances; they stay null until the matching branch of
        /// Convert first runs.
        /// </summary>
        private static BitmapImage brariTecOnImage;
        private static BitmapImage brariTecOffImage;

        public Object Convert( Object value, Type targetType, Object parameter, 
                               System.Globalization.CultureInfo culture )
        {
            if( (Boolean)value )
            {
                if( brariTecOnImage == null )
                {
                    // The image is only built if the URI parses; otherwise the field stays null
                    // and null is returned for this call.
                    if( Uri.TryCreate( "./Assets/braritec.png", UriKind.Relative, out Uri uri ) )
                    {
                        brariTecOnImage = new BitmapImage( uri );
                    }
                }
                return brariTecOnImage;
            }
            else
            {
                if( brariTecOffImage == null )
                {
                    if( Uri.TryCreate( "./Assets/off-air.png", UriKind.Relative, out Uri uri ) )
                    {
                        brariTecOffImage = new BitmapImage( uri );
                    }
                }
                return brariTecOffImage;
            }
        }

        public Object ConvertBack( Object value, Type targetType, Object parameter, 
                                   System.Globalization.CultureInfo culture )
        {
            // Returns null instead of throwing, so a two-way binding gets no value back.
            return null;
        }
    }
}
