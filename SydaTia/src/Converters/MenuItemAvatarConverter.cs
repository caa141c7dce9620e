/*
 * Turns an avatar name and an active flag into a uniformly stretched image brush from the
 * application's images folder.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SydaTia.Converters
{
    /// <summary>
    /// (avatar name, is active) to the brush of images/{name}.png, or {name}_Active.png while
    /// active.
    /// </summary>
    public class MenuItemAvatarConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string avatarName = values[0] as string;
            if (string.IsNullOrEmpty(avatarName))
            {
                // An empty or missing name gives no brush.
                return null;
            }
            // Anything other than a true bool counts as inactive. For example, ("home", true)
            // loads images/home_Active.png and ("home", null) loads images/home.png.
            bool isActive = values[1] is bool && (bool)values[1];
            var image = new BitmapImage(new Uri(string.Format("pack://application:,,,/images/{0}{1}.png", avatarName, isActive ? "_Active" : "")));
            return new ImageBrush(image) { Stretch = Stretch.Uniform };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
