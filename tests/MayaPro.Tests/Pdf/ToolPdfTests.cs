/*
 * Runs each tool-style PDF exporter once on the sample subject and checks what each result
 * reports. AssertPdf confirms the byte count against the written file and returns the page count
 * it reads, which must reach a minimum and equal the reported count. Counts such as days, events,
 * pairs or masked cells must appear in the result's message. Inputs come from PdfTestInput, and
 * builders such as the rule-set comparison builder, the follow-up detector, the monthly deep
 * builder and the lecturer-kit builder prepare the data each exporter receives.
 */
using FortuneKit.Application.Practice;
using MayaPro.Application.Operations;
using MayaPro.Application.Readings;
using MayaPro.Pdf;
using static MayaPro.Tests.Pdf.PdfTestInput;

namespace MayaPro.Tests.Pdf;

/// <summary>ツール系 PDF（暦・択日・手帳・差分・流派比較・家族・月運・講師キット・お便り・準備シート・メール鑑定）。</summary>
public class ToolPdfTests
{
    [Fact]
    public void Calendar_pdf_lists_the_year_on_many_pages()
    {
        var r = new MayaCalendarPdfExporter().Export(new MayaCalendarPdfRequest(Hanako.DisplayName, 2026, Profile(), Settings, Dir(), Practitioner));
        // Only the start of the message, with the year, is checked.
        Assert.StartsWith("ツォルキン暦（2026年・", r.Message);
        // AssertPdf returns the page count read from the file, so this one line checks the minimum
        // of 8 and the reported count.
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 8), r.PageCount);
    }

    [Fact]
    public void Takujitsu_pdf_counts_the_days_it_lists()
    {
        var r = new MayaTakujitsuPdfExporter().Export(new MayaTakujitsuPdfRequest(Hanako.DisplayName, BaseDate, 90, Profile(), Settings, Dir(), Practitioner));
        // DayCount must be positive and must appear in the message exactly as reported.
        Assert.True(r.DayCount > 0);
        Assert.Contains($"対象 {r.DayCount} 日", r.Message);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 5), r.PageCount);
    }

    [Fact]
    public void Techo_pdf_has_a_cover_and_a_page_per_month()
    {
        // IsTrial is set, so this run also covers trial output; at least 15 pages are required.
        var r = new MayaTechoPdfExporter().Export(new MayaTechoPdfRequest(Hanako.DisplayName, 2026, Profile(), Settings, Dir(), Practitioner, IsTrial: true));
        Assert.StartsWith("年間手帳（2026年・", r.Message);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 15), r.PageCount);
    }

    [Fact]
    public void Diff_pdf_reports_the_changes_between_two_dates()
    {
        var r = new MayaDiffPdfExporter().Export(new MayaDiffPdfRequest(Hanako.DisplayName, Profile(), Settings,
            new DateOnly(2024, 1, 10), BaseDate, true, Dir(), Practitioner));
        Assert.True(r.EventCount > 0);
        Assert.Contains($"切替わり {r.EventCount} 件", r.Message);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 4), r.PageCount);
    }

    [Fact]
    public void Rule_set_comparison_pdf_covers_every_condition()
    {
        // The builder returns one entry per condition, and the message must state that count.
        var entries = MayaRuleSetComparisonBuilder.Build(MayaReadingComposer.CreateDefault(), Hanako, BaseDate);
        var r = new MayaRuleSetPdfExporter().Export(new MayaRuleSetPdfRequest(Hanako.DisplayName, "1992年10月24日生まれ・女性", BaseDate, entries, Dir(), Practitioner));
        Assert.Equal($"流派比較レポート（{entries.Count}条件）を作成しました。", r.Message);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 3), r.PageCount);
    }

    [Fact]
    public void Family_matrix_pdf_pairs_every_member()
    {
        // Three members give 3 pairs, since each pair of distinct members counts once: 3 × 2 / 2 =
        // 3.
        var members = new[] { Hanako, Taro, new MayaPro.Core.Domain.ReadingSubject("サンプル 次郎", new DateOnly(1965, 7, 26), FortuneKit.Domain.Gender.Male) }
            .Select(s => new FamilyMatrixMember(s.DisplayName, Profile(s))).ToList();
        var r = new FamilyMatrixPdfExporter().Export(new FamilyMatrixPdfRequest("ご家族", members, Settings, Dir(), Practitioner));
        Assert.Equal(3, r.PairCount);
        Assert.Equal("家族相性マトリクスPDF（3名・3組）を作成しました。", r.Message);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 4), r.PageCount);
    }

    [Fact]
    public void Monthly_deep_report_pdf_has_a_page_per_month()
    {
        // The data for all of 2026 is built first and then handed to the exporter.
        var data = MayaMonthlyDeepBuilder.Build(Profile(), Settings, 2026);
        var r = new MayaMonthlyDeepReportPdfExporter().Export(new MayaMonthlyDeepReportPdfRequest(Hanako.DisplayName, 2026, data, Dir(), Practitioner));
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 15), r.PageCount);
        Assert.StartsWith($"2026年の月運深掘りレポートを作成しました（12か月・{r.PageCount}頁・", r.Message);
    }

    [Fact]
    public void Lecturer_kit_pdf_holds_worksheet_and_answer_key()
    {
        var profile = Profile();
        var content = MayaLecturerKitContentBuilder.Build(profile, Settings, LecturerKitLevel.Intermediate);
        var r = new LecturerKitPdfExporter().Export(content.ToPdfRequest("教材用", profile, Settings, LecturerKitLevel.Intermediate, Dir(), Practitioner));
        // The exporter must report the same number of masked cells that the content builder
        // created.
        Assert.Equal(content.MaskedCellCount, r.MaskedCount);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 4), r.PageCount);
        Assert.Equal($"講師キットPDF（中級・穴埋め{r.MaskedCount}箇所・{r.PageCount}頁）を作成しました。", r.Message);
    }

    [Fact]
    public void Follow_up_letter_pdf_lists_the_customers_turning_points()
    {
        var today = BaseDate;
        // One customer, checked as of BaseDate with a birth date other than the sample subject's;
        // events must be found for it.
        var events = MayaFollowUpDetector.DetectAll([("c1", Hanako.DisplayName, new DateOnly(1992, 4, 2), Hanako.Gender)], today, 3);
        var r = new FollowUpLetterPdfExporter().Export(new FollowUpLetterPdfRequest("c1", Hanako.DisplayName, "今年", "今月", "今日",
            events, "いつもありがとうございます。", "またお会いできる日を楽しみにしております。", "本書は鑑定資料です。", Dir(), Practitioner));
        Assert.NotEmpty(events);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 1), r.PageCount);
        Assert.Equal($"フォローレター「今月のお便り」を作成しました（{Hanako.DisplayName} 様・{r.PageCount}頁）。", r.Message);
    }

    [Fact]
    public void Prep_sheet_pdf_gives_each_appointment_its_sheet()
    {
        var at = new DateTimeOffset(2026, 3, 15, 10, 0, 0, TimeSpan.FromHours(9));
        // One appointment is matched to a customer record, and the next one has no record (null
        // lookup); both go into the same PDF of at least two pages.
        var matched = PrepSheetContentBuilder.Build(new AppointmentDto("a1", Hanako.DisplayName, at, 8000, "仕事", "予約", "初回"),
            new PrepSheetContentBuilder.CustomerLookup("c1", Hanako.DisplayName, Hanako.BirthDate, Hanako.Gender), BaseDate, null, null);
        var unmatched = PrepSheetContentBuilder.Build(new AppointmentDto("a2", "未登録 様", at.AddHours(2), 5000, "恋愛", "予約", ""), null, BaseDate, null, null);
        var r = new PrepSheetPdfExporter().Export(new PrepSheetPdfRequest(BaseDate, [matched, unmatched], Dir(), Practitioner));
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 2), r.PageCount);
        // The message takes its date from BaseDate and its count from the two sheets.
        Assert.Equal($"2026年3月15日の鑑定準備シートを作成しました（予約 2 件・{r.PageCount}頁）。", r.Message);
    }

    [Fact]
    public void Mail_reading_pdf_carries_the_draft_and_its_length()
    {
        // The sentence repeated 120 times makes the draft long enough to need at least two pages;
        // CharCount must equal the string length.
        var draft = "概要の読み\n赤い月の方は、浄化と新しい流れを軸に持ちます。\n\n年運\n" + string.Concat(Enumerable.Repeat("今年は流れが切り替わる年です。", 120));
        var r = new MailReadingPdfExporter().Export(new MailReadingPdfRequest(Hanako.DisplayName, "総合", 1600, draft,
            "いつもありがとうございます。", "今後ともよろしくお願いいたします。", "本書は鑑定資料です。", Dir(), Practitioner, IsTrial: true));
        Assert.Equal(draft.Length, r.CharCount);
        Assert.Equal(AssertPdf(r.OutputPath, r.BytesWritten, 2), r.PageCount);
        Assert.Equal($"メール鑑定PDFを作成しました（{Hanako.DisplayName} 様・{draft.Length}字・{r.PageCount}頁）。", r.Message);
    }
}
