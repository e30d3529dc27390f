/*
 * Registers the report font family once per process: the bundled files when they are present,
 * otherwise an installed Japanese Mincho font under the same family name, so the pages always
 * have Japanese glyphs.
 */
using QuestPDF.Drawing;
using SkiaSharp;

namespace FortuneKit.Pdf;

/// <summary>鑑定書フォントの登録。</summary>
public static class PdfFonts
{
    private static readonly HashSet<string> Registered = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>明朝体の代わりに探すシステムフォント（見つかった最初のもの）。</summary>
    private static readonly string[] SystemMincho = ["IPAexMincho", "IPAMincho", "Noto Serif CJK JP", "Yu Mincho", "MS Mincho", "IPAexGothic"];

    /// <summary>
    /// directory 内の fileNames を family として登録する。ファイルが一つもなければシステムの明朝体を同じ名前で登録する。
    /// 二度目以降の呼び出しは何もしない。
    /// </summary>
    public static void EnsureRegistered(string family, string directory, string[] fileNames)
    {
        lock (Registered)
        {
            if (Registered.Contains(family)) return;
            bool any = false;
            foreach (var file in fileNames)
            {
                var path = Path.Combine(directory, file);
                if (!File.Exists(path)) continue;
                using var stream = File.OpenRead(path);
                FontManager.RegisterFontWithCustomName(family, stream);
                any = true;
            }

            if (!any)
            {
                var face = SystemMincho
                    .Select(n => SKFontManager.Default.MatchFamily(n))
                    .FirstOrDefault(f => f is not null && SystemMincho.Contains(f.FamilyName) && f.ContainsGlyph('鑑'));
                if (face is not null)
                {
                    using var asset = face.OpenStream();
                    using var data = SKData.Create(asset);
                    using var stream = data.AsStream();
                    FontManager.RegisterFontWithCustomName(family, stream);
                }
            }

            Registered.Add(family);
        }
    }
}
