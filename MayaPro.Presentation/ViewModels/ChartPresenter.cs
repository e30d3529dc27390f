/*
 * Builds every piece of display text for one MayaReadingDocument in a single constructor pass: the
 * header, headline, colour, castle, gap and leap lines, a fixed table of detail rows, and the
 * board marks. The text properties are set once and never change. The other properties read
 * straight through to the stored document, so the presenter keeps no other state. To show a
 * different document, create a new presenter.
 */
using MayaPro.Application.Readings;
using MayaPro.Presentation.Models;

namespace MayaPro.Presentation.ViewModels;

/// <summary>計算済みドキュメントを、画面表示に必要な形（ラベル行・行盤の印・明細行）に整える。</summary>
public sealed class ChartPresenter
{
    /// <summary>
    /// Reads document.Subject, Overview, Oracle, YearFortune and BaseDayKin straight away, so the
    /// document and those sections must already be filled in.
    /// </summary>
    public ChartPresenter(MayaReadingDocument document)
    {
        Document = document;
        var subject = document.Subject;
        var overview = document.Overview;
        var birth = overview.Birth;

        HeaderLine =
            $"{subject.DisplayName} 様　{RationaleLabels.DateLabel(subject.BirthDate)}生まれ　" +
            $"基準日 {RationaleLabels.DateLabel(subject.BaseDate)}　{overview.RulesetDisplayName}";
        KinHeadline = birth.Summary();
        ColorLine = $"{birth.ColorName}の紋章　{birth.WavespellLabel}の{overview.WavePositionLabel}";
        CastleLine = birth.CastleLabel;
        // Always states one of two answers, so the gap field is never blank.
        GapLine = birth.IsGap ? "出生キンは黒キンです" : "出生キンは黒キンではありません";
        // The alternate card is used only when the overview says the birth date is leap-affected;
        // otherwise any AlternateBirth value is ignored and the line says both modes give the same
        // kin.
        var alternate = overview.IsLeapAffected ? overview.AlternateBirth : null;
        LeapLine = alternate is not null
            ? $"閏日の併記: {overview.AlternateModeLabel}では{alternate.Summary()}になります（採用中は{overview.LeapModeLabel}）"
            : $"閏日の扱い: {overview.LeapModeLabel}（この生年月日は2方式でキンが同じです）";
        // Null while the date is inside the lookup range, which lets the view hide this line.
        OutsideRangeLine = overview.IsOutsideLookupRange ? document.Notes.OutsideRangeNote : null;

        // The array order is the on-screen row order; a null piece inside a string concatenation
        // shows as empty text rather than failing.
        DetailLines = new DetailLine[]
        {
            new("出生キン", birth.KinLabel),
            new("太陽の紋章", birth.SealName + "（" + birth.SealReading + "）"),
            new("紋章のキーワード", overview.SealKeyword),
            new("紋章の性質", overview.SealNature),
            new("人物像", overview.SealPerson),
            new("強み", overview.SealStrength),
            new("気をつけたい点", overview.SealCaution),
            new("銀河の音", birth.ToneLabel),
            new("音のキーワード", overview.ToneKeyword),
            new("音の位相", overview.TonePhaseLabel),
            new("波内の位置", overview.WavePositionLabel),
            new("色", birth.ColorName),
            new("ウェイブスペル", birth.WavespellLabel + "（主題の紋章: " + overview.WaveThemeSealName + "）"),
            new("城", birth.CastleLabel),
            new("黒キン", birth.IsGap ? "黒キンに該当" : "該当しない"),
            new("採用した流派", overview.RulesetDisplayName + "（版 " + overview.RulesetVersion + "）"),
            new("閏日の扱い", overview.LeapModeLabel),
            new("使用マスタ", overview.MasterNote),
        };

        // 行盤の印。出生キン、ガイド・類似・反対・神秘（点が5つそろう場合のみ）、年、今日の順に置く。
        var marks = new List<BoardMark> { new(birth.KinNumber, BoardMarkKind.Birth) };
        var points = document.Oracle.Points;
        // With fewer than five oracle points, only the birth, year and today marks are placed
        // (three marks); with five or more, indices 1 to 4 add four more (seven in total) and any
        // later points are ignored.
        if (points.Count >= 5)
        {
            marks.Add(new BoardMark(points[1].Card.KinNumber, BoardMarkKind.Guide));
            marks.Add(new BoardMark(points[2].Card.KinNumber, BoardMarkKind.Analog));
            marks.Add(new BoardMark(points[3].Card.KinNumber, BoardMarkKind.Antipode));
            marks.Add(new BoardMark(points[4].Card.KinNumber, BoardMarkKind.Occult));
        }
        // Year and today are always appended last; a kin number that repeats across marks is kept
        // once per mark kind, not merged.
        marks.Add(new BoardMark(document.YearFortune.YearCard.KinNumber, BoardMarkKind.Year));
        marks.Add(new BoardMark(document.BaseDayKin.Number, BoardMarkKind.Today));
        BoardMarks = marks;
    }

    public MayaReadingDocument Document { get; }

    /// <summary>見出し行（本人名・生年月日・流派）。</summary>
    public string HeaderLine { get; }

    /// <summary>太陽の紋章と銀河の音（大きく見せる主役情報）。</summary>
    public string KinHeadline { get; }

    public string ColorLine { get; }
    public string CastleLine { get; }

    /// <summary>黒キン欄。該当・非該当を必ず明示する。</summary>
    public string GapLine { get; }

    /// <summary>閏日の扱い。方式差のある生年月日では別方式のキンを併記する。</summary>
    public string LeapLine { get; }

    public string? OutsideRangeLine { get; }
    public IReadOnlyList<DetailLine> DetailLines { get; }

    public MayaOverviewSection Overview => Document.Overview;
    public MayaKinCard BirthCard => Document.Overview.Birth;
    public MayaKinCard? AlternateBirthCard => Document.Overview.AlternateBirth;
    public MayaOracleSection Oracle => Document.Oracle;
    public IReadOnlyList<MayaOraclePoint> OraclePoints => Document.Oracle.Points;
    public IReadOnlyList<MayaThemeSection> Themes => Document.Themes;
    public MayaYearFortuneSection YearFortune => Document.YearFortune;
    public MayaMonthFortuneSection MonthFortune => Document.MonthFortune;
    public IReadOnlyList<MayaMonthRow> MonthRows => Document.MonthFortune.Months;
    public MayaDayFortuneSection DayFortune => Document.DayFortune;
    public IReadOnlyList<MayaDayCalendarRow> DayCalendar => Document.DayFortune.MonthCalendar;
    public MayaLifeCycleSection LifeCycle => Document.LifeCycle;
    public IReadOnlyList<MayaLifeCycleRow> LifeCycleRows => Document.LifeCycle.Rows;
    public MayaClassicSection Classic => Document.Classic;
    public MayaNotesSection Notes => Document.Notes;
    /// <summary>
    /// Searched again on every read; it returns the first row flagged current, or null when no row
    /// is.
    /// </summary>
    public MayaLifeCycleRow? CurrentLifeCycleRow => Document.LifeCycle.Rows.FirstOrDefault(r => r.IsCurrent);

    /// <summary>行盤に置く印（出生・ガイド・類似・反対・神秘・年・今日）。</summary>
    public IReadOnlyList<BoardMark> BoardMarks { get; }

    /// <summary>黒キンの番号集合。</summary>
    public IReadOnlyCollection<int> GapKinNumbers => MasterCatalog.GapKinNumbers;
}
