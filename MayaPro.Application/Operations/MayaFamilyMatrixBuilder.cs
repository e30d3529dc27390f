/*
 * Builds the family compatibility view from a list of members. BuildPairs pairs each member with
 * every later member once, takes scores and a relation from the engine, and looks up the
 * relation's label and text. BuildTimeline gives each member a row of twelve consecutive years,
 * each with an age, that year's kin and its short relation to the birth kin. Both use
 * MayaToolsKit.Default and keep no state, so they can be called in any order. GradeSymbol maps an
 * overall score to its symbol.
 */
using MayaPro.Application.Readings;
using MayaPro.Core;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using System.Collections.Generic;
using MayaPro.Text;

namespace MayaPro.Application.Operations;

/// <summary>メンバー間の関係（上三角のみ保持）。</summary>
/// <param name="IndexA">メンバーA番号。</param>
/// <param name="IndexB">メンバーB番号（&gt;IndexA）。</param>
/// <param name="NameA">表示名A。</param>
/// <param name="NameB">表示名B。</param>
/// <param name="CardA">誕生キンのカード（メンバーA）。</param>
/// <param name="CardB">誕生キンのカード（メンバーB）。</param>
/// <param name="RelationLabel">関係ラベル。</param>
/// <param name="RelationText">関係タイプの本文。</param>
/// <param name="ColorRelationLabel">色の関係ラベル。</param>
/// <param name="ToneRelationLabel">音の関係ラベル。</param>
/// <param name="Overall">総合。</param>
/// <param name="Family">家族。</param>
/// <param name="Love">恋愛。</param>
/// <param name="Friendship">友人。</param>
public sealed record MayaFamilyPair(
    int IndexA,
    int IndexB,
    string NameA,
    string NameB,
    MayaKinCard CardA,
    MayaKinCard CardB,
    string RelationLabel,
    string RelationText,
    string ColorRelationLabel,
    string ToneRelationLabel,
    int Overall,
    int Family,
    int Love,
    int Friendship);

/// <summary>家族メンバーの年ごとの行（12年分・昇順）。</summary>
/// <param name="Name">メンバー表示名。</param>
/// <param name="Cells">年の昇順のセル。</param>
public sealed record MayaFamilyTimelineRow(
    string Name,
    IReadOnlyList<MayaFamilyTimelineCell> Cells);

/// <summary>家族の年ごとの行列の1セル。</summary>
/// <param name="Year">年。</param>
/// <param name="Age">その人の年齢（年の差。0〜104の範囲外は null）。</param>
/// <param name="KinNumber">その年のキン番号 1〜260。</param>
/// <param name="IsGap">その年のキンが黒キンか。</param>
/// <param name="RelationShort">本人の誕生キンから見たその年のキンの短い関係語。</param>
public sealed record MayaFamilyTimelineCell(
    int Year,
    int? Age,
    int? KinNumber,
    bool IsGap,
    string RelationShort);

/// <summary>家族行列タブ本文の構築（メンバー間の相性・年ごとのキン）。</summary>
public static class MayaFamilyMatrixBuilder {
	/// <summary>タイムラインの表示年数。</summary>
	public const int TimelineYears = 12;

	/// <summary>総合スコアの記号（話法固定: 80+◎ / 65+○ / 50+△ / それ未満▲）。</summary>
	public static string GradeSymbol(int total) {
		// Thresholds are tested from highest to lowest and the first match wins, so 79 fails 80
		// but passes 65 and gives ○, while any negative score gives ▲.
		if (total >= 80) return "◎";
		if (total >= 65) return "○";
		if (total >= 50) return "△";
		return "▲";
	}

	/// <summary>上三角ペア一覧を生成する（メンバー順固定）。</summary>
	public static IReadOnlyList<MayaFamilyPair> BuildPairs(
	    IReadOnlyList<FamilyMatrixMember> members) {
		MayaToolsKit tools = MayaToolsKit.Default;
		List<MayaFamilyPair> pairs = new();
		for (int index = 0; index < members.Count; index++) {
			// Starting at index + 1 skips self-pairs and mirrored duplicates, so IndexA is always
			// less than IndexB: 4 members give 6 pairs, and fewer than 2 members give an empty
			// list.
			for (int other = index + 1; other < members.Count; other++) {
				MayaCompatibility comp = tools.Engine.BuildCompatibility(
				    members[index].Profile, members[other].Profile);
				// When no relation entry is found, the label falls back to "関係" and the text to an
				// empty string.
				MayaPro.Text.Models.RelationEntry rel = tools.Text.FindRelation(
				    MayaTextKeys.RelationKey(comp.Relation));
				pairs.Add(new MayaFamilyPair(
					index,
					other,
					members[index].DisplayName,
					members[other].DisplayName,
					RationaleLabels.Card(members[index].Profile.Birth.Primary, tools.Master),
					RationaleLabels.Card(members[other].Profile.Birth.Primary, tools.Master),
					rel?.Label ?? "関係",
					rel?.Text ?? "",
					RationaleLabels.ColorRelationLabel(comp.ColorRelation),
					RationaleLabels.ToneRelationLabel(comp.ToneRelation),
					comp.Scores.Overall,
					comp.Scores.Family,
					comp.Scores.Love,
					comp.Scores.Friendship));
			}
		}
		// Pairs come out ordered by first index, then second, such as (0,1), (0,2), (1,2).
		return pairs;
	}

	/// <summary>家族の年ごとの行列（人＝行に対し年＝12列・昇順）を構築する。</summary>
	public static IReadOnlyList<MayaFamilyTimelineRow> BuildTimeline(
	    IReadOnlyList<FamilyMatrixMember> members,
	    MayaProfileSettings settings,
	    int fromYear) {
		MayaToolsKit tools = MayaToolsKit.Default;
		List<MayaFamilyTimelineRow> rows = new();
		foreach (FamilyMatrixMember member in members) {
			List<MayaFamilyTimelineCell> cells = new();
			for (int offset = 0; offset < TimelineYears; offset++) {
				int year = fromYear + offset;
				// Age is a plain difference of calendar years and ignores the birthday, so a
				// member born in year Y has age 5 in the Y+5 cell.
				int age = year - member.Profile.Subject.BirthDate.Year;
				// Out-of-range years still add a cell, with no age or kin, IsGap false and empty
				// relation text, so every row keeps exactly 12 cells aligned by year.
				if (age < 0 || age > MayaLifetimeComposer.MaxAge) {
					cells.Add(new MayaFamilyTimelineCell(year, null, null, false, ""));
					continue;
				}
				Kin kin = tools.YearKinAt(member.Profile, settings, age);
				Kin subjectBirth = member.Profile.Birth.Primary;
				var rel =
				    tools.Resolver.Relation(subjectBirth, kin);
				cells.Add(new MayaFamilyTimelineCell(
					year,
					age,
					kin.Number,
					kin.IsGap,
					RationaleLabels.ShortRelationLabel(rel)));
			}
			rows.Add(new MayaFamilyTimelineRow(member.DisplayName, cells));
		}
		return rows;
	}
}
