/*
 * Fixes the chart indices, section group names, headings and field counts that reading reports
 * share, so email reports and studio PDFs keep the same sections in the same order. The constants
 * are plain strings and numbers; the only logic is the deep-dive helpers. Those map a
 * MayaDeepDiveGroup to its heading prefix and join that prefix with the dive's label.
 */
using MayaPro.Application.Readings;
using FortuneKit.Pdf;

namespace MayaPro.Pdf;

/// <summary>メール鑑定書・スタジオ PDF 等を同型・同順序に保つための固定契約。</summary>
public static class MayaPdfContract
{
    /// <summary>チャートの番号（Tzolkin / Oracle / LifeCycle / Compatibility / 合計）。</summary>
    public const int ChartTzolkin = 0;
    /// <summary>
    /// The chart indices are zero-based and consecutive, so ChartCount equals the number of charts
    /// and can serve as an array length.
    /// </summary>
    public const int ChartOracle = 1;
    public const int ChartLifeCycle = 2;
    public const int ChartCompatibility = 3;
    public const int ChartCount = 4;

    public const string GroupOverview = "概要";
    public const string GroupOracle = "オラクル";
    public const string GroupYear = "年運";
    public const string GroupMonth = "月運";
    public const string GroupDay = "日運";
    public const string GroupLifeCycle = "52年周期";
    public const string GroupCompatFacts = "相性";
    public const string GroupCompatRelation = "相性関係";
    public const string GroupCompatScore = "相性スコア";

    /// <summary>52年周期の詳細の区切り（半角縦棒）。</summary>
    public const char LifeCycleSeparator = '|';
    /// <summary>
    /// Eight fields joined by LifeCycleSeparator means a complete life-cycle detail string holds
    /// seven separators.
    /// </summary>
    public const int LifeCycleFieldCount = 8;

    public const string HeadingOverview = "概要の読み";
    public const string HeadingOracle = "オラクルの読み";
    public const string HeadingThemePrefix = "テーマ別：";
    public const string HeadingYear = "年運";
    public const string HeadingMonth = "月運";
    public const string HeadingDay = "日運";
    public const string HeadingLifeCycle = "52年運命周期";
    public const string HeadingClassic = "古典マヤ暦の日付";
    public const string HeadingSummary = "総合所見";
    public const string HeadingNotes = "ご利用にあたって";

    public const string ThemeLifetime = "マヤ暦一生鑑定";
    public const string GroupLifetimeCycle = "一生年回り";
    /// <summary>
    /// The lifetime cycle detail carries nine fields, one more than the 52-year life-cycle detail.
    /// </summary>
    public const int LifetimeFieldCount = 9;
    public const string GroupLifetimeBlock = "一生年齢期";
    public const string GroupLifetimeRelation = "一生関係キン";
    public const string HeadingLifetimeIntro = "一生年回りの前置き";
    public const string HeadingLifetimeBlockPrefix = "年齢期：";
    public const string HeadingLifetimeSummary = "一生鑑定書の結び";

    public const string HeadingCompatTrend = "相性の傾向";
    public const string HeadingCompatSummary = "相性の総合所見";

    // ── 深読みの見出し ──
    public const string HeadingDeepThemePrefix = "紋章の深読み：";
    public const string HeadingDeepOraclePrefix = "オラクルの深読み：";
    public const string HeadingDeepLifetimeRelationPrefix = "関係キンの深読み：";
    public const string HeadingDeepCompatPrefix = "相性の深読み：";
    public const string HeadingDeepFoundationPrefix = "出生キンの深読み：";
    public const string HeadingDeepYearPrefix = "年回りの深読み：";
    public const string HeadingDeepMonthPrefix = "月の波の深読み：";
    public const string HeadingDeepDayPrefix = "日のキンの深読み：";
    public const string HeadingDeepLifetimeStagePrefix = "年齢期の深読み：";

    /// <summary>深読み1件の見出し（prefix + Label）。Groupから引く。</summary>
    public static string DeepHeadingPrefix(MayaDeepDiveGroup group) => group switch
    {
        MayaDeepDiveGroup.Theme => HeadingDeepThemePrefix,
        MayaDeepDiveGroup.Oracle => HeadingDeepOraclePrefix,
        MayaDeepDiveGroup.LifetimeRelation => HeadingDeepLifetimeRelationPrefix,
        MayaDeepDiveGroup.Compat => HeadingDeepCompatPrefix,
        MayaDeepDiveGroup.Foundation => HeadingDeepFoundationPrefix,
        MayaDeepDiveGroup.Year => HeadingDeepYearPrefix,
        MayaDeepDiveGroup.Month => HeadingDeepMonthPrefix,
        MayaDeepDiveGroup.Day => HeadingDeepDayPrefix,
        MayaDeepDiveGroup.LifetimeStage => HeadingDeepLifetimeStagePrefix,
        _ => HeadingDeepThemePrefix,
    };

    /// <summary>
    /// For example, a dive in the Year group labelled X gets the heading 年回りの深読み：X. Group values
    /// with no explicit arm fall back to the theme prefix, so every dive still receives a heading.
    /// </summary>
    public static string DeepHeading(MayaDeepDive deepDive) => DeepHeadingPrefix(deepDive.Group) + deepDive.Label;
}
