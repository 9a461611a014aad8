using System.Globalization;

namespace CollegeLiveApp
{
    /// <summary>
    /// Between a list item (Picker.SelectedItem) and the stored TemplateListValue text; the
    /// ConverterParameter is the item list.
    /// </summary>
    public class TemplateListValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((IEnumerable<TemplateListValueView>)parameter).FirstOrDefault(a => a.TemplateListValue == (string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as TemplateListValueView)?.TemplateListValue;
        }
    }

    /// <summary>
    /// Between a DatePicker's date and the stored "yyyy-MM-dd" text.
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.TryParse((string)value, out DateTime Date) ? Date : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as DateTime?)?.ToString("yyyy-MM-dd");
        }
    }

    /// <summary>
    /// Between a TimePicker's time and the stored "HH:mm" text.
    /// </summary>
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeSpan.TryParse((string)value, out TimeSpan Time) ? Time : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as TimeSpan?)?.ToString(@"hh\:mm");
        }
    }
}
