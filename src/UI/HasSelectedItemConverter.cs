using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace S4Launcher.UI
{
    public class HasSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
#if DEBUG
            MessageBox.Show(value?.ToString() + "\n" + targetType.ToString() + "\n" + parameter?.ToString() + "\n" + culture.ToString());
#endif
            return value is int index ? (index != -1) : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
#if DEBUG
            MessageBox.Show(value?.ToString() + "\n" + targetType.ToString() + "\n" + parameter?.ToString() + "\n" + culture.ToString());
#endif
            throw new NotSupportedException();
        }
    }
}
