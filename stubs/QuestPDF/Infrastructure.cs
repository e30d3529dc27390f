/*
 * Stand-in for QuestPDF (the real package is not used in this project). Only the members that
 * MayaPro.Pdf and FortuneKit.Pdf call are here, in QuestPDF's namespaces; layout and drawing are
 * done by this assembly on SkiaSharp (see Layout.cs, Text.cs, Rendering.cs).
 */
namespace QuestPDF.Infrastructure;

/// <summary>要素を一つ受け取る入れ物。拡張メソッドで装飾・配置を重ねる。</summary>
public interface IContainer { }

/// <summary>ページ集合（Page）を受け取る文書の入れ物。</summary>
public interface IDocumentContainer { }

/// <summary>単位。0 がポイント。</summary>
public enum Unit { Point = 0 }

/// <summary>画像出力の形式。</summary>
public enum ImageFormat { Png }

/// <summary>画像出力の圧縮品質。</summary>
public enum ImageCompressionQuality { High }

/// <summary>ページ画像出力の設定。</summary>
public sealed class ImageGenerationSettings
{
    public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
    public ImageCompressionQuality ImageCompressionQuality { get; set; } = ImageCompressionQuality.High;
    public int RasterDpi { get; set; } = 288;
}

/// <summary>文字の書式。未設定の値は親（ページ既定・DefaultTextStyle）から受け継ぐ。</summary>
public sealed record TextStyle
{
    internal float? Size { get; init; }
    internal string? Color { get; init; }
    internal float? Height { get; init; }
    internal int? Weight { get; init; }
    internal string? Family { get; init; }

    public static TextStyle Default { get; } = new();

    /// <summary>親の書式に自分の設定値を重ねた書式。</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        Height = Height ?? parent.Height,
        Weight = Weight ?? parent.Weight,
        Family = Family ?? parent.Family,
    };
}

/// <summary>表のセルの入れ物（ColumnSpan を指定できる）。</summary>
public interface ITableCellContainer : IContainer { }
