/*
 * A radio button that carries three separate icon images, one each for the normal, hover and
 * selected looks, as dependency properties for a style or template to bind to. A grouped radio
 * button allows only one selection at a time, which fits a set of tab buttons. The static
 * constructor makes the control look for a style of its own rather than the plain RadioButton
 * style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SydaTia.Controls
{
    public class MainWindowLeftTabButton : RadioButton
    {
        static MainWindowLeftTabButton()
        {
            // Points the default style lookup at this type, so WPF uses a style keyed by
            // MainWindowLeftTabButton; without it the inherited RadioButton style would apply and
            // no template would show the icon properties.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MainWindowLeftTabButton), new FrameworkPropertyMetadata(typeof(MainWindowLeftTabButton)));
        }

        /// <summary>
        /// Registered without metadata, so each icon property defaults to null until a style or
        /// markup sets it.
        /// </summary>
        public static readonly DependencyProperty IconNormalProperty =
            DependencyProperty.Register("IconNormal", typeof(ImageSource), typeof(MainWindowLeftTabButton));

        public ImageSource IconNormal
        {
            get { return (ImageSource)GetValue(IconNormalProperty); }
            set
            {
                SetValue(IconNormalProperty, value);
            }
        }

        public static readonly DependencyProperty IconHoverProperty =
            DependencyProperty.Register("IconHover", typeof(ImageSource), typeof(MainWindowLeftTabButton));

        public ImageSource IconHover
        {
            get { return (ImageSource)GetValue(IconHoverProperty); }
            set
            {
                SetValue(IconHoverProperty, value);
            }
        }

        public static readonly DependencyProperty IconSelectedProperty =
            DependencyProperty.Register("IconSelected", typeof(ImageSource), typeof(MainWindowLeftTabButton));

        public ImageSource IconSelected
        {
            get { return (ImageSource)GetValue(IconSelectedProperty); }
            set
            {
                SetValue(IconSelectedProperty, value);
            }
        }
    }
}
