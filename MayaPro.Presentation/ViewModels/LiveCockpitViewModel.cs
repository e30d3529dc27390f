/*
 * Drives a live reading view: SetReading takes a reading document, profile settings, customer id
 * and reading text, then fills the summary lines. It also filters the reading text into theme
 * sections and loads that customer's note history from the note store. Every path is gated by
 * AppEdition.IsPremium. When the edition is not premium, the stored reading and customer id are
 * blanked and the note commands only report the premium-only message. One stopwatch times the
 * session, and the note is saved with its elapsed seconds. Switching to another customer resets
 * the timer and drops any unsaved draft or edit in progress.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.Services;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Presentation.Navigation;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Presentation.ViewModels;

public sealed partial class LiveCockpitViewModel : ObservableObject
{
    public const string PremiumOnlyMessage = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";

    private readonly ICockpitNoteStore _noteStore;
    private readonly IConfirmationDialog? _confirmationDialog;
    private MayaReadingDocument? _document;
    private MayaProfileSettings? _settings;
    private string _readingText = "";
    private string _customerId = "";
    /// <summary>
    /// The only session clock, shared by the timer commands and SaveNoteToHistory. It is reset when
    /// the customer changes and after a save, but not after an update or delete.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();

    // 今日の日付の注入点（テストではここを固定する）
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    // --- バインド対象 ---
    [ObservableProperty] private bool _hasReading;
    [ObservableProperty] private string _customerName = "";
    [ObservableProperty] private string _summaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
    [ObservableProperty] private string _birthLine = "";
    [ObservableProperty] private string _oracleLine = "";
    [ObservableProperty] private string _thisYearLine = "";
    [ObservableProperty] private string _thisMonthLine = "";
    [ObservableProperty] private string _todayLine = "";
    [ObservableProperty] private bool _isGapToday;
    [ObservableProperty] private string _selectedTheme;
    [ObservableProperty] private string _noteText = "";
    [ObservableProperty] private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";
    [ObservableProperty] private CockpitNoteListItem? _selectedNote;
    /// <summary>
    /// A non-empty value means edit mode. UpdateSelectedNote refuses to run without it, and every
    /// save, update and delete clears it.
    /// </summary>
    [ObservableProperty] private string _editingEntryId = "";
    [ObservableProperty] private string _elapsedLabel = "00:00";
    [ObservableProperty] private bool _isTimerRunning;

    /// <summary>
    /// The first entry is both the default theme and the fallback when the selected label matches
    /// nothing. The order of entries sets the order of ThemeLabels.
    /// </summary>
    private static readonly (string Label, string[] SectionKeywords)[] ThemeFilters =
    [
        ("総合", ["概要の読み", "テーマ別：総合", "×総合", "×人生の目的", "総合所見"]),
        ("オラクル", ["オラクルの読み", "オラクルの深読み"]),
        ("恋愛・結婚", ["テーマ別：恋愛", "×恋愛"]),
        ("仕事・金運", ["テーマ別：仕事", "テーマ別：金運", "×仕事", "×金運"]),
        ("対人・健康", ["テーマ別：対人", "テーマ別：健康", "×対人", "×健康"]),
        ("年運・月運", ["【年運】", "年回りの深読み", "【月運】", "月の波の深読み"]),
        ("日運", ["【日運】", "日のキンの深読み"]),
    ];

    public IReadOnlyList<string> ThemeLabels { get; }
    public ObservableCollection<CockpitReadingSection> Sections { get; }
    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    public LiveCockpitViewModel(ICockpitNoteStore noteStore, IConfirmationDialog? confirmationDialog = null)
    {
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;
        ThemeLabels = ThemeFilters.Select(t => t.Label).ToList();
        Sections = new ObservableCollection<CockpitReadingSection>();
        NoteHistory = new ObservableCollection<CockpitNoteListItem>();
        // This assigns the backing field directly, so the generated change hook does not fire and
        // RefreshSections does not run before any reading exists.
        _selectedTheme = ThemeLabels[0];
    }

    public void SetReading(MayaReadingDocument document, MayaProfileSettings settings, string customerId, string readingText)
    {
        // The comparison uses the previous _customerId, so it must run before the assignments
        // below. Re-running a reading for the same customer keeps the timer and the draft. After a
        // non-premium call stored an empty id, any non-empty id counts as a change.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            ResetTimer();
            // 顧客を変えたら、入力途中のメモも残さず白紙に戻す
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }

        _document = AppEdition.IsPremium ? document : null;
        _settings = AppEdition.IsPremium ? settings : null;
        _customerId = AppEdition.IsPremium ? customerId : "";
        _readingText = AppEdition.IsPremium ? (readingText ?? "") : "";
        // Without premium, both fields are null, so HasReading is false and the blank branch below
        // is taken.
        HasReading = _document is not null && _settings is not null;

        if (!HasReading)
        {
            SummaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
            CustomerName = "";
            BirthLine = "";
            OracleLine = "";
            ThisYearLine = "";
            ThisMonthLine = "";
            TodayLine = "";
            IsGapToday = false;
            Sections.Clear();
        }
        else
        {
            // The null-forgiving operators here and on _settings hold because HasReading was just
            // checked.
            var reading = _document!;
            var overview = reading.Overview;
            CustomerName = reading.Subject.DisplayName;
            BirthLine = $"{RationaleLabels.DateLabel(reading.Subject.BirthDate)}生まれ・{overview.Birth.KinLabel}　{overview.Birth.SealName}・{overview.Birth.ToneLabel}（{overview.Birth.ColorName}）{(overview.Birth.IsGap ? "・黒キン" : "")}　{overview.LeapModeLabel}";
            OracleLine = string.Join("　", reading.Oracle.Points.Select(p => $"{p.RoleLabel}＝{p.Card.KinLabel}（{p.Card.SealName}）"));

            var today = NowProvider();
            // Dates outside the supported range skip the snapshot entirely, and all three period
            // lines get the same out-of-range message.
            if (MayaToolsKit.InRange(today))
            {
                var snapshot = MayaCockpitSnapshotBuilder.Build(reading.Profile, _settings!, today);
                ThisYearLine = $"{snapshot.Age}歳の年回りキンは{snapshot.YearKin.KinLabel}（{snapshot.YearKin.SealName}・{snapshot.YearKin.ToneLabel}）。" +
                               $"出生キンとの関係：{snapshot.YearRelationLabel}。{(snapshot.YearKin.IsGap ? "黒キンの年です。" : "")}";
                ThisMonthLine = $"{snapshot.MonthLabel}の主波は{snapshot.MonthMainWaveLabel}。出生オラクルとの関係：{snapshot.MonthMainRelationLabel}。";
                IsGapToday = snapshot.Today.Kin.IsGap;
                TodayLine = $"{snapshot.Today.DateLabel}のキンは{snapshot.Today.Kin.KinLabel}（{snapshot.Today.Kin.SealName}・{snapshot.Today.Kin.ToneLabel}）。" +
                            $"出生キンとの関係：{snapshot.Today.RelationLabel}。{(snapshot.Today.Kin.IsGap ? "黒キンの日です。" : "")}";
            }
            else
            {
                ThisYearLine = ThisMonthLine = TodayLine = "今日の日付が計算範囲（1900〜2100年）の外です。";
                IsGapToday = false;
            }

            SummaryLine = $"{CustomerName} 様　{overview.Birth.KinLabel}　{overview.Birth.SealName}・{overview.Birth.ToneLabel}";
            // Re-filters the new text under the current theme. The blank branch clears Sections
            // directly instead.
            RefreshSections();
        }

        // Runs on every call, even for the same customer, so the history always reflects the
        // store.
        RefreshNoteHistory();
    }

    [RelayCommand]
    private void SelectTheme(string theme)
    {
        SelectedTheme = theme;
    }

    /// <summary>
    /// The generated setter only calls this when the value actually changes. It runs for
    /// SelectTheme and for BeginEditSelectedNote when the note's theme differs.
    /// </summary>
    partial void OnSelectedThemeChanged(string value)
    {
        RefreshSections();
    }

    private void RefreshSections()
    {
        Sections.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            return;
        }

        // FirstOrDefault on a tuple array returns a default tuple whose SectionKeywords is null.
        // The ?? therefore makes an unknown label such as "xyz" show the 総合 sections.
        var keywords = ThemeFilters.FirstOrDefault(t => t.Label == SelectedTheme).SectionKeywords
                       ?? ThemeFilters[0].SectionKeywords;
        foreach (var (heading, body) in ReadingTextSections.Split(_readingText))
        {
            // A section is kept only when its body is non-blank and its heading contains at least
            // one keyword as an ordinal substring. For example, a heading containing "×金運" appears
            // under 仕事・金運.
            if (string.IsNullOrWhiteSpace(body) || !keywords.Any(k => heading.Contains(k, StringComparison.Ordinal)))
            {
                continue;
            }

            Sections.Add(new CockpitReadingSection(heading, body));
        }
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }

        try
        {
            // Lists entries newest first. The display text shows the local save time, theme and
            // formatted elapsed time, then the note text on a second line.
            foreach (var entry in _noteStore.Load(_customerId).OrderByDescending(e => e.SavedAt))
            {
                NoteHistory.Add(new CockpitNoteListItem(
                    entry.EntryId,
                    entry.SavedAt,
                    entry.Theme,
                    entry.ElapsedSeconds,
                    entry.Text,
                    $"{entry.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{entry.Theme}・{FormatElapsed(entry.ElapsedSeconds)}）\n{entry.Text}"));
            }

            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    [RelayCommand]
    private void StartTimer()
    {
        // Starting an already running clock is ignored. Tick right away so the label reflects the
        // current elapsed time.
        if (!AppEdition.IsPremium || _stopwatch.IsRunning)
        {
            return;
        }

        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        // Stop keeps the accumulated time, so a later StartTimer resumes from it and the label
        // stays frozen at the stopped value.
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    public void Tick()
    {
        // The label only changes when Tick is called. A clock that never ran leaves the "00:00"
        // set by ResetTimer. Seconds are truncated, so 59.9 s shows "00:59".
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
        {
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
        }
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }

        try
        {
            // Reading Elapsed does not stop the clock. The id is "N-" followed by the 32 hex
            // digits of a new GUID.
            var entry = new CockpitNoteEntry(DateTimeOffset.Now, SelectedTheme, (int)_stopwatch.Elapsed.TotalSeconds, NoteText.Trim(), $"N-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            ResetTimer();
            // RefreshNoteHistory writes its own count status, so the saved message must be set
            // after it.
            RefreshNoteHistory();
            NoteStatus = $"{CustomerName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }

        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }

        EditingEntryId = SelectedNote.EntryId;
        // Restores the note's theme so saving the edit keeps it unless the user picks another.
        // This also re-filters the sections.
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }

        // Looks the note up in the loaded list, not the store, so the original SavedAt and
        // ElapsedSeconds carry over and only theme and text change.
        var existing = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (existing is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }

        try
        {
            var entry = new CockpitNoteEntry(existing.SavedAt, SelectedTheme, existing.ElapsedSeconds, NoteText.Trim(), existing.EntryId);
            _noteStore.Update(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }

        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }

        // With no dialog supplied, deletion proceeds without asking. A refusal returns with the
        // status unchanged.
        if (_confirmationDialog is not null && !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
        {
            return;
        }

        try
        {
            // Deletes the selected note even if a different entry is being edited, and clears the
            // draft either way.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input is clamped to zero. Hours appear only from one hour on: 125 s gives
        // "02:05", while 3725 s gives "1:02:05".
        var ts = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return ts.Hours > 0 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"mm\:ss");
    }
}
