/*
 * Mirrors the plain converter: a boxed true collapses the element, while false, null or any
 * non-bool value shows it. Converting back always yields Collapsed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace JalbeRel.Desktop.Converters;

public sealed class InverseBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is true
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return Visibility.Collapsed;
    }
}
