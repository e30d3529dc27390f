/*
 * The built-in rule sets. JP_STANDARD and DREAMSPELL_STRICT differ only in how the leap window is
 * counted; USER_DEFINED carries the leap and Feb-29 choices the user saved.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

namespace MayaPro.Rulesets;

/// <summary>流派（計算規則）のプリセット。</summary>
public static class MayaProfilePresets
{
    /// <summary>日本標準方式（閏日を数える）。</summary>
    public static MayaProfileSettings JpStandard { get; } = new(
        "JP_STANDARD", "1.0", "日本標準方式（閏日を数える）", MayaSystem.Dreamspell, LeapMode.JpStandard, Feb29Policy.Feb28);

    /// <summary>ドリームスペル厳密方式（閏日を数えない）。</summary>
    public static MayaProfileSettings DreamspellStrict { get; } = new(
        "DREAMSPELL_STRICT", "1.0", "ドリームスペル厳密方式（閏日を数えない）", MayaSystem.Dreamspell, LeapMode.DreamspellStrict, Feb29Policy.Feb28);

    /// <summary>既定の流派（日本標準方式）。</summary>
    public static MayaProfileSettings Default => JpStandard;

    /// <summary>ユーザー定義の流派。</summary>
    public static MayaProfileSettings UserDefined(LeapMode leapMode, Feb29Policy feb29Policy)
        => new("USER_DEFINED", "1.0", "ユーザー定義", MayaSystem.Dreamspell, leapMode, feb29Policy);

    /// <summary>ID から流派を探す（不明な ID は null）。</summary>
    public static MayaProfileSettings? FindById(string? id) => id switch
    {
        "JP_STANDARD" => JpStandard,
        "DREAMSPELL_STRICT" => DreamspellStrict,
        _ => null,
    };
}
