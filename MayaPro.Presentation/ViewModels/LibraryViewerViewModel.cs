/*
 * Lets the user browse the reading-text library. The constructor loads every entry once (none
 * outside the premium edition), counts entries per category and shows the unfiltered list. A
 * change to the category, the search text or the related-only switch, or a new profile passed
 * through SetProfile, reruns RefreshEntries. That method rebuilds Entries in place and keeps the
 * selected entry while it still matches. The related set comes from BuildRelatedEntries, which
 * gathers entries tied to the profile's seal, oracle relations, wavespell, castle, tone phase and
 * gap status.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Presentation.Navigation;
using MayaPro.Text.Library;
using MayaPro.Text.Models;

namespace MayaPro.Presentation.ViewModels;

/// <summary>
/// 文庫ビューア。分野別の鑑定文庫を、カテゴリ・検索語・本人との関連で絞って読む画面。
/// 本人との関連での絞り込みは、<b>本人かメンバーを選んだあとで</b>使える。
/// </summary>
public sealed partial class LibraryViewerViewModel : ObservableObject
{
    /// <summary>すべて表示を表すカテゴリの値（内部識別子。画面には「すべて」と出す）。</summary>
    public const string AllCategoryKey = "__ALL__";

    /// <summary>カテゴリごとの画面用表記。</summary>
    private static readonly Dictionary<string, string> CategoryDisplayNames =
        new(StringComparer.Ordinal)
        {
            ["紋章×分野"] = "紋章×分野",
            ["紋章×関係種別"] = "紋章×関係種別",
            ["音×年回り"] = "音×年回り",
            ["ウェイブスペル"] = "ウェイブスペル",
            ["城"] = "城",
            ["黒キンの文脈"] = "黒キンの文脈",
            ["色×色の相性"] = "色×色の相性",
            ["年回り音×人生段階"] = "年回り音×人生段階",
            ["波内位置"] = "波内位置",
            ["日運の関係種別"] = "日運の関係種別",
            ["紋章×音の段階"] = "紋章×音の段階",
        };

    /// <summary>カテゴリ一覧の並び順（ここにないカテゴリは末尾）。</summary>
    private static readonly string[] CategoryOrder =
    [
        "紋章×分野",
        "紋章×関係種別",
        "音×年回り",
        "ウェイブスペル",
        "城",
        "黒キンの文脈",
        "色×色の相性",
        "年回り音×人生段階",
        "波内位置",
        "日運の関係種別",
        "紋章×音の段階",
    ];

    /// <summary>収録の全件。</summary>
    private readonly IReadOnlyList<PremiumReadingEntry> _allEntries;

    /// <summary>収録タイトル数（見出し用）。</summary>
    public int TotalCount { get; }

    /// <summary>収録本文の字数（見出し用）。</summary>
    public int TotalCharCount { get; }

    /// <summary>「収録：全N本・X,XXX字」（見出し用）。</summary>
    public string HeaderStats { get; }

    /// <summary>「すべて」を先頭にした、収録のあるカテゴリの一覧。</summary>
    public IReadOnlyList<LibraryCategoryItem> Categories { get; }

    /// <summary>今の絞り込みに当たった収録本文。</summary>
    public ObservableCollection<PremiumReadingEntry> Entries { get; }

    public LibraryViewerViewModel()
    {
        // Outside the premium edition the list is empty, so both totals are zero and only the
        // "すべて" row appears, with a count of 0.
        _allEntries = AppEdition.IsPremium ? PremiumReadingLibrary.AllEntries().ToList() : [];
        TotalCount = _allEntries.Count;
        // Counts Body.Length, so the figure is in UTF-16 code units; for example, two bodies of
        // 1,200 and 800 units give 2,000.
        TotalCharCount = _allEntries.Sum(e => e.Body.Length);
        // N0 formats with the current culture's group separator, so 12345 shows as 12,345 under
        // common cultures.
        HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";
        var items = new List<LibraryCategoryItem>
        {
            new(AllCategoryKey, "すべて", TotalCount),
        };
        // Only categories that have entries get a row; OrderBy is stable, so categories missing
        // from CategoryOrder go last in their first-appearance order.
        items.AddRange(
            _allEntries.GroupBy(e => e.Category, StringComparer.Ordinal)
                .Select(g => new LibraryCategoryItem(
                    g.Key, DisplayName(g.Key), g.Count()))
                .OrderBy(c => CategoryIndex(c.Name)));
        Categories = items;
        Entries = [];
        // Assigns the backing field directly, so OnSelectedCategoryChanged does not fire; Entries
        // must exist before the explicit RefreshEntries call that follows.
        _selectedCategory = Categories[0];
        RefreshEntries();
    }

    /// <summary>
    /// 本人に当たる収録を決め直す。本人・メンバーの選択が変わるたびに呼ぶ
    /// （何も選んでいない間は <c>null</c> を渡して関連の絞り込みを外す）。
    /// </summary>
    public void SetProfile(MayaProfile? profile)
    {
        // HasChart follows the profile in any edition, but the related set is built only in
        // premium; without it the related-only filter has no effect.
        HasChart = profile is not null;
        _relatedEntries = profile is not null && AppEdition.IsPremium ? BuildRelatedEntries(profile) : null;
        RelatedCount = _relatedEntries?.Count ?? 0;
        // Clearing RelatedOnly refreshes the list through its change hook only when the value
        // actually flips; the call below covers a new profile when nothing else changed.
        if (!HasChart)
        {
            RelatedOnly = false;
        }

        RefreshEntries();
    }

    /// <summary>
    /// 現在の本人に<b>当たる収録</b>（紋章の分野、ガイド・類似・反対・神秘の関係種別、
    /// ウェイブスペル、城、紋章×音の段階、出生キンが黒キンならその文脈）。
    /// </summary>
    public static HashSet<PremiumReadingEntry> BuildRelatedEntries(MayaProfile profile)
    {
        // A set, so an entry found by two routes is counted once under the entry type's equality.
        var set = new HashSet<PremiumReadingEntry>();
        // Lookups that find nothing are skipped, so missing texts only make the set smaller.
        void Add(PremiumReadingEntry? entry) { if (entry is not null) { set.Add(entry); } }
        void AddRelation(KinRelation relation, Kin kin)
        {
            // Relations without a key are skipped; the lookup uses the related kin's seal number,
            // not the profile's own seal.
            var relationKey = MayaDeepDives.RelationKey(relation);
            if (relationKey is not null) { Add(SealRelationLibrary.Find(kin.SealNo, relationKey)); }
        }

        foreach (var theme in MayaThemes.All)
        {
            // Themes that map to no field key add nothing.
            var field = MayaDeepDives.FieldKey(theme);
            if (field is not null) { Add(SealDomainLibrary.Find(profile.Seal.No, field)); }
        }

        Add(SealDomainLibrary.Find(profile.Seal.No, "purpose"));
        AddRelation(KinRelation.Guide, profile.Oracle.Guide);
        AddRelation(KinRelation.Analog, profile.Oracle.Analog);
        AddRelation(KinRelation.Antipode, profile.Oracle.Antipode);
        AddRelation(KinRelation.Occult, profile.Oracle.Occult);
        Add(WavespellLibrary.Find(profile.Wavespell.No));
        Add(CastleLibrary.Find(profile.Castle.No));
        var phaseKey = MayaDeepDives.PhaseKey(profile.Tone.Phase);
        if (phaseKey is not null) { Add(SealPhaseLibrary.Find(profile.Seal.No, phaseKey)); }
        // Only when the primary birth kin is a gap kin does this add the "birth" text for every
        // listed angle.
        if (profile.Birth.Primary.IsGap)
        {
            foreach (var angle in GapContextLibrary.Angles) { Add(GapContextLibrary.Find("birth", angle)); }
        }

        return set;
    }

    /// <summary>カテゴリの内部識別子から画面用の名前を引く（未登録ならそのまま返す）。</summary>
    private static string DisplayName(string category) =>
        CategoryDisplayNames.TryGetValue(category, out var displayName) ? displayName : category;

    /// <summary>
    /// Categories missing from CategoryOrder get int.MaxValue, which sorts them after every listed
    /// one.
    /// </summary>
    private static int CategoryIndex(string category)
    {
        var index = Array.IndexOf(CategoryOrder, category);
        return index < 0 ? int.MaxValue : index;
    }

    [ObservableProperty]
    private string _searchText = "";

    [ObservableProperty]
    private LibraryCategoryItem _selectedCategory;

    [ObservableProperty]
    private PremiumReadingEntry? _selectedEntry;

    /// <summary>本人かメンバーを選んでいるか。</summary>
    [ObservableProperty]
    private bool _hasChart;

    /// <summary>今の本人に当たる収録だけに絞るか。</summary>
    [ObservableProperty]
    private bool _relatedOnly;

    /// <summary>今の本人に当たる収録の本数（見出し用）。</summary>
    [ObservableProperty]
    private int _relatedCount;

    /// <summary>今の絞り込みに当たった本数（見出し用）。</summary>
    [ObservableProperty]
    private int _hitCount;

    /// <summary>本人に当たる収録。何も選んでいない間は <c>null</c>。</summary>
    private System.Collections.Generic.HashSet<PremiumReadingEntry>? _relatedEntries;

    /// <summary>
    /// These hooks run only when the generated property setter sees a changed value, so assigning
    /// the same value again does not refilter.
    /// </summary>
    partial void OnSelectedCategoryChanged(LibraryCategoryItem value) => RefreshEntries();

    partial void OnSearchTextChanged(string value) => RefreshEntries();

    partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

    /// <summary>選択カテゴリ・検索語・関連絞りに当たるものへ絞り直し、先頭を選び直す。</summary>
    private void RefreshEntries()
    {
        // The filters are chained lazily in this order (category, related, keyword) and run once
        // at ToList.
        IEnumerable<PremiumReadingEntry> filtered = _allEntries;
        // A null category is treated the same as "all".
        if (SelectedCategory is not null && SelectedCategory.Name != AllCategoryKey)
        {
            filtered = filtered.Where(e => e.Category == SelectedCategory.Name);
        }

        // While no profile is set, or outside premium, the set is null and RelatedOnly is ignored,
        // so every entry passes.
        if (RelatedOnly && _relatedEntries is not null)
        {
            filtered = filtered.Where(e => _relatedEntries.Contains(e));
        }

        // The search text is trimmed, so input made only of spaces applies no filter; "  Love "
        // becomes "Love" and matches "love" in a title or body because the comparison ignores
        // case.
        var keyword = SearchText?.Trim() ?? "";
        if (keyword.Length > 0)
        {
            filtered = filtered.Where(e => e.Title.Contains(keyword, StringComparison.OrdinalIgnoreCase) ||
                                           e.Body.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        // The results are materialised first, so the filters are evaluated only once, before
        // Entries is cleared and filled again.
        var results = filtered.ToList();
        Entries.Clear();
        foreach (var entry in results)
        {
            Entries.Add(entry);
        }

        HitCount = results.Count;
        // The current selection survives when it is still in the results; otherwise the first hit
        // is chosen, or null when nothing matches.
        if (SelectedEntry is null || !results.Contains(SelectedEntry))
        {
            SelectedEntry = results.FirstOrDefault();
        }
    }
}

/// <summary>文庫ビューアのカテゴリ一覧の1行。Count は収録本数。</summary>
public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);
