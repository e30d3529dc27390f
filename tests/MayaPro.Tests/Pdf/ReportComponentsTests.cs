using FortuneKit.Pdf;

namespace MayaPro.Tests.Pdf;

/// <summary>鑑定文の【見出し】分割と、ファイル名の安全化（各鑑定書が頼る規則）。</summary>
public class ReportComponentsTests
{
    private const string Text = "前置き\n【概要の読み】\n一行目\n二行目\n\n【年運】\n最初の段落\n\n次の段落\n\n【概要の読み】\n重複\n";

    [Fact]
    public void Reading_text_splits_into_sections_in_document_order()
    {
        var ordered = PdfReportComponents.SplitReadingTextOrdered(Text);
        Assert.Equal(["概要の読み", "年運", "概要の読み"], ordered.Select(s => s.Heading));
        Assert.Equal("一行目\n二行目", ordered[0].Body);

        var map = PdfReportComponents.SplitReadingText(Text);
        Assert.Equal("一行目\n二行目", map["概要の読み"]);
        Assert.Equal("最初の段落", PdfReportComponents.FirstParagraph(Text, "年運"));
        Assert.Equal("", PdfReportComponents.FirstParagraph(Text, "日運"));
    }

    [Fact]
    public void Safe_file_name_replaces_characters_windows_refuses()
    {
        Assert.Equal("山田_花子_a_b_.pdf", PdfReportComponents.MakeSafeFileName("山田/花子:a*b?.pdf"));
    }
}
