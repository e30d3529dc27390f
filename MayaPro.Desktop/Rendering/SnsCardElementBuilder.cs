/*
 * Builds the WPF visual tree for one social-media card at a given size. It takes the theme's three
 * brushes, asks MayaSnsContentBuilder for the card data that matches the template, and stacks that
 * data as centered text blocks around a colored circle. The body goes in the upper star row of a
 * two-row grid, and a branded footer goes in the auto-sized bottom row. Font sizes, dot sizes and
 * most margins scale with the card's width or height, so one layout serves both square and tall
 * cards. The element is never attached to a window, so the caller must measure, arrange and render
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FortuneKit.Application.Operations;
using MayaPro.Application.Operations;

namespace MayaPro.Desktop.Rendering;

public static class SnsCardElementBuilder
{
    /// <summary>
    /// Width and height are in device-independent units. Padding is 7% of the width, so a 1080-wide
    /// card gets 75.6 on each side.
    /// </summary>
    public static FrameworkElement Build(SnsCardExportRequest request, double width, double height)
    {
        var (background, foreground, accent) = ThemeColors(request.ColorTheme);
        var padding = width * 0.07;
        var root = new Grid
        {
            Width = width,
            Height = height,
            Background = background
        };
        // The footer's Auto row is sized first and the star row takes whatever height is left, so
        // the footer always keeps its natural height.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // Any template value not listed here yields an empty StackPanel, so the card renders only
        // the background and footer instead of throwing.
        FrameworkElement content = request.Template switch
        {
            SnsCardTemplateKind.TodayKin => BuildToday(MayaSnsContentBuilder.BuildTodayKin(request.Settings, request.Date), foreground, accent, width, height, padding),
            SnsCardTemplateKind.BirthSeal => BuildBirthSeal(MayaSnsContentBuilder.BuildBirthSeal(request.ReferenceProfile), foreground, accent, width, height, padding),
            SnsCardTemplateKind.WaveTheme => BuildWave(MayaSnsContentBuilder.BuildWaveTheme(request.Settings, request.Date), foreground, accent, width, height, padding),
            _ => new StackPanel()
        };
        // The body is wrapped before it is placed in row 0, so the Viewbox is what receives that
        // row's bounded size.
        var fitted = WrapToFit(content);
        Grid.SetRow(fitted, 0);
        root.Children.Add(fitted);
        var footer = BuildFooter(request.Profile, foreground, accent, padding);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    // 本文は縮められるよう Viewbox で囲む（長文で要素が画面外へはみ出さないように）。
    private static Viewbox WrapToFit(FrameworkElement content)
    {
        // With Uniform stretch and DownOnly direction, content is laid out at its natural size and
        // scaled down evenly only when it overflows the row. Short content is never enlarged past
        // its designed font sizes.
        return new Viewbox
        {
            Child = content,
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch
        };
    }

    /// <summary>
    /// Returns the background, foreground and accent brushes. The builders use the accent as the
    /// muted brush for secondary text, the circle outline and the footer rule. Any theme other than
    /// the two named ones gets the default tuple.
    /// </summary>
    private static (Brush Background, Brush Foreground, Brush Accent) ThemeColors(SnsCardColorThemeKind theme)
    {
        return theme switch
        {
            SnsCardColorThemeKind.Obsidian
                => (Brush(27, 26, 36), Brushes.White, Brush(196, 192, 214)),
            SnsCardColorThemeKind.Kinari
                => (Brush(243, 235, 221), Brush(42, 30, 12), Brush(124, 107, 79)),
            _
                => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128))
        };
    }

    private static SolidColorBrush Brush(byte r, byte g, byte b)
    {
        return new SolidColorBrush(Color.FromRgb(r, g, b));
    }

    /// <summary>
    /// Only the three listed color names get a colored fill; every other name, including an empty
    /// one, gets a white fill. The outline still makes the circle visible on a white background.
    /// The 3-unit stroke and 14-unit vertical margins are fixed and do not scale with the card
    /// size.
    /// </summary>
    private static FrameworkElement ColorDot(string colorName, double size, Brush outline)
    {
        Brush fill = colorName switch
        {
            "赤" => Brush(200, 58, 58),
            "青" => Brush(47, 93, 181),
            "黄" => Brush(227, 177, 43),
            _ => Brushes.White
        };

        return new System.Windows.Shapes.Ellipse
        {
            Width = size,
            Height = size,
            Fill = fill,
            Stroke = outline,
            StrokeThickness = 3,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new Thickness(0, 14, 0, 14)
        };
    }

    /// <summary>
    /// The panel width is the card width minus padding on both sides, for example 1080 − 2 × 75.6 =
    /// 928.8. A Viewbox measures its child with unlimited space, so this explicit width is what
    /// makes wrapping text break inside the margins.
    /// </summary>
    private static StackPanel Panel(double width, double pad)
    {
        return new StackPanel
        {
            Width = width - pad * 2,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };
    }

    /// <summary>
    /// The order is: a heading with date and weekday, the circle, the large kin label, seal and
    /// tone, the day type, two keyword lines, the wave line, and an optional note. On a 1080-wide
    /// card the kin label is 140.4 and the keyword lines are 38.88.
    /// </summary>
    private static FrameworkElement BuildToday(SnsTodayKinCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var panel = Panel(width, pad);
        panel.Children.Add(Text($"{card.Date:yyyy年M月d日}（{card.Weekday}）のキン", width * 0.046, muted, TextAlignment.Center));
        panel.Children.Add(ColorDot(card.ColorName, width * 0.12, muted));
        panel.Children.Add(Text(card.KinLabel, width * 0.13, fg, TextAlignment.Center, bold: true));
        panel.Children.Add(Text(card.SealName + "・" + card.ToneLabel, width * 0.05, fg, TextAlignment.Center, bold: true, wrap: true, margin: new Thickness(0, height * 0.01, 0, 0)));
        // When IsGap is true, the fixed black-kin wording replaces the color name. The circle
        // above still uses ColorName.
        panel.Children.Add(Text(card.IsGap ? "黒キンの日" : card.ColorName + "の日", width * 0.034, muted, TextAlignment.Center, margin: new Thickness(0, height * 0.006, 0, height * 0.03)));
        panel.Children.Add(Text("紋章のキーワード　" + card.SealKeyword, width * 0.036, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, 4, 0, 4)));
        panel.Children.Add(Text("音のキーワード　" + card.ToneKeyword, width * 0.036, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, 4, 0, 4)));
        panel.Children.Add(Text(card.WaveLine, width * 0.028, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.025, 0, 0)));
        // The note is added only when it is non-empty, so ordinary days get no blank gap at the
        // bottom.
        if (!string.IsNullOrEmpty(card.LeapNote))
        {
            panel.Children.Add(Text(card.LeapNote, width * 0.024, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, 6, 0, 0)));
        }

        return panel;
    }

    /// <summary>
    /// This card reads ReferenceProfile instead of Settings and Date, so it comes out the same
    /// whatever date the request carries.
    /// </summary>
    private static FrameworkElement BuildBirthSeal(SnsBirthSealCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var panel = Panel(width, pad);
        panel.Children.Add(Text("出生の太陽の紋章", width * 0.046, muted, TextAlignment.Center));
        panel.Children.Add(ColorDot(card.ColorName, width * 0.10, muted));
        panel.Children.Add(Text(card.SealName, width * 0.11, fg, TextAlignment.Center, bold: true));
        panel.Children.Add(Text(card.SealReading + "　" + card.ColorName + "の紋章", width * 0.032, muted, TextAlignment.Center, margin: new Thickness(0, height * 0.006, 0, height * 0.03)));
        panel.Children.Add(Text("キーワード　" + card.Keyword, width * 0.04, fg, TextAlignment.Center, bold: true, wrap: true));
        panel.Children.Add(Text(card.Nature, width * 0.030, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.015, 0, 0)));
        panel.Children.Add(Text("強み　" + card.Strength, width * 0.028, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        panel.Children.Add(Text("気をつけたい点　" + card.Caution, width * 0.028, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, 6, 0, 0)));
        return panel;
    }

    /// <summary>
    /// Shows the wave label and period, the theme seal with its keyword and nature, the position
    /// within the wave, and the kin for the requested date.
    /// </summary>
    private static FrameworkElement BuildWave(SnsWaveThemeCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var panel = Panel(width, pad);
        panel.Children.Add(Text("いま巡る13日の波", width * 0.046, muted, TextAlignment.Center));
        panel.Children.Add(Text(card.WaveLabel, width * 0.056, fg, TextAlignment.Center, bold: true, wrap: true, margin: new Thickness(0, height * 0.015, 0, 0)));
        panel.Children.Add(Text(card.PeriodLabel, width * 0.040, muted, TextAlignment.Center, margin: new Thickness(0, 6, 0, 0)));
        panel.Children.Add(ColorDot(card.ColorName, width * 0.09, muted));
        panel.Children.Add(Text("波の主題　" + card.ThemeSealName, width * 0.060, fg, TextAlignment.Center, bold: true, wrap: true));
        panel.Children.Add(Text("キーワード　" + card.Keyword, width * 0.036, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.015, 0, 0)));
        panel.Children.Add(Text(card.Nature, width * 0.030, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, height * 0.015, 0, 0)));
        panel.Children.Add(Text(card.PositionLabel, width * 0.032, fg, TextAlignment.Center, bold: true, wrap: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text("この日のキン　" + card.TodayKinLabel, width * 0.028, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, 6, 0, 0)));
        return panel;
    }

    /// <summary>
    /// The footer's font size of 22 and its 10-unit rule margin are fixed, while its side and
    /// bottom margins follow the scaled padding.
    /// </summary>
    private static FrameworkElement BuildFooter(PractitionerProfile profile, Brush fg, Brush muted, double pad)
    {
        var footer = new StackPanel { Margin = new Thickness(pad, 0, pad, pad) };
        // A Border with only a top thickness draws a one-unit horizontal rule at 40% opacity above
        // the name line.
        footer.Children.Add(new Border
        {
            BorderBrush = muted,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Opacity = 0.4,
            Margin = new Thickness(0, 0, 0, 10)
        });
        // If the practitioner name is blank or whitespace, only the brand is shown; otherwise the
        // name follows the brand after a full-width space.
        var identity = string.IsNullOrWhiteSpace(profile.PractitionerName)
            ? profile.Brand
            : profile.Brand + "　" + profile.PractitionerName;
        footer.Children.Add(Text(identity, 22, fg, TextAlignment.Center, bold: true));
        return footer;
    }

    /// <summary>
    /// Font sizes are floored at 10. For example, a 300-wide card would compute 0.024 × 300 = 7.2
    /// for the note, and it renders at 10 instead. A null margin becomes a zero Thickness.
    /// </summary>
    private static System.Windows.Controls.TextBlock Text(
        string text,
        double fontSize,
        Brush foreground,
        TextAlignment alignment,
        bool bold = false,
        bool wrap = false,
        Thickness? margin = null)
    {
        return new System.Windows.Controls.TextBlock
        {
            Text = text,
            FontSize = Math.Max(10, fontSize),
            Foreground = foreground,
            TextAlignment = alignment,
            FontWeight = bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
            TextWrapping = wrap ? System.Windows.TextWrapping.Wrap : System.Windows.TextWrapping.NoWrap,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Margin = margin ?? default
        };
    }
}
