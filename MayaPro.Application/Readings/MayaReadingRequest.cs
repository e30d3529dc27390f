using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Application.Readings;

/// <summary>診断の入力。対象者・顧客 id・基準日・プロファイル設定を受け取る。</summary>
public sealed record MayaReadingRequest(ReadingSubject Subject, string? CustomerId, DateOnly BaseDate, MayaProfileSettings Profile)
{
    /// <summary>顧客 id を省いて（名前付きで）渡す形。<paramref name="Settings"/> は <see cref="Profile"/> になる。</summary>
    public MayaReadingRequest(ReadingSubject Subject, DateOnly BaseDate, MayaProfileSettings Settings, string? CustomerId = null)
        : this(Subject, CustomerId, BaseDate, Settings) { }

    /// <summary>生年月日（<see cref="Subject"/> から導く便利プロパティ）。</summary>
    public DateOnly BirthDate => Subject.BirthDate;
}
