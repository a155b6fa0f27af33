using System;
using System.Globalization;
using System.Windows.Data;
using Symelor.Safelock.Globalization;

namespace Common.UserInterface
{
    /// <summary>
    /// Shows a value (an enum value, say) by the text of its name in the current language.
    /// </summary>
    public class TranslateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : value.ToString().Translate();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
