/*
 * The report studio: which chapters the standard and lifetime reports print, in which order, and
 * one free chapter of the practitioner's own. Everything is read from and written to the layout
 * store that the PDF exporter also reads, so a saved layout applies to the next PDF.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MayaPro.Application.Operations;

namespace MayaPro.Presentation.ViewModels;

/// <summary>鑑定書スタジオ（章構成・自由記入章）。</summary>
public sealed partial class ReportStudioViewModel : ObservableObject
{
    /// <summary>
    /// The constructor reads this store once, and Save writes to it.
    /// </summary>
    private readonly IReportLayoutStore _store;

    public ObservableCollection<ReportChapterItem> StandardChapters { get; } = [];

    public ObservableCollection<ReportChapterItem> LifetimeChapters { get; } = [];

    [ObservableProperty] private string _customChapterTitle = string.Empty;

    [ObservableProperty] private string _customChapterBody = string.Empty;

    [ObservableProperty] private string _status = string.Empty;

    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        ReportLayoutSettings? saved;
        // A Load that throws is treated the same as no saved layout, so the view falls back to the
        // catalog default instead of failing to construct.
        try
        {
            saved = _store.Load();
        }
        catch
        {
            saved = null;
        }

        Apply(saved ?? ReportLayoutCatalog.CreateDefault());
    }

    /// <summary>保存済みの順に章を並べ、目録にあって保存に無い章は末尾に加える。</summary>
    private void Apply(ReportLayoutSettings settings)
    {
        // Both chapter lists are rebuilt from the catalog. Null custom texts become empty strings
        // so the bound text boxes never see null.
        Fill(StandardChapters, ReportLayoutCatalog.StandardChapters, settings.StandardChapters);
        Fill(LifetimeChapters, ReportLayoutCatalog.LifetimeChapters, settings.LifetimeChapters);
        CustomChapterTitle = settings.CustomChapterTitle ?? string.Empty;
        CustomChapterBody = settings.CustomChapterBody ?? string.Empty;
    }

    /// <summary>
    /// Saved entries come first, in saved order, keeping their Enabled flag. Keys missing from the
    /// catalog, and repeated keys, are skipped. For example, catalog A,B,C with saved C(off),X,A,C
    /// gives C(off),A, and then B is appended enabled.
    /// </summary>
    private static void Fill(
        ObservableCollection<ReportChapterItem> target,
        IReadOnlyList<ReportChapterInfo> catalog,
        IReadOnlyList<ReportChapterSetting>? saved)
    {
        target.Clear();
        foreach (var setting in saved ?? [])
        {
            var info = catalog.FirstOrDefault(c => c.Key == setting.Key);
            if (info is not null && target.All(t => t.Key != info.Key))
            {
                target.Add(new ReportChapterItem(info.Key, info.DisplayName, info.Description, setting.Enabled));
            }
        }

        // Catalog chapters absent from the saved layout are appended in catalog order and switched
        // on.
        foreach (var info in catalog.Where(c => target.All(t => t.Key != c.Key)))
        {
            target.Add(new ReportChapterItem(info.Key, info.DisplayName, info.Description, true));
        }
    }

    [RelayCommand]
    private void MoveUp(ReportChapterItem? item) => Move(item, -1);

    [RelayCommand]
    private void MoveDown(ReportChapterItem? item) => Move(item, 1);

    private void Move(ReportChapterItem? item, int step)
    {
        // An item not found in StandardChapters is looked up in LifetimeChapters, where IndexOf
        // returns -1 if it is absent too, so the move does nothing.
        var list = item is null ? null : StandardChapters.Contains(item) ? StandardChapters : LifetimeChapters;
        var index = list?.IndexOf(item!) ?? -1;
        // Moving the first item up or the last item down is a no-op, as is a null item.
        if (index < 0 || index + step < 0 || index + step >= list!.Count)
        {
            return;
        }

        list.Move(index, index + step);
    }

    [RelayCommand]
    private void Save()
    {
        // The current on-screen order and Enabled flags are saved as they are. The custom title
        // and body are trimmed first.
        var settings = new ReportLayoutSettings(
            StandardChapters.Select(c => new ReportChapterSetting(c.Key, c.IsEnabled)).ToList(),
            LifetimeChapters.Select(c => new ReportChapterSetting(c.Key, c.IsEnabled)).ToList(),
            CustomChapterTitle.Trim(),
            CustomChapterBody.Trim());
        try
        {
            _store.Save(settings);
            Status = "章構成を保存しました。次に作成するPDFから反映されます。";
        }
        catch (Exception ex)
        {
            Status = $"章構成を保存できませんでした: {ex.Message}";
        }
    }

    [RelayCommand]
    private void Reset()
    {
        // Only the in-memory lists change here. The store keeps the old layout until Save runs.
        Apply(ReportLayoutCatalog.CreateDefault());
        Status = "既定の章構成に戻しました（保存すると反映されます）。";
    }
}
