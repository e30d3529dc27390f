/*
 * Holds the fixed string ids used to look up reading texts, either as constants or built from a
 * number, a phase or a relation. The builders only format strings, so a lookup matches only if the
 * text store uses exactly the same spelling. ToneYear and GapYear share the value "year", so they
 * differ only by the kind they are looked up under.
 */
using MayaPro.Core.Domain;

namespace MayaPro.Application.Readings;

/// <summary>
/// 診断文を組み立てる時に使う text の id を、プログラム側の定数で持つ。
/// 文章の中身（text の repository）は差し替え可能でも、id がブレると原因特定できないため。
/// </summary>
public static class MayaTextKeys
{
	// --- kind 固有 ---
	public const string ToneNature = "nature";
	public const string ToneYear = "year";
	public const string GapBirth = "birth";
	public const string GapYear = "year";
	public const string GapDay = "day";
	public const string OracleGuide = "guide";
	public const string OracleAnalog = "analog";
	public const string OracleAntipode = "antipode";
	public const string OracleOccult = "occult";

	// --- ワークシート全アプリ共通の文章 ---
	public const string MonthIntro = "month_intro";
	public const string MonthGap = "month_gap";
	public const string DayIntro = "day_intro";
	public const string DocCycleIntro = "doc_cycle_intro";
	public const string DocClassicNote = "doc_classic_note";
	public const string DocLeapNote = "doc_leap_note";
	public const string DocOutsideRange = "doc_outside_range";
	public const string DocIndexNote = "doc_index_note";
	public const string DocDisclaimer = "doc_disclaimer";

	// --- 相性 ---
	public const string CompatIntro = "compat_intro";

	// =====================
	// id を生成するヘルパ
	// =====================
	public static string YearToneKey(int toneNo) => $"year_tone_{toneNo}";
	/// <summary>
	/// The relation is appended unchanged, so a SealLevelRelation result such as "Guide" gives
	/// "month_rel_Guide", and "None" gives "month_rel_None".
	/// </summary>
	public static string MonthRelationKey(string sealLevelRelation) => "month_rel_" + sealLevelRelation;
	/// <summary>
	/// Every phase other than 起, 承 and 転 maps to day_phase_4. That includes 結, but also unknown
	/// text and null.
	/// </summary>
	public static string DayPhaseKey(string phase) => phase switch
	{
		"起" => "day_phase_1",
		"承" => "day_phase_2",
		"転" => "day_phase_3",
		_ => "day_phase_4",
	};
	/// <summary>
	/// Enum member names are interpolated through ToString, so renaming a member changes its key.
	/// </summary>
	public static string CompatColorKey(ColorRelation r) => $"compat_color_{r}";
	public static string CompatToneKey(ToneRelation r) => $"compat_tone_{r}";
	public static string CompatThemeKey(string theme) => "compat_theme_" + theme;
	public static string CompatLevelKey(string level) => "compat_level_" + level;

	// 関係の日本語ラベルは text（label）から取る。ここだけは日本語を持たない。
	public static string RelationKey(KinRelation r) => r.ToString();
	public static string ColorKey(Color c) => c.ToString();
}
