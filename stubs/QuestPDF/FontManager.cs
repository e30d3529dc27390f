/*
 * Stand-in for QuestPDF's font registration: fonts registered under a custom name are chosen by
 * weight when text asks for that family; any other family falls back to the system fonts.
 */
using SkiaSharp;

namespace QuestPDF.Drawing;

/// <summary>フォントの登録。</summary>
public static class FontManager
{
    private static readonly Dictionary<string, List<SKTypeface>> Families = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<(string?, int, int), SKTypeface> Cache = new();

    /// <summary>ストリームのフォントを指定名で登録する。同じ名前に太さ違いを重ねて登録できる。</summary>
    public static void RegisterFontWithCustomName(string fontName, Stream stream)
    {
        // The bytes are copied: the typeface reads glyphs lazily, after the caller has closed the stream.
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        var face = SKTypeface.FromData(SKData.CreateCopy(copy.ToArray())) ?? throw new ArgumentException("フォントを読み込めません。", nameof(stream));
        lock (Families)
        {
            if (!Families.TryGetValue(fontName, out var list)) Families[fontName] = list = [];
            list.Add(face);
            Cache.Clear();
        }
    }

    /// <summary>family と太さに合う書体。文字 ch を含まない書体は系の代替書体に替える。</summary>
    internal static SKTypeface Resolve(string? family, int weight, int ch)
    {
        lock (Families)
        {
            var key = (family, weight, ch < 0x3000 ? 0 : ch < 0x10000 ? 1 : ch);
            if (Cache.TryGetValue(key, out var hit) && hit.ContainsGlyph(ch)) return hit;
            SKTypeface? face = null;
            if (family is not null && Families.TryGetValue(family, out var list))
                face = list.OrderBy(f => Math.Abs(f.FontWeight - weight)).FirstOrDefault(f => f.ContainsGlyph(ch));
            face ??= family is null ? null : SKFontManager.Default.MatchFamily(family, new SKFontStyle(weight, 5, SKFontStyleSlant.Upright));
            if (face is null || !face.ContainsGlyph(ch))
                face = SKFontManager.Default.MatchCharacter(null, weight, 5, SKFontStyleSlant.Upright, ["ja-JP"], ch) ?? face ?? SKTypeface.Default;
            return Cache[key] = face;
        }
    }
}
