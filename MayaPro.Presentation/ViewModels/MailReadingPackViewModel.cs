/*
 * The mail reading pack: a mail draft of the current reading cut to a target length for one
 * category, wrapped in the stored greeting, closing and disclaimer, and written as a PDF. The
 * shell hands in the reading through SetReading and completes each PDF request with what only it
 * knows (practitioner profile, trial state, design theme, save folder).
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;

namespace MayaPro.Presentation.ViewModels;

/// <summary>メール鑑定パック（下書きとPDF）。</summary>
public sealed partial class MailReadingPackViewModel : ObservableObject
{
    /// <summary>
    /// Read once by the constructor to seed Greeting, Closing and Disclaimer, and written only by
    /// SaveTemplates.
    /// </summary>
    private readonly IMailTemplateStore _templates;
    private readonly IMailReadingPdfExporter _exporter;
    /// <summary>
    /// ExportPdf passes every request through this function before the exporter sees it, so fields
    /// this view model cannot fill are completed by whoever constructed it.
    /// </summary>
    private readonly Func<MailReadingPdfRequest, MailReadingPdfRequest> _completeRequest;
    /// <summary>
    /// Null until SetReading supplies a reading. BuildDraft and ExportPdf both check it before
    /// doing any work.
    /// </summary>
    private MayaReadingDocument? _document;

    public MailReadingPackViewModel(
        IMailTemplateStore templates,
        IMailReadingPdfExporter exporter,
        Func<MailReadingPdfRequest, MailReadingPdfRequest> completeRequest)
    {
        _templates = templates;
        _exporter = exporter;
        _completeRequest = completeRequest;
        // There is no try/catch here, unlike SaveTemplates, so an exception from Load leaves the
        // constructor. Later edits to the three texts stay in memory until SaveTemplates runs.
        var set = _templates.Load();
        _greeting = set.Greeting;
        _closing = set.Closing;
        _disclaimer = set.Disclaimer;
    }

    public IReadOnlyList<MailDraftBuilder.CategoryOption> Categories => MailDraftBuilder.Categories;

    /// <summary>
    /// Field initializers set the backing fields directly, so the change hooks below do not fire
    /// during construction.
    /// </summary>
    [ObservableProperty] private string _selectedCategoryId = MailDraftBuilder.Categories[0].Id;
    [ObservableProperty] private int _targetChars = 1600;
    [ObservableProperty] private bool _hasReading;
    [ObservableProperty] private string _customerName = string.Empty;
    [ObservableProperty] private string _customerId = string.Empty;
    [ObservableProperty] private string _draftText = string.Empty;
    /// <summary>
    /// Matches the text BuildDraft sets when there is no reading, so the start state looks the same
    /// as after SetReading(null, ...).
    /// </summary>
    [ObservableProperty] private string _draftStatus = "鑑定を実行すると、メール鑑定の下書きを作成できます。";
    [ObservableProperty] private string _greeting;
    [ObservableProperty] private string _closing;
    [ObservableProperty] private string _disclaimer;
    [ObservableProperty] private string _pdfStatus = string.Empty;

    /// <summary>現在の鑑定を受け取り、下書きを作り直す。鑑定が無ければ空にする。</summary>
    public void SetReading(MayaReadingDocument? document, string customerId)
    {
        // The field is set before the properties and BuildDraft, so the rebuild at the end sees
        // the new reading. A null reading clears the name and the draft.
        _document = document;
        CustomerId = customerId;
        HasReading = document is not null;
        CustomerName = document?.Subject.DisplayName ?? string.Empty;
        BuildDraft();
    }

    /// <summary>
    /// CommunityToolkit.Mvvm calls these hooks only when the value actually changes, so each new
    /// category or target length rebuilds the draft.
    /// </summary>
    partial void OnSelectedCategoryIdChanged(string value) => BuildDraft();

    partial void OnTargetCharsChanged(int value) => BuildDraft();

    [RelayCommand]
    private void BuildDraft()
    {
        if (_document is null)
        {
            DraftText = string.Empty;
            DraftStatus = "鑑定を実行すると、メール鑑定の下書きを作成できます。";
            return;
        }

        // The narrative is rebuilt from the stored document on every call. The status shows the
        // draft's character count, its bounds and the number of headings used.
        var draft = MailDraftBuilder.Build(MayaReportBuilder.BuildNarrative(_document), SelectedCategoryId, TargetChars);
        DraftText = draft.Text;
        DraftStatus = $"{draft.CharCount}字（目安 {draft.LowerBound}〜{draft.UpperBound}字）・{draft.UsedHeadings.Count}節";
    }

    /// <summary>
    /// string.Replace swaps every occurrence of both placeholders, using the name and category
    /// label current at call time. A template without a placeholder comes back unchanged.
    /// </summary>
    private string Fill(string template) => template
        .Replace("{customerName}", CustomerName)
        .Replace("{category}", MailDraftBuilder.ResolveCategory(SelectedCategoryId).Label);

    [RelayCommand]
    private void SaveTemplates()
    {
        try
        {
            // The raw texts are saved with their placeholders still in them. Only ExportPdf fills
            // them.
            _templates.Save(new MailTemplateSet(Greeting, Closing, Disclaimer));
            PdfStatus = "定型文を保存しました。";
        }
        catch (Exception ex)
        {
            PdfStatus = $"定型文を保存できませんでした: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ExportPdf()
    {
        // A whitespace-only draft blocks export just like a missing reading.
        if (_document is null || string.IsNullOrWhiteSpace(DraftText))
        {
            PdfStatus = "メール鑑定PDFは鑑定実行後に作成できます。";
            return;
        }

        try
        {
            // The templates are filled here, at export time, so the PDF gets the current customer
            // name and category label.
            var request = _completeRequest(new MailReadingPdfRequest(
                CustomerName,
                MailDraftBuilder.ResolveCategory(SelectedCategoryId).Label,
                TargetChars,
                DraftText,
                Fill(Greeting),
                Fill(Closing),
                Fill(Disclaimer),
                string.Empty));
            var result = _exporter.Export(request);
            // With an empty OutputPath only the exporter's message is shown; otherwise the path
            // goes on a second line.
            PdfStatus = string.IsNullOrEmpty(result.OutputPath) ? result.Message : $"{result.Message}\n{result.OutputPath}";
        }
        catch (Exception ex)
        {
            // Any exception from the completer or the exporter ends up as status text and is not
            // rethrown.
            PdfStatus = $"メール鑑定PDFの作成でエラーが発生しました: {ex.Message}";
        }
    }
}
