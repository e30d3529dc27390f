/*
 * Turns reading and compatibility data into standalone SVG strings, each built in a StringBuilder
 * that Open starts with a sized viewBox and a white page, and that the caller closes with </svg>.
 * Every public chart method draws its title, grid or cards, then marks, then legend, so later
 * shapes paint over earlier ones. Shared helpers keep the layout numeric and culture-free: F
 * prints coordinates, TextWidth estimates label width, FitFont shrinks labels to fit, and Text
 * escapes content. Canvas heights come from the data first, such as legend rows or score count,
 * because the root element is written before any content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MayaPro.Application.Compatibility;
using MayaPro.Application.Readings;
using MayaPro.Presentation.Models;

namespace MayaPro.Presentation.ViewModels;

/// <summary>
/// マヤチャートの SVG を組み立てる。
/// </summary>
public static class MayaChartSvgBuilder
{
    // ブランドパレット: 黒インク / 灰 / 細い実線 の 3 値＋アクセント 1 色。
    private const string Ink = "#1A1410";  // ブランド色 --ink（不透明版）
    private const string Sub = "#555555";  // 補助
    private const string Line = "#CCCCCC";  // 細い枠
    private const string Grid = "#E4E4E4";  // 背景の目盛り
    private const string Accent = "#1F2A30"; // アクセント線（--ink-900）
    private const string White = "#FFFFFF";  // 紙
    private const string GapFill = "#DADADA"; // 黒キンのマス
    /// <summary>
    /// Used for the today cell border, the current-age line and ring, and their legend swatches, so
    /// these share one visual cue across charts.
    /// </summary>
    private const string TodayStroke = "#0E7C86";

    /// <summary>The four report chart slots as SVG strings (board, oracle, life cycle, and an empty fourth slot).</summary>
    public static IReadOnlyList<string> Build(ChartPresenter p) =>
        [
            TzolkinBoardSvg(p),
            OracleSvg(p),
            LifeCycleGraphSvg(p),
            string.Empty,
        ];

    /// <summary>印の種類ごとのバッジ文字・凡例の文言・マスの塗り・文字色。</summary>
    private static MarkStyle StyleOf(BoardMarkKind kind) => kind switch
    {
        BoardMarkKind.Birth => new MarkStyle("運", "運＝出生キン（運命）", Accent, White),
        BoardMarkKind.PersonA => new MarkStyle("甲", "甲＝対象者Aの出生キン", Accent, White),
        BoardMarkKind.PersonB => new MarkStyle("乙", "乙＝対象者Bの出生キン", "#7A5AA0", White),
        BoardMarkKind.Guide => new MarkStyle("導", "導＝ガイド", "#4F7F5B", White),
        BoardMarkKind.Analog => new MarkStyle("類", "類＝類似", "#3F70B0", White),
        BoardMarkKind.Antipode => new MarkStyle("反", "反＝反対（絶対反対）", "#B0503A", White),
        BoardMarkKind.Occult => new MarkStyle("神", "神＝神秘（鏡の向こう）", "#7A5AA0", White),
        BoardMarkKind.Year => new MarkStyle("年", "年＝年回りキン", "#E3B04B", Ink),
        _ => new MarkStyle("今", "今＝基準日のキン", "#BFE3E3", Ink),
    };

    /// <summary>
    /// ツォルキン盤（260日の表）を SVG に描く。列は音、行は紋章。
    /// 黒キンのマスは灰色の地にする。
    /// </summary>
    public static string TzolkinBoardSvg(ChartPresenter p) =>
        TzolkinBoardSvg(p.BoardMarks, p.GapKinNumbers, "ツォルキン盤（260日）");

    /// <summary>
    /// 印（<see cref="BoardMarkKind"/>）を重ねたツォルキン盤を描く。相性の盤にも使う。
    /// </summary>
    public static string TzolkinBoardSvg(IReadOnlyList<BoardMark> marks, IReadOnlyCollection<int> gapKins, string title)
    {
        // Cells are 44 by 21 units, so the 13 by 20 grid spans 572 by 420 from (140, 58) and ends
        // at y 478, with legend rows starting at 494 below it. MarginRight is the right limit for
        // wrapping legend items.
        const double Width = 728, MarginRight = 712, GridLeft = 140, GridTop = 58, Cw = 44, Rh = 21, LabelColW = 116;

        // Maps each kin to its distinct mark kinds ordered by enum value, so the first entry
        // decides the cell fill when several marks share a kin, and repeated marks collapse to one
        // badge.
        Dictionary<int, List<BoardMarkKind>> byKin = marks
            .Where(m => m.Kin is >= 1 and <= 260)
            .GroupBy(m => m.Kin)
            .ToDictionary(g => g.Key, g => g.Select(m => m.Kind).Distinct().OrderBy(k => (int)k).ToList());
        HashSet<int> gaps = gapKins.ToHashSet();

        // 凡例は実際に現れた印だけを並べる。
        BoardMarkKind[] presentKinds = marks.Select(m => m.Kind).Distinct().OrderBy(k => (int)k).ToArray();
        // Legend entries keep the enum order of presentKinds, and the gap swatch is always
        // appended last; its Gap flag tells the drawing loop to add the corner dot.
        var legendItems = new List<(string Label, string Fill, string Stroke, bool Gap)>();
        foreach (BoardMarkKind kind in presentKinds)
        {
            MarkStyle style = StyleOf(kind);
            legendItems.Add((style.Legend, style.Fill, kind == BoardMarkKind.Today ? TodayStroke : Line, false));
        }
        legendItems.Add(("黒キン（灰色のマス・隅に黒点）", GapFill, Line, true));
        // Layout pass before drawing: each item is 18 units of swatch plus its label plus 18 of
        // spacing, and an item that would pass MarginRight starts a new row. The legendX > 16 test
        // keeps an over-wide item on its own row instead of leaving an empty row. A ten-character
        // CJK label at size 10 measures 100, so that item takes 136 units.
        double[] xs = new double[legendItems.Count];
        double[] rows = new double[legendItems.Count];
        double legendX = 16; int row = 0;
        for (int i = 0; i < legendItems.Count; i++)
        {
            double width = 18 + TextWidth(legendItems[i].Label, 10) + 18;
            if (legendX + width > MarginRight && legendX > 16) { legendX = 16; row++; }
            xs[i] = legendX; rows[i] = row; legendX += width;
        }
        // The canvas grows 20 units per legend row: with one row it is 494 + 20 + 12 = 526 tall.
        double height = 494 + (row + 1) * 20 + 12;
        var svg = new StringBuilder();
        Open(svg, Width, height);

        Text(svg, 16, 24, title, 15, Ink, null, true);
        // 見出し行
        for (int c = 0; c < 13; c++)
        {
            // Centre of column c; the header reads tone c + 1, so column 0 is tone 1.
            double cx = GridLeft + c * Cw + Cw / 2;
            string label = "音" + (c + 1);
            // Labels get the cell width less 6 units and may shrink from size 10 down to 7.
            double fontSize = FitFont(label, Cw - 6, 10, 7);
            Text(svg, cx, GridTop - 7, label, fontSize, Sub, "middle");
        }
        IReadOnlyList<SealRow> seals = MasterCatalog.SealRows;
        for (int r = 0; r < 20; r++)
        {
            double y = GridTop + r * Rh;
            // Twenty seal rows are always drawn; when the catalogue has fewer, the missing rows
            // get an empty name and colour name.
            SealRow? seal = r < seals.Count ? seals[r] : null;
            string name = seal?.Name ?? "";
            svg.Append($"<rect x='{F(16)}' y='{F(y + 3)}' width='10' height='{F(Rh - 6)}' fill='{ChartLabels.ColorTint(seal?.ColorName ?? "")}' stroke='{ChartLabels.ColorStrong(seal?.ColorName ?? "")}' stroke-width='0.6'/>");
            double namePx = FitFont(name, LabelColW - 14, 10.5, 7);
            // namePx * 0.35 lowers the baseline so the text sits roughly centred in the 21-unit
            // row, whatever size FitFont picked.
            Text(svg, 32, y + Rh / 2 + namePx * 0.35, name, namePx, Ink);
        }
        // キンのマス（キン% 13 が音、キン% 20 が紋章）
        for (int kin = 1; kin <= 260; kin++)
        {
            // Kin 27 gives column 26 % 13 = 0 (tone 1) and row 26 % 20 = 6, so its cell sits at x
            // 140, y 184. All 260 kins land on distinct cells because 13 and 20 share no factor.
            int col = (kin - 1) % 13;
            int r = (kin - 1) % 20;
            double x = GridLeft + col * Cw, y = GridTop + r * Rh;
            bool isGap = gaps.Contains(kin);
            bool marked = byKin.TryGetValue(kin, out List<BoardMarkKind>? kinds);
            // A mark's fill takes precedence over the gap grey, so a marked gap cell shows its gap
            // status only through the corner dot drawn below.
            string fill = marked ? StyleOf(kinds![0]).Fill : isGap ? GapFill : White;
            string textFill = marked ? StyleOf(kinds![0]).TextFill : "#444444";
            // Today changes the border to TodayStroke at width 2, even when another mark decides
            // the fill.
            bool isToday = marked && kinds!.Contains(BoardMarkKind.Today);
            string stroke = isToday ? TodayStroke : Line;
            double strokeWidth = isToday ? 2 : 0.7;
            svg.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(Cw)}' height='{F(Rh)}' fill='{fill}' stroke='{stroke}' stroke-width='{F(strokeWidth)}'/>");
            // キン番号は右寄せ、印（先頭 2 つ）は左寄せで同じ行に置き、番号の幅に合わせて印の字を縮める。
            double sy = y + Rh / 2 + 3.4;
            double numberSize = marked ? 10 : 9.5;
            string numberLabel = kin.ToString(CultureInfo.InvariantCulture);
            Text(svg, x + Cw - 5, sy, numberLabel, numberSize, textFill, "end", marked);
            if (marked)
            {
                // Only the first two kinds in enum order become badges; further marks on the same
                // kin do not appear in the cell.
                string badges = string.Concat(kinds!.Take(2).Select(k => StyleOf(k).Badge));
                double numberWidth = TextWidth(numberLabel, numberSize);
                // The number and the badges share 36 units. Badges split what the number leaves
                // minus 2, capped at size 9. For kin 260 at size 10 the number measures 17.4,
                // leaving 16.6, so two badges get 8.3 and one badge gets 9.
                double badgeFits = 36 - numberWidth - 2;
                double badgeSize = Math.Min(9.0, badgeFits / Math.Max(1, badges.Length));
                Text(svg, x + 3, sy, badges, badgeSize, textFill, null, true);
            }
            // The dot marks gap cells whose grey was replaced by a mark colour; unmarked gap cells
            // already show the grey fill.
            if (isGap && marked)
            {
                svg.Append($"<circle cx='{F(x + Cw - 4)}' cy='{F(y + 4)}' r='2.2' fill='#000000' stroke='{White}' stroke-width='0.8'/>");
            }
        }
        // 枠と凡例
        svg.Append($"<rect x='{F(GridLeft)}' y='{F(GridTop)}' width='{F(13 * Cw)}' height='{F(20 * Rh)}' fill='none' stroke='{Accent}' stroke-width='1.2'/>");
        // Swatches reuse the positions computed before the canvas was opened, so the rows drawn
        // here match the height already written.
        for (int i = 0; i < legendItems.Count; i++)
        {
            (string Label, string Fill, string Stroke, bool Gap) item = legendItems[i];
            (double lx, double rowIndex) = (xs[i], rows[i]);
            double ly = 494 + rowIndex * 20;
            // The thicker border is chosen by comparing the stroke colour, which only the Today
            // entry carries.
            svg.Append($"<rect x='{F(lx)}' y='{F(ly)}' width='{F(12)}' height='{F(12)}' fill='{item.Fill}' stroke='{item.Stroke}' stroke-width='{(item.Stroke == TodayStroke ? "1.6" : "0.7")}'/>");
            if (item.Gap)
            {
                svg.Append($"<circle cx='{F(lx + 12 - 3)}' cy='{F(ly + 3)}' r='1.6' fill='#000000'/>");
            }
            Text(svg, lx + 12 + 6, ly + 12 - 1.5, item.Label, 10, Ink);
        }

        svg.Append("</svg>");
        return svg.ToString();
    }

    /// <summary>5 要素図（運命・ガイド・類似・反対・神秘）を SVG にする。</summary>
    public static string OracleSvg(ChartPresenter p) => OracleSvg(p.OraclePoints);

    /// <summary>5 要素のカードを十字に並べ、中心（運命）から各カードへ線を引く。</summary>
    public static string OracleSvg(IReadOnlyList<MayaOraclePoint> points)
    {
        // Cards are 210 by 112 on a 228 by 130 pitch, so three columns and three rows need 682 by
        // 416 units from (16, 44). The 698 by 432 canvas frames them with a 16-unit margin.
        const double Left = 16, Top = 44, Step = 228, RowStep = 130, CardWidth = 210, CardHeight = 112;

        // Card centres; for example CenterX(1) = 16 + 228 + 105 = 349.
        double CenterX(int col) => Left + col * Step + CardWidth / 2;
        double CenterY(int row) => Top + row * RowStep + CardHeight / 2;

        (int Col, int Row)[] positions =
        [
            (1, 1), // 中心（運命）
            (1, 0), // 上
            (0, 1), // 左
            (2, 1), // 右
            (1, 2), // 下
        ];

        var svg = new StringBuilder();
        Open(svg, 698, 432);
        Text(svg, 16, 24, "オラクル（運命・ガイド・類似・反対・神秘）", 15, Ink, null, true);

        // Points beyond the five positions are ignored, and with fewer points only those cards and
        // their lines are drawn; points[0] is always placed at the centre.
        int shown = Math.Min(points.Count, positions.Length);
        // Lines are drawn before any card so the white card rectangles cover their ends, leaving
        // only the segments between cards visible.
        for (int i = 1; i < shown; i++)
        {
            svg.Append($"<line x1='{F(CenterX(positions[0].Col))}' y1='{F(CenterY(positions[0].Row))}' x2='{F(CenterX(positions[i].Col))}' y2='{F(CenterY(positions[i].Row))}' stroke='{Sub}' stroke-width='1.2'/>");
        }

        for (int i = 0; i < shown; i++)
        {
            MayaOraclePoint point = points[i];
            MayaKinCard card = point.Card;
            double x = Left + positions[i].Col * Step;
            double y = Top + positions[i].Row * RowStep;
            bool emphasized = i == 0;    // 運命（中心）
            svg.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(CardWidth)}' height='{F(CardHeight)}' fill='{White}' stroke='{(emphasized ? Accent : Line)}' stroke-width='{(emphasized ? "2" : "1")}'/>");
            svg.Append($"<rect x='{F(x)}' y='{F(y)}' width='8' height='{F(CardHeight)}' fill='{ChartLabels.ColorTint(card.ColorName)}' stroke='{ChartLabels.ColorStrong(card.ColorName)}' stroke-width='0.6'/>");
            string roleText = point.RoleLabel + (string.IsNullOrEmpty(point.AliasLabel) ? "" : $"（{point.AliasLabel}）");
            // 黒キンのカードは右上のバッジの分だけ役の文字幅を狭める。
            double roleWidth = card.IsGap ? 122 : 184;
            // A gap card leaves 122 units for the role so the text does not run under the 54-unit
            // badge at the card's right edge; other cards allow 184.
            double roleSize = FitFont(roleText, roleWidth, 12, 8);
            Text(svg, x + 18, y + 22, roleText, roleSize, Ink, null, true);
            if (card.IsGap)
            {
                svg.Append($"<rect x='{F(x + CardWidth - 62)}' y='{F(y + 8)}' width='54' height='18' fill='{Accent}'/>");
                // x + CardWidth - 35 is the badge centre: the badge starts 62 units in from the
                // right edge and is 54 wide.
                Text(svg, x + CardWidth - 35, y + 21, "黒キン", 10, White, "middle", true);
            }
            Text(svg, x + 18, y + 52, card.KinLabel, FitFont(card.KinLabel, 184, 19, 10), Ink, null, true);
            Text(svg, x + 18, y + 74, card.SealName, FitFont(card.SealName, 184, 13, 8), Ink);
            // The ideographic space joins tone and colour into one line, so a single FitFont call
            // sizes both.
            string tail = card.ToneLabel + "\u3000" + card.ColorName;
            Text(svg, x + 18, y + 95, tail, FitFont(tail, 184, 11, 7), Sub);
        }

        svg.Append("</svg>");
        return svg.ToString();
    }

    /// <summary>「運命周期」の生涯グラフを、音を縦・年齢を横にした折れ線と帯の SVG にする。</summary>
    public static string LifeCycleGraphSvg(ChartPresenter p) => LifeCycleGraphSvg(p.LifeCycleRows);

    /// <summary>年ごとの音を折れ線にし、背景を城の色の帯で塗る。</summary>
    public static string LifeCycleGraphSvg(IReadOnlyList<MayaLifeCycleRow> rows)
    {
        // Each age gets a 13-unit column and each tone an 18-unit row, so the plot is always 234
        // units tall and as wide as the row count.
        const double PlotLeft = 64, PlotTop = 56, ColW = 13, RowH = 18, PlotHeight = 13 * RowH;

        // An empty list still gets a one-column plot so the width stays positive. With 52 rows the
        // plot is 676 wide and the canvas 764.
        double plotWidth = Math.Max(rows.Count, 1) * ColW;
        double width = PlotLeft + plotWidth + 24;
        // One legend entry per castle number in ascending order, labelled from the first row of
        // that castle.
        List<(int CastleNo, string Label)> castles = rows
            .GroupBy(r => r.CastleNo)
            .OrderBy(g => g.Key)
            .Select(g => (g.Key, ShortCastle(g.First().CastleLabel)))
            .ToList();

        // X gives the centre of column t; Y flips tones so tone 13 is at the top: Y(13) = 65 and
        // Y(1) = 281.
        double X(int t) => PlotLeft + t * ColW + ColW / 2;
        double Y(int tone) => PlotTop + (13 - tone) * RowH + RowH / 2;

        // Legend and age-row positions are fixed because the plot height does not depend on the
        // data.
        double legendTop = 328;
        double height = legendTop + 34;
        var svg = new StringBuilder();
        Open(svg, width, height);
        Text(svg, 16, 24, "運命周期（52年・音の推移と城の帯）", 15, Ink, null, true);

        // 城の帯
        for (int i = 0; i < rows.Count; i++)
        {
            // Bands are painted first so the grid lines, the current-age line and the polyline sit
            // above them.
            svg.Append($"<rect x='{F(PlotLeft + i * ColW)}' y='{F(PlotTop)}' width='{F(ColW)}' height='{F(PlotHeight)}' fill='{CastleTint(rows[i].CastleNo)}' stroke='none'/>");
        }
        // 音の目盛り
        for (int tone = 1; tone <= 13; tone++)
        {
            double yk = Y(tone);
            svg.Append($"<line x1='{F(PlotLeft)}' y1='{F(yk)}' x2='{F(PlotLeft + plotWidth)}' y2='{F(yk)}' stroke='{Grid}' stroke-width='0.6'/>");
            Text(svg, PlotLeft - 6, yk + 3, $"音{tone}", 9, Sub, "end");
        }
        svg.Append($"<rect x='{F(PlotLeft)}' y='{F(PlotTop)}' width='{F(plotWidth)}' height='{F(PlotHeight)}' fill='none' stroke='{Line}' stroke-width='1'/>");

        // 現在の年齢の縦線
        for (int i = 0; i < rows.Count; i++)
        {
            // Every row flagged current gets a line. The label centre is clamped between 76 and 12
            // units inside the right edge, so the word stays on the canvas near either end.
            if (!rows[i].IsCurrent) continue;
            svg.Append($"<line x1='{F(X(i))}' y1='{F(PlotTop - 4)}' x2='{F(X(i))}' y2='{F(PlotTop + PlotHeight)}' stroke='{TodayStroke}' stroke-width='1.6'/>");
            double labelX = Math.Min(Math.Max(X(i), 76), PlotLeft + plotWidth - 12);
            Text(svg, labelX, 48, "現在", 10, TodayStroke, "middle", true);
        }
        // 折れ線と点
        for (int i = 1; i < rows.Count; i++)
        {
            // Segments join consecutive rows, so a one-row list draws no line and only its point.
            svg.Append($"<line x1='{F(X(i - 1))}' y1='{F(Y(rows[i - 1].ToneNo))}' x2='{F(X(i))}' y2='{F(Y(rows[i].ToneNo))}' stroke='{Accent}' stroke-width='1.5'/>");
        }
        for (int i = 0; i < rows.Count; i++)
        {
            MayaLifeCycleRow r = rows[i];
            // Gap years get a larger black dot with a white rim; other years get a white dot
            // outlined in the accent colour.
            if (r.IsGap)
                svg.Append($"<circle cx='{F(X(i))}' cy='{F(Y(r.ToneNo))}' r='3.6' fill='#000000' stroke='{White}' stroke-width='0.8'/>");
            else
                svg.Append($"<circle cx='{F(X(i))}' cy='{F(Y(r.ToneNo))}' r='2.6' fill='{White}' stroke='{Accent}' stroke-width='1.2'/>");
        }

        // 年齢の目盛り（4 年ごと）
        double ageY = 304;
        Text(svg, PlotLeft - 6, ageY, "年齢", 9, Sub, "end");
        // Tick labels show the Age stored in every fourth row, starting at row 0, rather than a
        // computed age.
        for (int i = 0; i < rows.Count; i += 4)
        {
            Text(svg, X(i), ageY, rows[i].Age.ToString(CultureInfo.InvariantCulture), 9, Sub, "middle");
        }

        // 凡例
        double legendX = 16;
        // Each legend item advances by the swatch, the label width and 16 units of spacing. The
        // gap and current-age entries follow the castles on the same line without wrapping.
        foreach ((int castleNo, string label) in castles)
        {
            svg.Append($"<rect x='{F(legendX)}' y='{F(legendTop)}' width='12' height='12' fill='{CastleTint(castleNo)}' stroke='{Line}' stroke-width='0.7'/>");
            Text(svg, legendX + 18, legendTop + 10.5, label, 10, Ink);
            legendX += 18 + TextWidth(label, 10) + 16;
        }
        svg.Append($"<circle cx='{F(legendX + 6)}' cy='{F(legendTop + 6)}' r='3.6' fill='#000000'/>");
        Text(svg, legendX + 16, legendTop + 10.5, "黒キンの年", 10, Ink);
        legendX += 16 + TextWidth("黒キンの年", 10) + 16;
        svg.Append($"<line x1='{F(legendX)}' y1='{F(legendTop + 6)}' x2='{F(legendX + 14)}' y2='{F(legendTop + 6)}' stroke='{TodayStroke}' stroke-width='1.6'/>");
        Text(svg, legendX + 20, legendTop + 10.5, "現在の年齢", 10, Ink);

        svg.Append("</svg>");
        return svg.ToString();
    }

    /// <summary>0〜104 歳を 52 年ずつ外周・内周の 2 周に並べた人生スパイラルの SVG。</summary>
    public static string LifeSpiralSvg(IReadOnlyList<MayaLifetimeRow> rows)
    {
        // Both rings share the centre (310, 330); the 236 radius holds ages 0–51 and the 160
        // radius holds ages 52–103.
        const double Cx = 310, Cy = 330, OuterR = 236, InnerR = 160;

        (double X, double Y) PointOf(MayaLifetimeRow row) =>
            row.Age >= MayaLifetimeComposer.MaxAge ? (Cx, Cy) : SpiralPoint(Cx, Cy, row.Age < 52 ? OuterR : InnerR, row.Age % 52);

        // PointOf puts age 60 on the inner ring at index 8, and any age of 104 or more at the
        // centre. The legend starts at y 606, below the outer ring's bottom at 566 and its age
        // labels.
        double legendTop = 606;
        double height = legendTop + 78;
        var svg = new StringBuilder();
        Open(svg, 620, height);
        Text(svg, 16, 24, "人生スパイラル（52年を2周・0〜104歳）", 15, Ink, null, true);
        svg.Append($"<circle cx='{F(Cx)}' cy='{F(Cy)}' r='{F(OuterR)}' fill='none' stroke='{Line}' stroke-width='1'/>");
        svg.Append($"<circle cx='{F(Cx)}' cy='{F(Cy)}' r='{F(InnerR)}' fill='none' stroke='{Line}' stroke-width='1'/>");

        // 13 年ごとの区切り線
        for (int i = 0; i < 4; i++)
        {
            (double x1, double y1) = SpiralPoint(Cx, Cy, 136, i * 13);
            (double x2, double y2) = SpiralPoint(Cx, Cy, 240, i * 13);
            // Indexes 0, 13, 26 and 39 give the top, right, bottom and left spokes; running from
            // radius 136 to 240, each crosses both rings.
            svg.Append($"<line x1='{F(x1)}' y1='{F(y1)}' x2='{F(x2)}' y2='{F(y2)}' stroke='{Grid}' stroke-width='0.8'/>");
        }

        foreach (MayaLifetimeRow row in rows)
        {
            // The castle comes from the kin, not the age: kins 1–52 give castle 1, and kin 105
            // gives 104 / 52 + 1 = 3.
            string fill = CastleTint((row.KinNumber - 1) / 52 + 1);
            (double x, double y) = PointOf(row);
            // The current ring is drawn before the dot so the dot stays on top of it.
            if (row.IsCurrent)
            {
                svg.Append($"<circle cx='{F(x)}' cy='{F(y)}' r='11' fill='none' stroke='{TodayStroke}' stroke-width='2.4'/>");
            }
            if (row.IsGap)
                svg.Append($"<circle cx='{F(x)}' cy='{F(y)}' r='6' fill='#000000' stroke='{White}' stroke-width='1'/>");
            else
                svg.Append($"<circle cx='{F(x)}' cy='{F(y)}' r='5.2' fill='{fill}' stroke='{Accent}' stroke-width='1.1'/>");
        }

        // 年齢の数字（4 年ごと。外周は外側、内周は内側に置く）
        foreach (MayaLifetimeRow row in rows)
        {
            // Every fourth age gets a label at radius 253 outside the outer ring or 145 inside the
            // inner ring; the centre point gets no label here.
            if (row.Age >= MayaLifetimeComposer.MaxAge || row.Age % 4 != 0) continue;
            bool outer = row.Age < 52;
            (double lx, double ly) = SpiralPoint(Cx, Cy, outer ? 253 : 145, row.Age % 52);
            Text(svg, lx, ly + 3.2, row.Age.ToString(CultureInfo.InvariantCulture), 8.5, Sub, "middle");
        }

        MayaLifetimeRow? current = rows.FirstOrDefault(r => r.IsCurrent);
        if (current != null)
        {
            (double px, double py) = PointOf(current);
            bool outer = current.Age < 52;
            double dx = px - Cx;
            double dy = py - Cy;
            // The floor of 1 avoids dividing by zero when the point is the centre.
            double length = Math.Max(Math.Sqrt(dx * dx + dy * dy), 1);
            // The label moves 40 units outward from an outer-ring point and inward from an
            // inner-ring point, away from the other ring. Age 104 and above uses a fixed spot
            // above the centre instead.
            int direction = outer ? 1 : -1;
            double labelX = px + direction * dx / length * 40;
            double labelY = py + direction * dy / length * 40;
            if (current.Age >= MayaLifetimeComposer.MaxAge)
            {
                labelX = Cx;
                labelY = 304;
            }
            string age = current.Age.ToString(CultureInfo.InvariantCulture);
            // The word, the number and the unit are three pieces so the unit can follow the
            // number's estimated width.
            Text(svg, labelX - 8, labelY, "現在", 10.5, TodayStroke, "middle", true);
            Text(svg, labelX + 14, labelY, age, 10.5, TodayStroke, "start", true);
            Text(svg, labelX + 14 + TextWidth(age, 10.5), labelY, "歳", 10.5, TodayStroke, null, true);
        }

        // Only drawn for more than 104 rows; the caption sits just below the centre point, where
        // PointOf places ages of 104 and above.
        if (rows.Count > 104)
        {
            Text(svg, Cx, 352, "二周の終点", 9.5, Sub, "middle");
            Text(svg, 308, 366, "104", 9.5, Sub, "end");
            Text(svg, 311, 366, "歳", 9.5, Sub);
        }
        // Ring captions sit above the centre, clear of the end-point caption below it.
        Text(svg, Cx, 280, "外周＝一周目", 10, Ink, "middle");
        Text(svg, Cx, 294, "内周＝二周目", 10, Ink, "middle");

        // 凡例
        List<(int CastleNo, string Label)> castles = rows
            .GroupBy(r => (r.KinNumber - 1) / 52 + 1)
            .OrderBy(g => g.Key)
            .Select(g => (g.Key, g.First().CastleShortLabel))
            .ToList();
        // The legend groups by the same kin-based castle formula as the dots, so each swatch
        // matches their fill; labels come from the first row in each castle.
        double legendX = 16;
        double legendY = legendTop;
        foreach ((int castleNo, string label) in castles)
        {
            svg.Append($"<rect x='{F(legendX)}' y='{F(legendY)}' width='12' height='12' fill='{CastleTint(castleNo)}' stroke='{Accent}' stroke-width='0.9'/>");
            Text(svg, legendX + 18, legendY + 10.5, label, 10, Ink);
            legendX += 18 + TextWidth(label, 10) + 14;
        }
        double noteY = legendY + 22;
        // The measured label width places the current-age ring and its note just after the gap
        // note.
        double gapLabelWidth = TextWidth("黒キンの年", 10);
        svg.Append($"<circle cx='22' cy='{F(noteY + 6)}' r='5' fill='#000000'/>");
        Text(svg, 34, noteY + 10.5, "黒キンの年", 10, Ink);
        svg.Append($"<circle cx='{F(34 + gapLabelWidth + 26)}' cy='{F(noteY + 6)}' r='8' fill='none' stroke='{TodayStroke}' stroke-width='2.2'/>");
        Text(svg, 34 + gapLabelWidth + 40, noteY + 10.5, "基準日時点の年齢", 10, Ink);
        Text(svg, 16, noteY + 32, "数字は年齢です。点の色は、その年のキンが属する城を示します。", 9.5, Sub);

        svg.Append("</svg>");
        return svg.ToString();
    }

    /// <summary>城（1〜5）ごとの帯の色。</summary>
    private static string CastleTint(int castleNo) => castleNo switch
    {
        1 => "#F8E1DC",
        2 => "#F0F0F0",
        3 => "#DDE8F6",
        4 => "#FAF0C8",
        _ => "#E1F0E3",
    };

    /// <summary>
    /// Keeps the text before the first full-width opening bracket; a label without one is returned
    /// whole.
    /// </summary>
    private static string ShortCastle(string label) => label.Split('（')[0];

    /// <summary>2 人の対照を 1 枚に描く SVG（カード 2 枚＋関係＋テーマ別スコア）。</summary>
    public static string CompatibilitySvg(MayaCompatibilityDocument doc)
    {
        // Reserves 30 units per score row after the fixed 296-unit header, plus 28 below; three
        // scores give 414.
        double height = 296 + doc.Scores.Count * 30 + 28;
        var svg = new StringBuilder();
        Open(svg, 720, height);
        Text(svg, 16, 24, "相性（二人のキンの関係）", 15, Ink, null, true);

        PersonCard(svg, 16, 44, 300, 112, "対象者A", doc.PersonA);
        PersonCard(svg, 404, 44, 300, 112, "対象者B", doc.PersonB);
        // The connector runs from A's right edge (16 + 300) to B's left edge at y 100, the
        // vertical middle of both 112-unit cards.
        svg.Append($"<line x1='{F(316)}' y1='{F(100)}' x2='{F(404)}' y2='{F(100)}' stroke='{Accent}' stroke-width='1.6'/>");

        svg.Append($"<rect x='{F(16)}' y='{F(172)}' width='{F(688)}' height='40' fill='{White}' stroke='{Accent}' stroke-width='1.6'/>");
        string relation = "二人の関係\u3000" + doc.RelationLabel;
        // Centred at x 360, the middle of the 688-unit box, with 12 units of padding on each side.
        Text(svg, 360, 198, relation, FitFont(relation, 664, 16, 10), Ink, "middle", true);

        string colorRelation = "色の関係: " + doc.ColorRelationLabel;
        string toneRelation = "音の関係: " + doc.ToneRelationLabel;
        Text(svg, 16, 234, colorRelation, FitFont(colorRelation, 328, 12, 8), Ink);
        Text(svg, 368, 234, toneRelation, FitFont(toneRelation, 336, 12, 8), Ink);

        Text(svg, 16, 286, "テーマ別の傾向（独自指標）", 12, Sub, null, true);
        for (int i = 0; i < doc.Scores.Count; i++)
        {
            MayaCompatibilityScoreRow row = doc.Scores[i];
            double y = 296 + i * 30;
            Text(svg, 16, y + 12, row.ThemeLabel, FitFont(row.ThemeLabel, 64, 12, 8), Ink);
            svg.Append($"<rect x='{F(88)}' y='{F(y)}' width='{F(380)}' height='{F(14)}' fill='#F2F2F2' stroke='{Line}' stroke-width='0.7'/>");
            // The score is clamped to 0–100 for the bar only, so 75 gives 285 units while the
            // printed number stays unclamped.
            double barWidth = 380.0 * Math.Clamp(row.Score, 0, 100) / 100.0;
            // A zero-width bar is skipped rather than emitted.
            if (barWidth > 0)
            {
                svg.Append($"<rect x='{F(88)}' y='{F(y)}' width='{F(barWidth)}' height='{F(14)}' fill='{Accent}'/>");
            }
            double scoreX = 502;
            Text(svg, scoreX, y + 12, row.Score.ToString(CultureInfo.InvariantCulture), 12, Ink, "end", true);
            Text(svg, scoreX + 4, y + 12, "点", 11, Ink);
            double levelX = scoreX + 24;
            // The level label gets whatever is left up to x 704: 704 - 526 = 178 units.
            Text(svg, levelX, y + 12, row.LevelLabel, FitFont(row.LevelLabel, 704 - levelX, 10.5, 7), Sub);
        }

        svg.Append("</svg>");
        return svg.ToString();
    }

    /// <summary>
    /// Text starts 18 units in, past the 8-unit colour strip, and uses w - 26 as its width. The
    /// name follows the role at the role's measured width plus 8 and shrinks into what remains.
    /// </summary>
    private static void PersonCard(StringBuilder sb, double x, double y, double w, double h, string role, MayaCompatibilityPersonSection person)
    {
        MayaKinCard card = person.Card;
        sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(w)}' height='{F(h)}' fill='{White}' stroke='{Line}' stroke-width='1'/>");
        sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='8' height='{F(h)}' fill='{ChartLabels.ColorTint(card.ColorName)}' stroke='{ChartLabels.ColorStrong(card.ColorName)}' stroke-width='0.6'/>");
        double textWidth = w - 18 - 8;
        Text(sb, x + 18, y + 20, role, 11, Sub, null, true);
        string name = Quote(person.DisplayName);
        double roleWidth = TextWidth(role, 11);
        Text(sb, x + 18 + roleWidth + 8, y + 20, name, FitFont(name, textWidth - roleWidth - 8, 12, 7), Ink);
        Text(sb, x + 18, y + 50, card.KinLabel, FitFont(card.KinLabel, textWidth, 19, 10), Ink, null, true);
        Text(sb, x + 18, y + 72, card.SealName, FitFont(card.SealName, textWidth, 13, 8), Ink);
        string tail = card.ToneLabel + "\u3000" + card.ColorName + (card.IsGap ? "\u3000黒キン" : "");
        Text(sb, x + 18, y + 94, tail, FitFont(tail, textWidth, 11, 7), Sub);
    }

    /// <summary>二人の出生キンに印を付けたツォルキン盤。</summary>
    public static string CompatibilityBoardSvg(MayaCompatibilityDocument doc) =>
        TzolkinBoardSvg(
            [
                new BoardMark(doc.PersonA.Card.KinNumber, BoardMarkKind.PersonA),
                new BoardMark(doc.PersonB.Card.KinNumber, BoardMarkKind.PersonB),
            ],
            MasterCatalog.GapKinNumbers,
            "ツォルキン盤（二人の出生キン）");

    /// <summary>
    /// Every chart starts here: the viewBox uses the computed size and a full-size white rect
    /// paints the page; the caller appends &lt;/svg&gt; itself.
    /// </summary>
    private static void Open(StringBuilder sb, double width, double height)
    {
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(width)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(width)}' height='{F(height)}' fill='{White}'/>");
    }

    /// <summary>
    /// With no anchor, SVG's default start alignment applies. Only the text content is escaped, so
    /// callers pass attribute values such as colours directly.
    /// </summary>
    private static void Text(StringBuilder sb, double x, double y, string text, double fontSize, string fill, string? anchor = null, bool bold = false)
    {
        string anchorAttr = anchor == null ? "" : " text-anchor='" + anchor + "'";
        string weightAttr = bold ? " font-weight='bold'" : "";
        sb.Append($"<text x='{F(x)}' y='{F(y)}'{anchorAttr} font-size='{F(fontSize)}'{weightAttr} fill='{fill}'>{Esc(text)}</text>");
    }

    /// <summary>文字幅の近似値。CJK は全角、それ以外は 0.58 倍とみなす。</summary>
    public static double TextWidth(string text, double fontSize)
    {
        // Characters from U+2E80 up count one full font size and others 0.58 of it: "音10" at size
        // 10 measures 10 + 2 × 5.8 = 21.6.
        double width = 0;
        foreach (char c in text)
        {
            width += c >= '\u2E80' ? fontSize : fontSize * 0.58;
        }
        return width;
    }

    /// <summary>幅に収まるよう字の大きさを 0.1 刻みで縮める（下限 <paramref name="minSize"/>）。</summary>
    public static double FitFont(string text, double maxWidth, double baseSize, double minSize)
    {
        double width = TextWidth(text, baseSize);
        // Empty text returns the base size, which also keeps the division below away from zero.
        if (width <= maxWidth || width <= 0)
        {
            return baseSize;
        }
        // Scales in proportion and rounds down to one decimal so the result never overshoots:
        // fitting width 200 into 150 at size 12 gives 9.0. The minSize floor can still leave text
        // wider than maxWidth.
        return Math.Max(minSize, Math.Floor(baseSize * maxWidth / width * 10) / 10);
    }

    private static string Quote(string name)
    {
        // Null becomes empty and yields 「」; names longer than 12 characters keep 12 plus an
        // ellipsis.
        string trimmed = (name ?? "").Trim();
        if (trimmed.Length > 12)
        {
            trimmed = trimmed.Substring(0, 12) + "…";
        }
        return "「" + trimmed + "」";
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal mark in SVG numbers, and "0.##" drops trailing
    /// zeros: 5.0 prints 5 and 3.456 prints 3.46.
    /// </summary>
    private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Ampersands are replaced first so the entities added next are not escaped twice.
    /// </summary>
    private static string Esc(string s) => (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

    /// <summary>52 等分した円周上の点（0 番目が真上、時計回り）。</summary>
    internal static (double X, double Y) SpiralPoint(double cx, double cy, double r, int index)
    {
        // Index 0 starts at -π/2, straight up, and each step adds 1/52 of a turn. SVG's downward y
        // makes this clockwise, so index 13 lands on the right.
        double angle = -Math.PI / 2 + index * 2 * Math.PI / 52;
        return (cx + r * Math.Cos(angle), cy + r * Math.Sin(angle));
    }

    /// <summary>
    /// Badge is the one-character cell mark, Legend the legend text, Fill the cell colour and
    /// TextFill the colour of text drawn on it.
    /// </summary>
    private sealed record MarkStyle(string Badge, string Legend, string Fill, string TextFill);
}
