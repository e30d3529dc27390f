namespace MayaPro.Application.Operations;
/// <summary>家族素材の人数上下限。</summary>
public static class FamilyMatrixLimits
{
    /// <summary>人数の下限。</summary>
    public const int MinMembers = 3;
    /// <summary>人数の上限。</summary>
    public const int MaxMembers = 6;
}
/// <summary>カルテ詳細の備考帳メモの保存契約。</summary>
public interface ICockpitNoteStore
{
    /// <summary>顧客ごとに保存されているメモを時系列で返す。</summary>
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);
    /// <summary>末尾にメモを追記する。</summary>
    void Append(string customerId, CockpitNoteEntry entry);
    /// <summary>指定 ID のメモを上書きする。</summary>
    void Update(string customerId, CockpitNoteEntry entry);
    /// <summary>指定 ID のメモを削除する。</summary>
    void Delete(string customerId, string entryId);
    /// <summary>対象顧客のメモをすべて削除する（顧客削除時に呼ぶ）。</summary>
    void DeleteAll(string customerId);
}
/// <summary>家族素材印刷用 PDF 出力の契約。</summary>
public interface IFamilyMatrixPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request);
}
/// <summary>案内状素材印刷用 PDF 出力の契約。</summary>
public interface IFollowUpLetterPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request);
}
/// <summary>ICS 出力の契約。</summary>
public interface IIcsExporter
{
    /// <summary>予約を ICS ファイルに書き出す。</summary>
    IcsExportResult Export(IcsExportRequest request);
}
/// <summary>講師キット素材 PDF 出力の契約。</summary>
public interface ILecturerKitPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}
/// <summary>メール鑑定 PDF 出力の契約。</summary>
public interface IMailReadingPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}
/// <summary>定形文テンプレートの永続化契約。</summary>
public interface IMailTemplateStore
{
    /// <summary>保存済みテンプレートを取得する（未保存時は既定値で初期化して返す）。</summary>
    MailTemplateSet Load();
    /// <summary>保存する。</summary>
    void Save(MailTemplateSet templates);
}
/// <summary>ツォルキン暦 PDF 出力の契約。</summary>
public interface IMayaCalendarPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    MayaCalendarPdfResult Export(MayaCalendarPdfRequest request);
}
/// <summary>リピーター差分レポート PDF 出力の契約。</summary>
public interface IMayaDiffPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    MayaDiffPdfResult Export(MayaDiffPdfRequest request);
}
/// <summary>月別深読み Expanded PDF 出力の契約。</summary>
public interface IMayaMonthlyDeepReportPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    MayaMonthlyDeepReportPdfResult Export(MayaMonthlyDeepReportPdfRequest request);
}
/// <summary>流派比較レポート PDF 出力の契約。</summary>
public interface IMayaRuleSetPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    MayaRuleSetPdfResult Export(MayaRuleSetPdfRequest request);
}
/// <summary>目的別択日レポート PDF 出力の契約。</summary>
public interface IMayaTakujitsuPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    MayaTakujitsuPdfResult Export(MayaTakujitsuPdfRequest request);
}
/// <summary>年間手帳 PDF 出力の契約。</summary>
public interface IMayaTechoPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    MayaTechoPdfResult Export(MayaTechoPdfRequest request);
}
/// <summary>鑑定準備シート PDF 出力の契約。</summary>
public interface IPrepSheetPdfExporter
{
    /// <summary>PDF を書き出して結果を返す。</summary>
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}
/// <summary>鑑定書PDFの段組み設定の永続化契約。</summary>
public interface IReportLayoutStore
{
    /// <summary>保存済みの段組み設定を取得する（未保存時は既定値で初期化して返す）。</summary>
    ReportLayoutSettings Load();
    /// <summary>保存する。</summary>
    void Save(ReportLayoutSettings settings);
}
/// <summary>SNSカード画像 出力の契約。</summary>
public interface ISnsCardImageExporter
{
    /// <summary>日付ごとに 1 枚を冪等書き出しする。</summary>
    SnsCardExportResult Export(SnsCardExportRequest request);

    /// <summary>連続 7 日分をまとめて冪等書き出しする。</summary>
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
/// <summary>テキスト書き出しの契約。</summary>
public interface ITextReportExporter
{
    /// <summary>TXT / RTF を冪等に書き出して結果を返す。</summary>
    TextReportExportResult Export(TextReportExportRequest request);
}
/// <summary>講師キット PDF の難易度（初心者・中級者）。</summary>
public enum LecturerKitLevel
{
    /// <summary>初心者向け。</summary>
    Beginner = 0,
    /// <summary>中級者向け。</summary>
    Intermediate = 1,
}
/// <summary>プレミアム章鍵の集合。</summary>
public static class MayaPremiumChapters
{
    /// <summary>生命の螺旋章の章鍵。</summary>
    public const string KeyLifeSpiral = "life-spiral";
    /// <summary>全方位読み解き章の章鍵。</summary>
    public const string KeyCompleteGuide = "complete-guide";
    /// <summary>領域読み章の章鍵。</summary>
    public const string KeyDomainReading = "domain-reading";
    /// <summary>スパイラル図の条件付き節分け見出し。</summary>
    public const string GroupSpiralSvg = "スパイラル図";
    /// <summary>スパイラル注記の条件付き節分け見出し。</summary>
    public const string GroupSpiralNote = "スパイラル注記";
    /// <summary>スパイラル関係の条件付き節分け見出し。</summary>
    public const string GroupSpiralRelation = "スパイラル関係";
    /// <summary>紋章ガイド一覧の条件付き節分け見出し。</summary>
    public const string GroupSealIndex = "紋章ガイド一覧";
    /// <summary>紋章ガイド詳細の条件付き節分け見出し。</summary>
    public const string GroupSealDetail = "紋章ガイド詳細";
    /// <summary>紋章ガイド段階の条件付き節分け見出し。</summary>
    public const string GroupSealPhase = "紋章ガイド段階";
    /// <summary>音ガイド一覧の条件付き節分け見出し。</summary>
    public const string GroupToneIndex = "音ガイド一覧";
    /// <summary>音ガイド詳細の条件付き節分け見出し。</summary>
    public const string GroupToneDetail = "音ガイド詳細";
    /// <summary>領域読みの条件付き節分け見出し。</summary>
    public const string GroupDomainReading = "領域読み";
    /// <summary>領域導入の条件付き節分け見出し。</summary>
    public const string GroupDomainIntro = "領域導入";
    /// <summary>非プレミアム時の説明文。</summary>
    public const string PremiumOnlyMessage = "この章はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
}
/// <summary>プレミアム限定デザインテーマの ID と表示名の定数集合。</summary>
public static class MayaPremiumDesignThemeCatalog
{
    /// <summary>琥珀のテーマ ID。</summary>
    public const string KohakuId = "kohaku";
    /// <summary>琥珀の表示名。</summary>
    public const string KohakuDisplayName = "琥珀（プレミアム限定）";
    /// <summary>紫紺のテーマ ID。</summary>
    public const string ShikonId = "shikon";
    /// <summary>紫紺の表示名。</summary>
    public const string ShikonDisplayName = "紫紺（プレミアム限定）";
}
/// <summary>一括出力の種別（年間手帳／リピーター差分／月別深読み）。</summary>
public enum PremiumBatchKind
{
    /// <summary>年間手帳 PDF。</summary>
    Techo = 0,
    /// <summary>リピーター差分レポート PDF。</summary>
    Diff = 1,
    /// <summary>月別深読み Expanded PDF。</summary>
    Monthly = 2,
}
/// <summary>SNSカードの色味テーマ。</summary>
public enum SnsCardColorThemeKind
{
    /// <summary>白。</summary>
    White = 0,
    /// <summary>黒（オブシディアン）。</summary>
    Obsidian = 1,
    /// <summary>生成り。</summary>
    Kinari = 2,
}
/// <summary>SNSカードのサイズ。</summary>
public enum SnsCardSizeKind
{
    /// <summary>1080 × 1080 px の正方形。</summary>
    Square = 0,
    /// <summary>1080 × 1350 px の 4:5 縦長。</summary>
    Portrait = 1,
}
/// <summary>SNSカードの書式。</summary>
public enum SnsCardTemplateKind
{
    /// <summary>今日の一言（マヤ暦KIN）。</summary>
    TodayKin = 1,
    /// <summary>誕生日の紋章。</summary>
    BirthSeal = 2,
    /// <summary>今日のウェーブ。</summary>
    WaveTheme = 3,
}
/// <summary>テキスト書き出しの書式。</summary>
public enum TextReportFormat
{
    /// <summary>TXT（テキスト）。</summary>
    Txt = 0,
    /// <summary>RTF（リッチテキスト）。</summary>
    Rtf = 1,
}
