using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;

namespace MayaPro.Application.Operations;

/// <summary>メール鑑定の PDF 1 件ぶんの入力。出力先は <see cref="OutputDirectory"/>。</summary>
public sealed record MailReadingPdfRequest(
    string CustomerName,
    string CategoryLabel,
    int TargetChars,
    string DraftBody,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
