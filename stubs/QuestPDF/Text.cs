/*
 * Stand-in for QuestPDF's text: a mutable descriptor (styles set after Text() still apply) and
 * the text element that resolves the style cascade, breaks Japanese text into lines (between any
 * two characters, at spaces in Latin text, honouring '\n', with simple kinsoku) and draws it.
 */
using System.Text;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent
{
    /// <summary>文字ブロックの書式指定。後から呼んだ指定もそのまま描画に効く。</summary>
    public sealed class TextBlockDescriptor
    {
        internal TextStyle Style = TextStyle.Default;
        internal TextBlockDescriptor() { }

        public TextBlockDescriptor FontSize(float value) { Style = Style with { Size = value }; return this; }
        public TextBlockDescriptor FontColor(string color) { Style = Style with { Color = color }; return this; }
        public TextBlockDescriptor LineHeight(float? factor) { Style = Style with { Height = factor }; return this; }
        public TextBlockDescriptor SemiBold() { Style = Style with { Weight = 600 }; return this; }
        public TextBlockDescriptor Bold() { Style = Style with { Weight = 700 }; return this; }
    }

    /// <summary>TextStyle を組み立てる拡張。</summary>
    public static class TextStyleExtensions
    {
        public static TextStyle LineHeight(this TextStyle style, float? factor) => style with { Height = factor };
        public static TextStyle FontSize(this TextStyle style, float value) => style with { Size = value };
        public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
        public static TextStyle FontFamily(this TextStyle style, string family) => style with { Family = family };
    }
}

namespace QuestPDF.Elements
{
    using QuestPDF.Fluent;

    /// <summary>一行分の文字列と幅。</summary>
    internal sealed record TextLine(string Text, float Width);

    internal sealed class TextEl : Element
    {
        private const string NoStart = "、。，．,.)）]］｝」』】〕〉》・ー…‥！？!?ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ々ゝゞ";
        private const string NoEnd = "(（[［｛「『【〔〈《";
        private static readonly Dictionary<(SKTypeface, float, bool, int), float> Advances = new();
        private readonly string _text;
        private readonly TextBlockDescriptor _desc;
        private TextStyle _style = TextStyle.Default;
        private List<TextLine>? _lines;
        private float _linesWidth = -1;

        public TextEl(string text, TextBlockDescriptor desc) { _text = text ?? ""; _desc = desc; }

        private TextEl(TextEl src, List<TextLine> lines)
        {
            _text = src._text; _desc = src._desc; _style = src._style; _lines = lines; _linesWidth = float.NaN;
        }

        private float Size => _style.Size ?? 12f;
        private float LineH => Size * (_style.Height ?? 1.2f);
        private int Weight => _style.Weight ?? 400;

        public override void Prepare(TextStyle style) => _style = _desc.Style.Over(style);

        private List<TextLine> Lines(float w)
        {
            if (float.IsNaN(_linesWidth)) return _lines!;
            if (_lines is null || Math.Abs(_linesWidth - w) > 0.01f) { _lines = Break(w); _linesWidth = w; }
            return _lines;
        }

        public override float Measure(float w) => Math.Max(1, Lines(w).Count) * LineH;

        public override float NaturalWidth(float w) =>
            Math.Min(w, _text.Replace("\r", "").Split('\n').Max(l => Widths(l).Sum(x => x.W)) + 0.5f);

        public override (Element?, Element?) Split(float w, float avail, bool fresh)
        {
            var lines = Lines(w);
            int fit = (int)Math.Floor((avail + Eps) / LineH);
            if (fit >= lines.Count) return (this, null);
            // When an empty page has no room for even one line, this stub places one line anyway
            // and the page clip cuts it. QuestPDF fails the document with a layout exception
            // instead.
            if (fit <= 0) return fresh ? (new TextEl(this, lines.Take(1).ToList()), Rest(lines, 1)) : (null, this);
            return (new TextEl(this, lines.Take(fit).ToList()), Rest(lines, fit));
        }

        private Element? Rest(List<TextLine> lines, int from) => from >= lines.Count ? null : new TextEl(this, lines.Skip(from).ToList());

        public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
        {
            using var paint = new SKPaint { Color = Paint.Parse(_style.Color ?? "#000000"), IsAntialias = true };
            float top = y;
            foreach (var line in Lines(w))
            {
                float cx = x;
                foreach (var (run, face) in Runs(line.Text))
                {
                    using var font = MakeFont(face);
                    var m = font.Metrics;
                    float baseline = top + (LineH - (m.Descent - m.Ascent)) / 2 - m.Ascent;
                    canvas.DrawText(run, cx, baseline, SKTextAlign.Left, font, paint);
                    cx += font.MeasureText(run);
                }
                top += LineH;
            }
        }

        private SKFont MakeFont(SKTypeface face) =>
            new(face, Size) { Embolden = Weight >= 600 && face.FontWeight < 600, Subpixel = true, Hinting = SKFontHinting.None };

        /// <summary>同じ書体が続く文字をまとめた描画単位。</summary>
        private IEnumerable<(string, SKTypeface)> Runs(string text)
        {
            var sb = new StringBuilder();
            SKTypeface? cur = null;
            foreach (var r in text.EnumerateRunes())
            {
                var face = FontManager.Resolve(_style.Family, Weight, r.Value);
                if (cur is not null && face != cur) { yield return (sb.ToString(), cur); sb.Clear(); }
                cur = face; sb.Append(r.ToString());
            }
            if (cur is not null && sb.Length > 0) yield return (sb.ToString(), cur);
        }

        private List<(string S, float W)> Widths(string text)
        {
            var list = new List<(string, float)>();
            foreach (var r in text.EnumerateRunes())
            {
                var face = FontManager.Resolve(_style.Family, Weight, r.Value);
                var key = (face, Size, Weight >= 600, r.Value);
                float adv;
                lock (Advances)
                    if (!Advances.TryGetValue(key, out adv))
                    {
                        using var font = MakeFont(face);
                        Advances[key] = adv = font.MeasureText(r.ToString());
                    }
                list.Add((r.ToString(), adv));
            }
            return list;
        }

        /// <summary>幅 w に収まるよう行を折る。改行文字は必ず改行にする。</summary>
        private List<TextLine> Break(float w)
        {
            var result = new List<TextLine>();
            foreach (var para in _text.Replace("\r\n", "\n").Split('\n'))
            {
                var cs = Widths(para);
                int start = 0;
                while (start < cs.Count)
                {
                    float used = 0; int i = start;
                    while (i < cs.Count && (i == start || used + cs[i].W <= w)) used += cs[i++].W;
                    int cut = i;
                    if (i < cs.Count)
                    {
                        for (int k = i; k > start; k--)
                            if (CanBreak(cs, k)) { cut = k; break; }
                    }
                    var text = string.Concat(cs.Skip(start).Take(cut - start).Select(c => c.S)).TrimEnd();
                    result.Add(new TextLine(text, Widths(text).Sum(c => c.W)));
                    start = cut;
                    while (start < cs.Count && start > 0 && cs[start].S == " ") start++;
                }
                if (cs.Count == 0) result.Add(new TextLine("", 0));
            }
            return result;
        }

        /// <summary>k 番目の文字の前で折り返せるか。</summary>
        private static bool CanBreak(List<(string S, float W)> cs, int k)
        {
            string prev = cs[k - 1].S, next = cs[k].S;
            if (NoStart.Contains(next) || NoEnd.Contains(prev)) return false;
            if (prev == " " || next == " ") return true;
            return !IsWordChar(prev) || !IsWordChar(next);
        }

        private static bool IsWordChar(string s) => s.Length == 1 && s[0] < 0x2E80 && !char.IsWhiteSpace(s[0]);
    }
}
