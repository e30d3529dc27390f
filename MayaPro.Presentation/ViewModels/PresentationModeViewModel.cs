/*
 * Turns one reading document and its profile settings into display text for a presentation screen
 * with four themes. SetReading keeps the document and settings only when the premium edition is
 * active. It then calls RefreshSummary, which rebuilds every headline, detail line, gap flag and
 * oracle row from them, or blanks them all when nothing is held. The year, month and today lines
 * come from a snapshot built for the date that NowProvider returns. SelectedTheme feeds four
 * boolean properties, and those are re-raised whenever it changes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Core.RulesetsContract;
using MayaPro.Presentation.Navigation;

namespace MayaPro.Presentation.ViewModels;

/// <summary>
/// Role holds the point's role label, followed by its alias in full-width parentheses when the
/// alias is not null.
/// </summary>
public sealed record PresentationOracleRow(string Role, string Kin, string SealAndTone);

public sealed partial class PresentationModeViewModel : ObservableObject
{
    /// <summary>
    /// This and _settings are both null outside the premium edition, and RefreshSummary treats that
    /// as having no reading.
    /// </summary>
    private MayaReadingDocument? _document;
    private MayaProfileSettings? _settings;

    [ObservableProperty]
    private bool _hasReading;

    [ObservableProperty]
    private string _customerName = "";

    [ObservableProperty]
    private string _birthHeadline = "";

    [ObservableProperty]
    private string _birthDetail = "";

    [ObservableProperty]
    private bool _isGapBirth;

    [ObservableProperty]
    private string _yearHeadline = "";

    [ObservableProperty]
    private string _yearDetail = "";

    [ObservableProperty]
    private bool _isGapYear;

    [ObservableProperty]
    private string _monthHeadline = "";

    [ObservableProperty]
    private string _monthDetail = "";

    [ObservableProperty]
    private string _todayLine = "";

    [ObservableProperty]
    private bool _isGapToday;

    /// <summary>
    /// Starts at the enum's default value, and each assignment runs OnSelectedThemeChanged so the
    /// IsTheme flags follow it.
    /// </summary>
    [ObservableProperty]
    private PresentationTheme _selectedTheme;

    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } =
        [
            new(PresentationTheme.BirthKin, "出生キン"),
            new(PresentationTheme.Oracle, "オラクル5点"),
            new(PresentationTheme.ThisYear, "今年の年回りキン"),
            new(PresentationTheme.ThisMonth, "今月の波と今日のキン"),
        ];

    public bool IsThemeBirthKin => SelectedTheme == PresentationTheme.BirthKin;
    public bool IsThemeOracle => SelectedTheme == PresentationTheme.Oracle;
    public bool IsThemeThisYear => SelectedTheme == PresentationTheme.ThisYear;
    public bool IsThemeThisMonth => SelectedTheme == PresentationTheme.ThisMonth;

    public ObservableCollection<PresentationOracleRow> OracleRows { get; } = [];

    /// <summary>
    /// The clock can be replaced, for example with a fixed date in tests. By default it is today's
    /// local date taken from DateTime.Now.
    /// </summary>
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    [RelayCommand]
    private void SelectTheme(PresentationTheme theme)
    {
        SelectedTheme = theme;
    }

    /// <summary>
    /// 呼出側から現在の鑑定を渡す。プレミアム版でなければ保持しない。
    /// </summary>
    public void SetReading(MayaReadingDocument document, MayaProfileSettings settings)
    {
        bool premium = AppEdition.IsPremium;
        _document = premium ? document : null;
        _settings = premium ? settings : null;
        // True only in premium with both arguments non-null.
        HasReading = _document is not null && _settings is not null;
        CustomerName = _document?.Subject.DisplayName ?? "";
        RefreshSummary();
    }

    private void RefreshSummary()
    {
        // Clearing before any check means every return path leaves no stale oracle rows.
        OracleRows.Clear();
        if (!AppEdition.IsPremium || _document is null || _settings is null)
        {
            // Resets every text and flag so that a cleared reading shows nothing from an earlier
            // one.
            BirthHeadline = BirthDetail = "";
            YearHeadline = YearDetail = "";
            MonthHeadline = MonthDetail = TodayLine = "";
            IsGapBirth = IsGapYear = IsGapToday = false;
            return;
        }

        MayaReadingDocument document = _document;
        MayaOverviewSection overview = document.Overview;
        MayaKinCard birth = overview.Birth;
        BirthHeadline = $"{birth.KinLabel}　{birth.SealName}・{birth.ToneLabel}";
        IsGapBirth = birth.IsGap;
        BirthDetail = $"色は{birth.ColorName}／{birth.WavespellLabel}／{birth.CastleLabel}"
            + (birth.IsGap ? "／黒キン" : "") + "／" + overview.LeapModeLabel;
        // Adds one row per point, in the document's order.
        foreach (MayaOraclePoint point in document.Oracle.Points)
        {
            OracleRows.Add(new PresentationOracleRow(
                point.AliasLabel is null ? point.RoleLabel : point.RoleLabel + "（" + point.AliasLabel + "）",
                point.Card.KinLabel, point.Card.SealName + "・" + point.Card.ToneLabel));
        }

        DateOnly today = NowProvider();
        // When the date is out of range, the birth and oracle lines are already filled and stay
        // shown. The year and month headlines show the range message and the other date-based
        // lines are blanked.
        if (!MayaToolsKit.InRange(today))
        {
            YearHeadline = MonthHeadline = "今日の日付が計算範囲（1900〜2100年）の外です。";
            TodayLine = YearDetail = MonthDetail = "";
            IsGapYear = IsGapToday = false;
            return;
        }

        // The snapshot depends on the profile, settings and date. It supplies the age, the year
        // kin, the month wave and today's kin, each with its relation label.
        MayaCockpitSnapshot cockpit = MayaCockpitSnapshotBuilder.Build(document.Profile, _settings, today);
        IsGapYear = cockpit.YearKin.IsGap;
        YearHeadline = $"{cockpit.Age}歳の年回りキン　{cockpit.YearKin.KinLabel}　{cockpit.YearKin.SealName}・{cockpit.YearKin.ToneLabel}";
        YearDetail = $"出生キンとの関係：{cockpit.YearRelationLabel}。"
            + (cockpit.YearKin.IsGap ? "黒キンの年です。" : "");
        MonthHeadline = cockpit.MonthLabel + "の主波　" + cockpit.MonthMainWaveLabel;
        MonthDetail = "出生オラクルとの関係：" + cockpit.MonthMainRelationLabel;
        IsGapToday = cockpit.Today.Kin.IsGap;
        TodayLine = $"{cockpit.Today.DateLabel}のキン　{cockpit.Today.Kin.KinLabel}（{cockpit.Today.Kin.SealName}・{cockpit.Today.Kin.ToneLabel}）　出生キンとの関係：{cockpit.Today.RelationLabel}"
            + (cockpit.Today.Kin.IsGap ? "　黒キンの日" : "");
    }

    /// <summary>
    /// Runs through the generated SelectedTheme setter, so bindings re-read all four IsTheme flags
    /// together.
    /// </summary>
    partial void OnSelectedThemeChanged(PresentationTheme value)
    {
        OnPropertyChanged(nameof(IsThemeBirthKin));
        OnPropertyChanged(nameof(IsThemeOracle));
        OnPropertyChanged(nameof(IsThemeThisYear));
        OnPropertyChanged(nameof(IsThemeThisMonth));
    }
}
