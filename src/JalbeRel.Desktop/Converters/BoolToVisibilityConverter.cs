/*
 * Maps a boxed true to Visible and anything else, including null or a non-bool value, to
 * Collapsed. Converting back always returns Visible, whatever the input.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace JalbeRel.Desktop.Converters;

public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is true
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return Visibility.Visible;
    }
}
