/*
 * Turns an SVG string into a frozen DrawingImage by parsing it as XML and drawing each child of
 * the root into one DrawingGroup. Children are drawn in document order, so later elements paint
 * over earlier ones. Every shape reads its numbers through ReadNumber, its fill through Fill and its
 * outline through Stroke, and both of those go through ParseBrush. Malformed XML throws to the
 * caller, while a bad path, colour or number only drops that piece or falls back to a default.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace MayaPro.Desktop.Views;

/// <summary>
/// Minimal SVG -> WPF <see cref="DrawingImage"/> renderer.
/// Covers <c>rect</c>, <c>circle</c>, <c>line</c>, <c>path</c>, <c>polygon</c>, <c>text</c> and the
/// <c>g</c> wrapper. Gradients / masks / filters / clipPaths are not supported.
/// </summary>
internal static class MayaSvgLiteRenderer
{

    public static DrawingImage? Render(string svg)
    {
        // Throws on malformed XML for the caller to catch; the root's width and viewBox are never
        // read, so coordinates are used exactly as written.
        var doc = XDocument.Parse(svg);
        var root = doc.Root;
        if (root is null) return null;

        var group = new DrawingGroup();
        using (var dc = group.Open())
        {
            foreach (var el in root.Elements())
                RenderElement(el, dc);
        }

        // Freezing makes the drawing immutable, so it can be shared and used off the thread that
        // built it.
        group.Freeze();
        return new DrawingImage(group);
    }

    private static void RenderElement(XElement el, DrawingContext dc)
    {
        // Matches on LocalName, so elements in the SVG namespace still match; any other element,
        // such as defs, is skipped along with all of its children.
        switch (el.Name.LocalName)
        {
            case "rect":
                RenderRect(el, dc);
                break;
            case "circle":
                RenderCircle(el, dc);
                break;
            case "line":
                RenderLine(el, dc);
                break;
            case "path":
                RenderPath(el, dc);
                break;
            case "polygon":
                RenderPolygon(el, dc);
                break;
            case "text":
                RenderText(el, dc);
                break;
            case "g":
                // Children of a group draw into the same context, but the group's own attributes
                // such as fill are not passed down to them.
                foreach (var child in el.Elements())
                    RenderElement(child, dc);
                break;
        }
    }

    private static void RenderRect(XElement el, DrawingContext dc)
    {
        var w = ReadNumber(el, "width");
        var h = ReadNumber(el, "height");
        // Missing or unparseable sizes read as 0, so such a rect draws nothing.
        if (w <= 0 || h <= 0) return;
        var x = ReadNumber(el, "x");
        var y = ReadNumber(el, "y");
        // Only rx is read, and it is used for both corner radii: rx="4" gives 4 by 4 rounded
        // corners.
        var rx = ReadNumber(el, "rx");

        var geo = rx > 0
            ? new RectangleGeometry(new Rect(x, y, w, h), rx, rx)
            : new RectangleGeometry(new Rect(x, y, w, h));

        dc.DrawGeometry(Fill(el), Stroke(el), geo);
    }

    private static void RenderCircle(XElement el, DrawingContext dc)
    {
        var r = ReadNumber(el, "r");
        if (r <= 0) return;
        dc.DrawEllipse(Fill(el), Stroke(el),
            new Point(ReadNumber(el, "cx"), ReadNumber(el, "cy")), r, r);
    }

    private static void RenderLine(XElement el, DrawingContext dc)
    {
        // Lines have no fill, so when there is no usable stroke a 1-pixel black pen is used
        // instead of drawing nothing.
        var pen = Stroke(el) ?? new Pen(Brushes.Black, 1);
        dc.DrawLine(
            pen,
            new Point(ReadNumber(el, "x1"), ReadNumber(el, "y1")),
            new Point(ReadNumber(el, "x2"), ReadNumber(el, "y2")));
    }

    private static void RenderPath(XElement el, DrawingContext dc)
    {
        var d = (string?)el.Attribute("d");
        if (string.IsNullOrWhiteSpace(d)) return;
        try
        {
            // Parsed with WPF path markup syntax; a parse failure is caught below and drops only
            // this path.
            var geo = Geometry.Parse(d);
            dc.DrawGeometry(Fill(el), Stroke(el), geo);
        }
        catch
        {
            // unparseable path data; skip silently so the rest of the icon still renders
        }
    }

    private static void RenderPolygon(XElement el, DrawingContext dc)
    {
        var pts = (string?)el.Attribute("points");
        if (string.IsNullOrWhiteSpace(pts)) return;
        // Points must be space-separated "x,y" pairs: "0,0 10,0 5,8" gives three points and a
        // closed triangle, while any token not of that form is dropped.
        var raw = pts.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var list = new System.Collections.Generic.List<Point>(raw.Length);
        foreach (var p in raw)
        {
            var xy = p.Split(',');
            if (xy.Length == 2
                && double.TryParse(xy[0], NumberStyles.Float, Inv, out var x)
                && double.TryParse(xy[1], NumberStyles.Float, Inv, out var y))
            {
                list.Add(new Point(x, y));
            }
        }
        // Fewer than three valid points cannot enclose an area, so nothing is drawn.
        if (list.Count < 3) return;

        var fig = new PathFigure { StartPoint = list[0], IsClosed = true };
        fig.Segments.Add(new PolyLineSegment(list.Skip(1), isStroked: true));
        var geo = new PathGeometry(new[] { fig });
        dc.DrawGeometry(Fill(el), Stroke(el), geo);
    }

    private static void RenderText(XElement el, DrawingContext dc)
    {
        // Value joins the text of all descendant nodes, including any nested elements.
        var text = el.Value;
        if (string.IsNullOrEmpty(text)) return;
        var x = ReadNumber(el, "x");
        var y = ReadNumber(el, "y");
        var size = ReadNumber(el, "font-size", 11);
        // Only the exact value "bold" gives bold; numeric weights such as 700 render normal.
        var weight = (string?)el.Attribute("font-weight") == "bold"
            ? FontWeights.Bold
            : FontWeights.Normal;
        var fill = Fill(el) ?? Brushes.Black;
        var face = new Typeface(
            new FontFamily("Yu Mincho, Noto Serif JP, Meiryo, Segoe UI"),
            FontStyles.Normal, weight, FontStretches.Normal);

        var ft = new FormattedText(
            text, Inv, FlowDirection.LeftToRight, face, size, fill, 1.0);

        var anchor = (string?)el.Attribute("text-anchor");
        // Shifts left by the measured width: with width 40 and a middle anchor at x=100, the text
        // starts at 80.
        var dx = anchor switch
        {
            "middle" => -ft.Width / 2,
            "end" => -ft.Width,
            _ => 0
        };

        // SVG y is the *alphabetic baseline*; WPF DrawText anchors at the top of the em box.
        dc.DrawText(ft, new Point(x + dx, y - ft.Baseline));
    }

    private static Brush? Fill(XElement el)
    {
        var fill = (string?)el.Attribute("fill");
        // A missing fill means no fill at all, not black.
        if (string.IsNullOrWhiteSpace(fill) || fill == "none") return null;
        return ParseBrush(fill);
    }

    private static Pen? Stroke(XElement el)
    {
        var stroke = (string?)el.Attribute("stroke");
        if (string.IsNullOrWhiteSpace(stroke) || stroke == "none") return null;
        var brush = ParseBrush(stroke);
        if (brush is null) return null;
        var width = ReadNumber(el, "stroke-width", 1.0);
        // A zero or negative width falls back to 1.
        return new Pen(brush, width <= 0 ? 1.0 : width);
    }

    private static Brush? ParseBrush(string value)
    {
        try
        {
            // ColorConverter accepts named colours and hex forms; anything else throws and yields
            // null, so that shape loses its fill or outline.
            var b = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(value));
            b.Freeze();
            return b;
        }
        catch
        {
            return null;
        }
    }

    private static double ReadNumber(XElement el, string name, double fallback = 0)
    {
        var raw = (string?)el.Attribute(name);
        // Invariant culture keeps "1.5" readable on any locale; values with units such as "12px"
        // fail to parse and give the fallback.
        return double.TryParse(raw, NumberStyles.Float, Inv, out var v) ? v : fallback;
    }

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
}
