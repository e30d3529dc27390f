/*
 * Stand-in for QuestPDF's fluent API: the document, page, column, row and table descriptors and
 * the container extensions that MayaPro.Pdf and FortuneKit.Pdf call. Each extension puts an
 * element from Layout.cs into the container and returns the container of its child.
 */
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>PDF 文書。Create で組み、GeneratePdf / GenerateImages で出力する。</summary>
public sealed class Document : IDocumentContainer
{
    internal readonly List<PageDescriptor> PageSets = [];
    private Document() { }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var doc = new Document();
        handler(doc);
        return doc;
    }
}

/// <summary>ページ集合の設定。内容は必要なだけページを送り、ヘッダー・フッターは各ページに繰り返す。</summary>
public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float MarginValue = 40;
    internal string Color = Colors.White;
    internal TextStyle Style = TextStyle.Default;
    internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new(), ForegroundSlot = new();

    public void Size(PageSize size) => PageSize = size;
    public void Margin(float value) => MarginValue = value;
    public void PageColor(string color) => Color = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(Style);
    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
    public IContainer Foreground() => ForegroundSlot;
}

/// <summary>縦に積む項目の並び。</summary>
public sealed class ColumnDescriptor
{
    internal readonly ColumnEl Column = new([]);
    public IContainer Item() { var s = new Slot(); Column.Slots.Add(s); return s; }
}

/// <summary>横に並べる項目。</summary>
public sealed class RowDescriptor
{
    internal readonly RowEl Row = new();
    private IContainer Add(int kind, float size) { var s = new Slot(); Row.Items.Add((kind, size, s)); return s; }
    public IContainer RelativeItem(float size = 1) => Add(2, size);
    public IContainer ConstantItem(float size) => Add(0, size);
    public IContainer AutoItem() => Add(1, 0);
}

/// <summary>表の列幅の定義。</summary>
public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly TableEl Table;
    internal TableColumnsDefinitionDescriptor(TableEl table) => Table = table;
    public void ConstantColumn(float width) => Table.Columns.Add((true, width));
    public void RelativeColumn(float size = 1) => Table.Columns.Add((false, size));
}

/// <summary>表ヘッダーのセル。</summary>
public sealed class TableCellDescriptor
{
    private readonly List<CellSlot> _cells;
    internal TableCellDescriptor(List<CellSlot> cells) => _cells = cells;
    public ITableCellContainer Cell() { var s = new CellSlot(); _cells.Add(s); return s; }
}

/// <summary>表。セルは行優先で並ぶ。</summary>
public sealed class TableDescriptor
{
    internal readonly TableEl Table = new();
    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.HeaderCells));
    public ITableCellContainer Cell() { var s = new CellSlot(); Table.Cells.Add(s); return s; }
}

/// <summary>水平線の書式。</summary>
public sealed class LineDescriptor
{
    internal readonly LineEl Line;
    internal LineDescriptor(LineEl line) => Line = line;
    public LineDescriptor LineColor(string color) { Line.Color = color; return this; }
}

/// <summary>ページ集合を文書に加える。</summary>
public static class DocumentContainerExtensions
{
    public static IDocumentContainer Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)container).PageSets.Add(page);
        return container;
    }
}

/// <summary>入れ物に要素を置く拡張。</summary>
public static class ElementExtensions
{
    private static T Put<T>(IContainer container, T element) where T : Element
    {
        var slot = (Slot)container;
        if (slot.Child is not null) throw new InvalidOperationException("この入れ物にはすでに要素があります。");
        slot.Child = element;
        return element;
    }

    private static IContainer Wrap(IContainer container, Decorator d) => Put(container, d).Inner;

    public static IContainer Padding(this IContainer c, float value) => Wrap(c, new PaddingEl(value, value, value, value));
    public static IContainer PaddingTop(this IContainer c, float value) => Wrap(c, new PaddingEl(0, value, 0, 0));
    public static IContainer PaddingBottom(this IContainer c, float value) => Wrap(c, new PaddingEl(0, 0, 0, value));
    public static IContainer PaddingLeft(this IContainer c, float value) => Wrap(c, new PaddingEl(value, 0, 0, 0));
    public static IContainer PaddingHorizontal(this IContainer c, float value) => Wrap(c, new PaddingEl(value, 0, value, 0));
    public static IContainer PaddingVertical(this IContainer c, float value) => Wrap(c, new PaddingEl(0, value, 0, value));
    public static IContainer Background(this IContainer c, string color) => Wrap(c, new BackgroundEl(color));
    public static IContainer ShowEntire(this IContainer c) => Wrap(c, new ShowEntireEl());
    public static IContainer AlignCenter(this IContainer c) => Wrap(c, new AlignEl(1, null));
    public static IContainer AlignRight(this IContainer c) => Wrap(c, new AlignEl(2, null));
    public static IContainer AlignMiddle(this IContainer c) => Wrap(c, new AlignEl(null, 1));
    public static IContainer Width(this IContainer c, float value) => Wrap(c, new WidthEl(value));
    public static IContainer Height(this IContainer c, float value) => Wrap(c, new HeightEl(value));
    public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> style) => Wrap(c, new DefaultStyleEl(style));

    /// <summary>枠線。直前の装飾が枠線なら同じ枠線に辺や色を足す（BorderColor は前後どちらでもよい）。</summary>
    private static IContainer Border(IContainer c, Action<BorderEl> set)
    {
        if (c is Slot { Child: null, Owner: BorderEl existing }) { set(existing); return c; }
        var b = new BorderEl();
        set(b);
        return Wrap(c, b);
    }

    /// <summary>
    /// The unit argument is ignored in this stub, so the value always counts as points, unlike
    /// QuestPDF, which converts the value by the given unit before applying it to all four sides.
    /// </summary>
    public static IContainer Border(this IContainer c, float value, Unit unit = Unit.Point) => Border(c, b => b.L = b.T = b.R = b.B = value);
    public static IContainer BorderBottom(this IContainer c, float value) => Border(c, b => b.B = value);
    public static IContainer BorderTop(this IContainer c, float value) => Border(c, b => b.T = value);
    public static IContainer BorderColor(this IContainer c, string color) => Border(c, b => b.Color = color);

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
    {
        var d = new ColumnDescriptor();
        handler(d);
        Put(c, d.Column);
    }

    public static void Row(this IContainer c, Action<RowDescriptor> handler)
    {
        var d = new RowDescriptor();
        handler(d);
        Put(c, d.Row);
    }

    public static void Table(this IContainer c, Action<TableDescriptor> handler)
    {
        var d = new TableDescriptor();
        handler(d);
        Put(c, d.Table);
    }

    public static void Element(this IContainer c, Action<IContainer> handler) => handler(c);
    public static void PageBreak(this IContainer c) => Put(c, new PageBreakEl());
    public static void Svg(this IContainer c, string svgMarkup) => Put(c, new SvgEl(svgMarkup));

    public static LineDescriptor LineHorizontal(this IContainer c, float thickness) => new(Put(c, new LineEl(thickness)));

    public static TextBlockDescriptor Text(this IContainer c, string text)
    {
        var d = new TextBlockDescriptor();
        Put(c, new TextEl(text, d));
        return d;
    }

    public static ITableCellContainer ColumnSpan(this ITableCellContainer c, uint columns)
    {
        ((CellSlot)c).Span = (int)columns;
        return c;
    }
}
