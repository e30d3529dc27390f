using System.Collections.Generic;

namespace MayaPro.Application.Operations;

/// <summary>
/// 並べ替え・表示設定の UI が表示名・説明を引くための章目録の1項目。
/// </summary>
public sealed record ReportChapterInfo(
    /// <summary>章ごとの安定した意味キー。</summary>
    string Key,
    /// <summary>表示名。</summary>
    string DisplayName,
    /// <summary>表示名の右に置く短い説明。</summary>
    string Description);

/// <summary>
/// 章構成の目録。並びは既定の出力順。
/// </summary>
public static class ReportLayoutCatalog
{
    /// <summary>全章を出す既定の章構成（カスタム章は未入力）を作る。</summary>
    public static ReportLayoutSettings CreateDefault()
        => new(
            StandardChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
            LifetimeChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
            "",
            "");

    /// <summary>標準鑑定の章目録。</summary>
    public static IReadOnlyList<ReportChapterInfo> StandardChapters { get; } =
    [
        new("overview-table", "出生キンの概要", "紋章・音・色・波・城・黒キンと採用した閏日方式"),
        new("overview-reading", "概要の読み", "紋章と音が示す基本の性質"),
        new("tzolkin-board", "ツォルキン盤", "260日の暦の中での位置"),
        new("oracle", "オラクル5点", "運命・ガイド・類似・反対・神秘の5つのキン"),
        new("oracle-reading", "オラクルの読み", "5つのキンの関係から見る力の使い方"),
        new("themes", "テーマ別の鑑定", "総合・恋愛・結婚・仕事・対人・金運・健康"),
        new("year-table", "年運", "誕生日から次の誕生日までの1年"),
        new("year-reading", "年運の読み", "年回りのキンと音の流れ"),
        new("month-table", "月運", "基準日からの月ごとの波"),
        new("month-reading", "月運の読み", "月ごとの波の見方"),
        new("day-table", "日運", "基準日の月の日めくり"),
        new("day-reading", "日運の読み", "基準日の過ごし方と古典マヤ暦の日付"),
        new("life-spiral", "人生スパイラル", "52年を円環に、2周（0〜104歳）を同心円で描いた図と、黒キンの年・関係キンの巡り"),
        new("complete-guide", "完全ガイド", "20紋章の一覧とオラクル5点の紋章、13音の一覧と出生音・年回り音"),
        new("domain-reading", "領域リーディング", "オラクル5点×総合・恋愛・仕事・金運・健康")
    ];

    /// <summary>ライフタイムの章目録。</summary>
    public static IReadOnlyList<ReportChapterInfo> LifetimeChapters { get; } =
    [
        new("birth-overview", "出生キン総論", "出生キンの紋章・音・色・波・城・黒キンと、閏日2方式の併記"),
        new("tzolkin-board", "ツォルキン盤", "260日の暦の中での出生キンの位置"),
        new("oracle", "オラクル5点", "運命・ガイド・類似・反対・神秘の5つのキンと読み方"),
        new("life-table", "年回りキン表（0〜104歳）", "52年を2周する、各年の年回りキンと出生キンとの関係"),
        new("life-spiral", "人生スパイラル", "52年を円環に、2周（0〜104歳）を同心円で描いた図と、黒キンの年・関係キンの巡り"),
        new("age-blocks", "年齢期ブロック（全8期）", "13年ごとの区切りで読む、各年のキン・音の段階・関係キンの巡り"),
        new("relations", "関係キンとの付き合い方", "ガイド・類似・反対・神秘のキンが年回りに巡る年齢と読み方"),
        new("complete-guide", "完全ガイド", "20紋章の一覧とオラクル5点の紋章、13音の一覧と出生音・年回り音"),
        new("domain-reading", "領域リーディング", "オラクル5点×総合・恋愛・仕事・金運・健康"),
        new("current-year", "いまの年運", "基準日を含む1年の年回りキンと音の流れ")
    ];
}
