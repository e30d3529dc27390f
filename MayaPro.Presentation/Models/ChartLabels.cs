/*
 * Converts reading data to Japanese display text and back: gender labels and their parse, date
 * input text, and colour names mapped to a light and a dark colour code. GenderLabel and
 * ParseGender round-trip for 男 and 女, and anything unrecognised ends up as 不明 or Unknown.
 * TryParseDate only parses, so callers pair it with IsInRange to reject dates outside the
 * calculator's accepted span. ColorTint and ColorStrong key on the same four colour names, and
 * each has its own fallback code for any other name.
 */
using System.Globalization;

using FortuneKit.Domain;

using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;

namespace MayaPro.Presentation.Models;

/// <summary>鑑定結果の日本語ラベル化。</summary>
public static class ChartLabels
{
    /// <summary>計算受付範囲の表示文言。</summary>
    public const string DateRangeText = "1900年1月1日〜2100年12月31日";

    /// <summary>性別の表示ラベル。</summary>
    public static string GenderLabel(Gender gender) => gender switch
    {
        Gender.Male => "男",
        Gender.Female => "女",
        _ => "不明",
    };

    /// <summary>ラベルから性別へ変換する。「男性」「女性」も受ける（それ以外は Unknown）。</summary>
    public static Gender ParseGender(string? label) => label switch
    {
        "男" or "男性" => Gender.Male,
        "女" or "女性" => Gender.Female,
        _ => Gender.Unknown,
    };

    /// <summary>入力欄のテキストを西暦年月日として解釈する。スラッシュ区切り・ハイフン区切り・8 桁数字を受け、それ以外は現在のカルチャで解釈する。</summary>
    public static bool TryParseDate(string? text, out DateOnly date)
    {
        // The out value is set first so it is defined on every false return.
        date = default;
        // Null, empty and whitespace-only text fail here, before any parse is tried.
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // Trimming lets text pasted with leading or trailing spaces still match the exact formats.
        var s = text.Trim();
        // Both zero-padded and unpadded month and day are listed for slash and hyphen, so
        // single-digit months and days pass in either form; "yyyyMMdd" takes eight plain digits.
        string[] formats = ["yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d", "yyyyMMdd"];
        // The exact formats use the invariant culture and so behave the same on every machine; the
        // current-culture parse runs only when none of them match.
        return DateOnly.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
            || DateOnly.TryParse(s, CultureInfo.CurrentCulture, out date);
    }

    /// <summary>計算受付範囲（<see cref="KinCalculator.MinDate"/>/<see cref="KinCalculator.MaxDate"/>）に収まるか。</summary>
    public static bool IsInRange(DateOnly date) => date >= KinCalculator.MinDate && date <= KinCalculator.MaxDate;

    /// <summary>性別の入力候補（入力補助の選択肢）。</summary>
    public static IReadOnlyList<string> GenderOptions { get; } = ["男", "女", "不明"];

    /// <summary>色名から淡色のカラーコードへ変換する。</summary>
    public static string ColorTint(string colorName) => colorName switch
    {
        "赤" => "#F4C7BE",
        "白" => "#F2F2F2",
        "青" => "#C6D9F0",
        "黄" => "#F7E7A6",
        _ => "#E4F2E6",
    };

    /// <summary>色名から濃色（文字・枠線向け）のカラーコードへ変換する。</summary>
    public static string ColorStrong(string colorName) => colorName switch
    {
        "赤" => "#B0503A",
        "白" => "#9A9A9A",
        "青" => "#3F70B0",
        "黄" => "#C9A227",
        _ => "#4F7F5B",
    };

    /// <summary>色の系統名。</summary>
    public static string ColorNameOf(Color color) => RationaleLabels.ColorName(color);
}
