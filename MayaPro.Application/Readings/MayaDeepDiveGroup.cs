namespace MayaPro.Application.Readings;

/// <summary>深掘りセクションの固定グループ。</summary>
public enum MayaDeepDiveGroup
{
    /// <summary>今日のテーマ（ウェーブ・ギゼ年・音）。</summary>
    Theme,
    /// <summary>守護神マヤ暦（守護神・チベル・位相）。</summary>
    Oracle,
    /// <summary>一生の縁（ギゼ年・重心域・ポータル傾向）。</summary>
    LifetimeRelation,
    /// <summary>相性比較（色の関係・音調の関係）。</summary>
    Compat,
    /// <summary>基盤（造化13スパイラル）。</summary>
    Foundation,
    /// <summary>年の読み（年の詳報）。</summary>
    Year,
    /// <summary>月の読み（月の詳報）。</summary>
    Month,
    /// <summary>日の読み（日の詳報）。</summary>
    Day,
    /// <summary>一生の段階（一生の書）。</summary>
    LifetimeStage,
}
