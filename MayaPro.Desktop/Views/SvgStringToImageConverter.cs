/*
 * Lets XAML bind an Image to a string that holds SVG markup, rendering it one way through
 * MayaSvgLiteRenderer.Render.
 */
using System.Globalization;
using System.Windows.Data;

namespace MayaPro.Desktop.Views;

/// <summary>
/// Converts an inline SVG string into a WPF <see cref="System.Windows.Media.DrawingImage"/>
/// for an <c>Image</c> control, using <see cref="MayaSvgLiteRenderer"/>.
/// </summary>
public sealed class SvgStringToImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A non-string, null or blank value gives no image, without calling the renderer.
        if (value is not string svg || string.IsNullOrWhiteSpace(svg))
            return null;
        try
        {
            return MayaSvgLiteRenderer.Render(svg);
        }
        catch
        {
            // Any parse/render fault leaves the Image empty instead of crashing the row.
            return null;
        }
    }

    /// <summary>
    /// Only one-way bindings are supported; any attempt to write back throws.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
