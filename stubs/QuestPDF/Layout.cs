/*
 * Stand-in for QuestPDF's layout engine. Every element measures its height for a width, draws
 * itself into a box (rows and table rows stretch their cells to a shared height) and splits at a
 * page end: columns between items, text between lines, tables between whole rows with the header
 * repeated, ShowEntire blocks only when they cannot fit on an empty page either.
 */
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace QuestPDF.Elements;

/// <summary>拡張メソッドが子要素を差し込む入れ物。</summary>
internal class Slot : IContainer
{
    public Element? Child;
    /// <summary>この入れ物を子として持つ装飾（組み立て中に直前の装飾へ値を足すため）。</summary>
    public Decorator? Owner;
    public Element El => Child ?? Empty.Instance;
}

/// <summary>表のセルの入れ物（列の結合数を持つ）。</summary>
internal sealed class CellSlot : Slot, ITableCellContainer
{
    public int Span = 1;
}

internal abstract class Element
{
    protected const float Eps = 0.01f;
    public virtual IEnumerable<Element> Children => [];
    public virtual void Prepare(TextStyle style) { foreach (var c in Children) c.Prepare(style); }
    /// <summary>幅 w での自然な高さ。</summary>
    public abstract float Measure(float w);
    /// <summary>幅 w 以内での自然な幅。</summary>
    public virtual float NaturalWidth(float w) => w;
    public abstract void Draw(SKCanvas canvas, float x, float y, float w, float h);
    /// <summary>高さ avail に入る前半と残り。fresh はページにまだ何も置いていないこと（そのときは必ず何か置く）。</summary>
    public virtual (Element? Head, Element? Tail) Split(float w, float avail, bool fresh) =>
        fresh || Measure(w) <= avail + Eps ? (this, null) : (null, this);
}

internal sealed class Empty : Element
{
    public static readonly Empty Instance = new();
    public override float Measure(float w) => 0;
    public override float NaturalWidth(float w) => 0;
    public override void Draw(SKCanvas canvas, float x, float y, float w, float h) { }
}

internal sealed class PageBreakEl : Element
{
    public override float Measure(float w) => 0;
    public override void Draw(SKCanvas canvas, float x, float y, float w, float h) { }
}

/// <summary>子を一つ持つ装飾。余白（Insets）を取り、前後に自分を描く。分割では同じ装飾で両片を包む。</summary>
internal abstract class Decorator : Element
{
    public Slot Inner;
    protected Decorator() => Inner = new Slot { Owner = this };
    protected Element C => Inner.El;
    public override IEnumerable<Element> Children => [C];
    protected virtual (float L, float T, float R, float B) Insets => (0, 0, 0, 0);
    protected virtual void Before(SKCanvas canvas, float x, float y, float w, float h) { }
    protected virtual void After(SKCanvas canvas, float x, float y, float w, float h) { }

    protected Decorator With(Element? child)
    {
        var d = (Decorator)MemberwiseClone();
        d.Inner = new Slot { Child = child };
        return d;
    }

    public override float Measure(float w) { var (l, t, r, b) = Insets; return C.Measure(w - l - r) + t + b; }
    public override float NaturalWidth(float w) { var (l, _, r, _) = Insets; return Math.Min(w, C.NaturalWidth(w - l - r) + l + r); }

    public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
    {
        var (l, t, r, b) = Insets;
        Before(canvas, x, y, w, h);
        C.Draw(canvas, x + l, y + t, w - l - r, h - t - b);
        After(canvas, x, y, w, h);
    }

    public override (Element?, Element?) Split(float w, float avail, bool fresh)
    {
        if (Measure(w) <= avail + Eps) return (this, null);
        var (l, t, r, b) = Insets;
        var (head, tail) = C.Split(w - l - r, avail - t - b, fresh);
        return (head is null ? null : With(head), tail is null ? null : With(tail));
    }
}

internal sealed class PaddingEl(float l, float t, float r, float b) : Decorator
{
    protected override (float L, float T, float R, float B) Insets => (l, t, r, b);
}

internal sealed class BackgroundEl(string color) : Decorator
{
    protected override void Before(SKCanvas canvas, float x, float y, float w, float h)
    {
        using var paint = new SKPaint { Color = Paint.Parse(color), Style = SKPaintStyle.Fill };
        canvas.DrawRect(x, y, w, h, paint);
    }
}

/// <summary>枠線。太さは辺ごと、色は後から BorderColor で変えられる。線は箱の内側に引く。</summary>
internal sealed class BorderEl : Decorator
{
    public float L, T, R, B;
    public string Color = "#000000";

    protected override void After(SKCanvas canvas, float x, float y, float w, float h)
    {
        using var paint = new SKPaint { Color = Paint.Parse(Color), Style = SKPaintStyle.Fill };
        if (T > 0) canvas.DrawRect(x, y, w, T, paint);
        if (B > 0) canvas.DrawRect(x, y + h - B, w, B, paint);
        if (L > 0) canvas.DrawRect(x, y, L, h, paint);
        if (R > 0) canvas.DrawRect(x + w - R, y, R, h, paint);
    }
}

/// <summary>ページに入りきらなければ丸ごと次ページへ送る。空のページにも入らないときだけ分割する。</summary>
internal sealed class ShowEntireEl : Decorator
{
    public override (Element?, Element?) Split(float w, float avail, bool fresh)
    {
        if (Measure(w) <= avail + Eps) return (this, null);
        // On a page that already holds content, a block that does not fit moves whole to the next
        // page, as in QuestPDF. On an empty page this stub splits it instead, whereas QuestPDF
        // stops with a layout exception.
        return fresh ? C.Split(w, avail, fresh) : (null, this);
    }
}

/// <summary>横位置（0 左, 1 中央, 2 右, null 全幅）と縦位置（null 上, 1 中央）。横位置は子を自然な幅に縮める。</summary>
internal sealed class AlignEl(int? horizontal, int? vertical) : Decorator
{
    private float ChildWidth(float w) => horizontal is null ? w : C.NaturalWidth(w);
    public override float Measure(float w) => C.Measure(ChildWidth(w));

    public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
    {
        float cw = ChildWidth(w), ch = C.Measure(cw);
        float dx = (w - cw) * (horizontal ?? 0) / 2f;
        float dy = vertical is 1 ? Math.Max(0, (h - ch) / 2f) : 0;
        C.Draw(canvas, x + dx, y + dy, cw, vertical is 1 ? ch : h);
    }

    public override (Element?, Element?) Split(float w, float avail, bool fresh)
    {
        if (Measure(w) <= avail + Eps) return (this, null);
        var (head, tail) = C.Split(ChildWidth(w), avail, fresh);
        return (head is null ? null : With(head), tail is null ? null : With(tail));
    }
}

internal sealed class WidthEl(float width) : Decorator
{
    public override float Measure(float w) => C.Measure(Math.Min(width, w));
    public override float NaturalWidth(float w) => Math.Min(width, w);
    public override void Draw(SKCanvas canvas, float x, float y, float w, float h) => C.Draw(canvas, x, y, Math.Min(width, w), h);
}

internal sealed class HeightEl(float height) : Decorator
{
    public override float Measure(float w) => height;
    /// <summary>
    /// On an empty page, a fixed height taller than the room left is placed anyway in this stub,
    /// and the child is drawn without clipping. QuestPDF raises a layout exception for content that
    /// cannot fit even on an empty page.
    /// </summary>
    public override (Element?, Element?) Split(float w, float avail, bool fresh) =>
        fresh || height <= avail + Eps ? (this, null) : (null, this);
    public override void Draw(SKCanvas canvas, float x, float y, float w, float h) => C.Draw(canvas, x, y, w, Math.Max(h, height));
}

/// <summary>子孫の文字に既定の書式を重ねる。</summary>
internal sealed class DefaultStyleEl(Func<TextStyle, TextStyle> style) : Decorator
{
    public override void Prepare(TextStyle parent) => C.Prepare(style(TextStyle.Default).Over(parent));
}

internal sealed class ColumnEl(List<Element> items) : Element
{
    public readonly List<Slot> Slots = [];
    private List<Element> Items => items.Count > 0 || Slots.Count == 0 ? items : Slots.Select(s => s.El).ToList();
    public override IEnumerable<Element> Children => Items;
    public override float Measure(float w) => Items.Sum(i => i.Measure(w));
    public override float NaturalWidth(float w) => Items.Count == 0 ? 0 : Items.Max(i => i.NaturalWidth(w));

    public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
    {
        foreach (var item in Items)
        {
            float ih = item.Measure(w);
            item.Draw(canvas, x, y, w, ih);
            y += ih;
        }
    }

    public override (Element?, Element?) Split(float w, float avail, bool fresh)
    {
        var all = Items;
        var head = new List<Element>();
        float used = 0;
        for (int i = 0; i < all.Count; i++)
        {
            var e = all[i];
            if (e is PageBreakEl)
            {
                if (head.Count == 0 && fresh) continue;
                return (new ColumnEl(head), Tail(all.Skip(i + 1)));
            }
            float h = e.Measure(w);
            if (used + h <= avail + Eps) { head.Add(e); used += h; continue; }
            var (a, b) = e.Split(w, avail - used, fresh && head.Count == 0);
            if (a is not null) head.Add(a);
            var rest = Tail((b is null ? [] : new[] { b }).Concat(all.Skip(i + 1)));
            return (head.Count > 0 ? new ColumnEl(head) : null, rest);
        }
        return (this, null);
    }

    private static Element? Tail(IEnumerable<Element> items)
    {
        var list = items.ToList();
        return list.Count == 0 ? null : new ColumnEl(list);
    }
}

/// <summary>横並び。固定幅→自然幅（Auto）→比率の順に幅を配り、全項目を行の高さに伸ばす。</summary>
internal sealed class RowEl : Element
{
    public readonly List<(int Kind, float Size, Slot Slot)> Items = []; // Kind 0 固定, 1 自然幅, 2 比率
    public override IEnumerable<Element> Children => Items.Select(i => i.Slot.El);

    private float[] Widths(float w)
    {
        var ws = new float[Items.Count];
        float left = w;
        for (int i = 0; i < ws.Length; i++) if (Items[i].Kind == 0) left -= ws[i] = Items[i].Size;
        for (int i = 0; i < ws.Length; i++) if (Items[i].Kind == 1) left -= ws[i] = Items[i].Slot.El.NaturalWidth(Math.Max(0, left));
        float total = Items.Where(i => i.Kind == 2).Sum(i => i.Size);
        for (int i = 0; i < ws.Length; i++) if (Items[i].Kind == 2) ws[i] = Math.Max(0, left) * Items[i].Size / total;
        return ws;
    }

    public override float Measure(float w)
    {
        var ws = Widths(w);
        return Items.Count == 0 ? 0 : Items.Select((it, i) => it.Slot.El.Measure(ws[i])).Max();
    }

    public override float NaturalWidth(float w) =>
        Math.Min(w, Items.Sum(i => i.Kind == 0 ? i.Size : i.Slot.El.NaturalWidth(w)));

    public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
    {
        var ws = Widths(w);
        for (int i = 0; i < ws.Length; i++) { Items[i].Slot.El.Draw(canvas, x, y, ws[i], h); x += ws[i]; }
    }
}

/// <summary>表。行はセルの列結合数から組み、ヘッダーは分割後の各ページで繰り返す。行は分割しない。</summary>
internal sealed class TableEl : Element
{
    public readonly List<(bool Constant, float Size)> Columns = [];
    public readonly List<CellSlot> HeaderCells = [], Cells = [];
    private List<List<CellSlot>>? _header, _rows;

    private TableEl Copy(List<List<CellSlot>> rows)
    {
        var t = new TableEl { _header = _header, _rows = rows };
        t.Columns.AddRange(Columns);
        return t;
    }

    private List<List<CellSlot>> Header => _header ??= Group(HeaderCells);
    private List<List<CellSlot>> Rows => _rows ??= Group(Cells);
    public override IEnumerable<Element> Children => Header.Concat(Rows).SelectMany(r => r).Select(c => c.El);

    private List<List<CellSlot>> Group(List<CellSlot> cells)
    {
        var rows = new List<List<CellSlot>>();
        List<CellSlot>? cur = null;
        int filled = 0;
        foreach (var cell in cells)
        {
            if (cur is null || filled >= Columns.Count) { rows.Add(cur = []); filled = 0; }
            cur.Add(cell);
            filled += Math.Max(1, cell.Span);
        }
        return rows;
    }

    private float[] ColumnWidths(float w)
    {
        float rel = Columns.Where(c => !c.Constant).Sum(c => c.Size);
        float left = Math.Max(0, w - Columns.Where(c => c.Constant).Sum(c => c.Size));
        return Columns.Select(c => c.Constant ? c.Size : left * c.Size / rel).ToArray();
    }

    private IEnumerable<(CellSlot Cell, float X, float W)> Place(List<CellSlot> row, float[] cw)
    {
        int col = 0; float x = 0;
        foreach (var cell in row)
        {
            int span = Math.Min(Math.Max(1, cell.Span), cw.Length - col);
            float w = cw.Skip(col).Take(span).Sum();
            yield return (cell, x, w);
            x += w; col += span;
        }
    }

    private float RowHeight(List<CellSlot> row, float[] cw) => Place(row, cw).Select(p => p.Cell.El.Measure(p.W)).DefaultIfEmpty(0).Max();

    public override float Measure(float w)
    {
        var cw = ColumnWidths(w);
        return Header.Concat(Rows).Sum(r => RowHeight(r, cw));
    }

    public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
    {
        var cw = ColumnWidths(w);
        foreach (var row in Header.Concat(Rows))
        {
            float rh = RowHeight(row, cw);
            foreach (var (cell, cx, cwid) in Place(row, cw)) cell.El.Draw(canvas, x + cx, y, cwid, rh);
            y += rh;
        }
    }

    public override (Element?, Element?) Split(float w, float avail, bool fresh)
    {
        var cw = ColumnWidths(w);
        float used = Header.Sum(r => RowHeight(r, cw));
        int n = 0;
        while (n < Rows.Count && used + RowHeight(Rows[n], cw) <= avail + Eps) used += RowHeight(Rows[n++], cw);
        if (n == Rows.Count) return (this, null);
        if (n == 0 && !fresh) return (null, this);
        n = Math.Max(n, 1);
        return (Copy(Rows.Take(n).ToList()), n >= Rows.Count ? null : Copy(Rows.Skip(n).ToList()));
    }
}

internal sealed class LineEl(float thickness) : Element
{
    public string Color = "#000000";
    public override float Measure(float w) => thickness;
    public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
    {
        using var paint = new SKPaint { Color = Paint.Parse(Color), Style = SKPaintStyle.Fill };
        canvas.DrawRect(x, y, w, thickness, paint);
    }
}

/// <summary>SVG 図。与えられた幅に縮尺し、高さは viewBox の縦横比から決める。</summary>
internal sealed class SvgEl : Element
{
    private readonly SKPicture? _picture;

    public SvgEl(string markup)
    {
        var svg = new SKSvg();
        _picture = svg.FromSvg(markup);
    }

    private SKRect Bounds => _picture?.CullRect ?? SKRect.Empty;
    public override float Measure(float w) => Bounds.Width <= 0 ? 0 : w * Bounds.Height / Bounds.Width;

    public override void Draw(SKCanvas canvas, float x, float y, float w, float h)
    {
        if (_picture is null || Bounds.Width <= 0) return;
        canvas.Save();
        canvas.Translate(x, y);
        canvas.Scale(w / Bounds.Width);
        canvas.Translate(-Bounds.Left, -Bounds.Top);
        canvas.DrawPicture(_picture);
        canvas.Restore();
    }
}

internal static class Paint
{
    /// <summary>"#RRGGBB" / "#AARRGGBB" を色にする。読めない値は黒。</summary>
    public static SKColor Parse(string? color) => SKColor.TryParse(color ?? "", out var c) ? c : SKColors.Black;
}
