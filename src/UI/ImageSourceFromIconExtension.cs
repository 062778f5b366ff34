/*
 * Markup extension that turns a System.Drawing.Icon into a WPF image source, so an icon can be
 * used in XAML where an image is expected. ContentProperty lets the icon be given as element
 * content instead of an Icon attribute.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace S4Launcher.UI
{
    [ContentProperty("Icon")]
    public class ImageSourceFromIconExtension : MarkupExtension
    {
        public Icon Icon { get; set; }

        public ImageSourceFromIconExtension()
        {
        }

        public ImageSourceFromIconExtension(Icon icon)
        {
            Icon = icon;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Builds a new bitmap from the icon's native handle each time the markup is evaluated.
            // Int32Rect.Empty takes the whole icon.
            return Imaging.CreateBitmapSourceFromHIcon(Icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
