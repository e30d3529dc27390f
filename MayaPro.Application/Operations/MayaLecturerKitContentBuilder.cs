/*
 * Builds a teaching worksheet for one birth kin and turns it into a PDF request. Build reads the
 * profile's birth kin, its card labels and its oracle. From these it lays out answer fields,
 * masking each one according to the level. It writes five calculation hints filled with the
 * profile's own numbers and assembles five four-choice questions through MakeQuiz, which trims
 * candidates with PickFour and rotates them by a seed. The resulting LecturerKitWorksheet is then
 * given the same profile and settings in ToPdfRequest to produce the request without an answer
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using FortuneKit.Application.Operations;

namespace MayaPro.Application.Operations;

/// <summary>解説資料（講師キット）に載せる穴埋め欄と、先にめくる式の参照ヒント。</summary>
public sealed record LecturerKitWorksheet(
    IReadOnlyList<LecturerKitFieldDto> Fields,
    IReadOnlyList<LecturerKitHintDto> HintSteps,
    IReadOnlyList<LecturerKitQuizDto> Quiz)
{
    /// <summary>
    /// The primary-constructor parameters initialise these init-only properties, so a with
    /// expression can replace any one list.
    /// </summary>
    public IReadOnlyList<LecturerKitFieldDto> Fields { get; init; } = Fields;
    public IReadOnlyList<LecturerKitHintDto> HintSteps { get; init; } = HintSteps;
    public IReadOnlyList<LecturerKitQuizDto> Quiz { get; init; } = Quiz;
    /// <summary>
    /// Recounted from Fields on every access, so it always matches the current list; with Build's
    /// output it is 1 for Beginner and 10 for Intermediate out of 12 cells.
    /// </summary>
    public int MaskedCellCount => Fields.Count(f => f.IsMasked);
    public int TotalCellCount => Fields.Count;

    /// <summary>講師キットPDF用リクエストを組み立てる（穴あき版）。</summary>
    public LecturerKitPdfRequest ToPdfRequest(string materialLabel, MayaProfile profile, MayaProfileSettings settings,
        LecturerKitLevel level, string outputDirectory,
        PractitionerProfile? practitioner = null, string? designThemeId = null)
    {
        // The leap label comes from the settings passed here, so pass the same settings used for
        // Build or the label may not match the numbers on the sheet.
        string leapLabel = RationaleLabels.LeapModeLabel(settings.LeapMode);
        // The worksheet's three lists go in unchanged; the exporter prints them blanked and then
        // as the answer key.
        return new LecturerKitPdfRequest(materialLabel, profile.Subject.BirthDate, leapLabel,
            level, Fields, HintSteps, Quiz, outputDirectory, Profile: practitioner, IsTrial: false,
            DesignThemeId: designThemeId);
    }
}

/// <summary>両レベルの算定欄と参照ヒント・解く練習を組み立てる。
/// 基礎＝キン番号だけを穴埋めにし、
/// 中級＝構成要素（太陽の紋章・銀河の音・色・ウェイブスペル・城）とガイドのキン・類似・反対・神秘の4オラクルまで穴埋めにする。</summary>
public static class MayaLecturerKitContentBuilder
{
    public static LecturerKitWorksheet Build(MayaProfile profile, MayaProfileSettings settings, LecturerKitLevel level)
    {
        var kit = MayaToolsKit.Default;
        bool intermediate = level == LecturerKitLevel.Intermediate;
        // The profile's kin drives every field, hint and quiz answer except hint 1, which
        // recomputes the strict kin from the date, so the two can differ when the profile used
        // another leap mode.
        var kin = profile.Birth.Primary;
        var card = RationaleLabels.Card(kin, kit.Master);
        var oracle = profile.Oracle;
        var date = profile.Subject.BirthDate;

        // The third argument is the masked flag: date and leap mode are always shown, and the kin
        // number is always blanked.
        var fields = new List<LecturerKitFieldDto>
        {
            new("生年月日", RationaleLabels.DateLabel(date), false),
            new("閏日の方式", RationaleLabels.LeapModeLabel(settings.LeapMode), false),
            // 基礎の算定起点＝キン番号。
            new("キン番号（すべての起点）", card.KinLabel, true),
        };
        // These nine cells are blanked only at Intermediate level and printed as given answers at
        // Beginner level.
        fields.Add(new LecturerKitFieldDto("太陽の紋章", $"{card.SealNo}・{card.SealName}", intermediate));
        fields.Add(new("銀河の音", card.ToneLabel, intermediate));
        fields.Add(new("色", card.ColorName, intermediate));
        fields.Add(new("ウェイブスペル", card.WavespellLabel, intermediate));
        fields.Add(new("城", card.CastleLabel, intermediate));
        fields.Add(new("ガイドのキン", RationaleLabels.KinLabel(oracle.Guide.Number), intermediate));
        fields.Add(new("類似のキン", RationaleLabels.KinLabel(oracle.Analog.Number), intermediate));
        fields.Add(new("反対のキン", RationaleLabels.KinLabel(oracle.Antipode.Number), intermediate));
        fields.Add(new("神秘のキン", RationaleLabels.KinLabel(oracle.Occult.Number), intermediate));

        // ── 参照ヒント（問題を解く前に先に確認する） ──
        int n = KinCalculator.StrictNumber(date);
        // Non-negative remainder of n−34, so the hint can show 34 plus offset wrapping back to n;
        // for n=10, −24 % 260 is −24, +260 gives 236, and 34+236=270 minus 260 gives 10.
        int offset = ((n - 34) % 260 + 260) % 260;
        // Always computed with JpStandard, whatever settings.LeapMode holds, so hint 2 can
        // compare that mode with the strict number n.
        int daily = kit.Engine.DailyKin(date, LeapMode.JpStandard).Primary.Number;
        // Guide step depends only on the tone number and is shown in hint 5 as the number of seals
        // to advance.
        int guideStep = OracleCalculator.GuideOffset(kin.ToneNo);
        var hints = new List<LecturerKitHintDto>
        {
            new("1", "基準日からの日数でキンを求める（厳密方式）",
                $"{RationaleLabels.DateLabel(date)} → 基準日（1987年7月26日＝キン34）から閏日を除いて数えた日数を260で割った余り {offset} → 34＋{offset}（260を超えたら260を引く）＝キン{n}",
                "キンは260日で一巡します。基準日の1987年7月26日をキン34とし、そこから対象日までの日数（2月29日は数えない）を数えて、260で割った余りをキン34に足します。"),
            new("2", "閏日の方式で調整する",
                $"日本標準方式＝キン{daily}／ドリームスペル厳密方式＝キン{n}" + (daily != n ? "（この日は閏日の影響で2方式がずれる）" : "（この日は2方式で同じ）"),
                "日本標準方式では、閏年の2月29日から3月31日までのキンを厳密方式より1つ進めます。それ以外の日付は2方式で同じ値になります。本ソフトは採用した方式を必ず明記し、影響を受ける日付では他方式を併記します。"),
            new("3", "太陽の紋章と銀河の音を求める",
                $"紋章＝（{kin.Number}−1）÷20の余り＋1＝{kin.SealNo}（{card.SealName}）／音＝（{kin.Number}−1）÷13の余り＋1＝{kin.ToneNo}",
                "キン番号から20で割った余りが太陽の紋章（20種）、13で割った余りが銀河の音（13種）です。キン1が紋章1・音1で、以降は紋章が20、音が13のサイクルで巡ります。"),
            new("4", "色・ウェイブスペル・城を求める",
                $"色＝紋章番号{kin.SealNo}を4で割った余り{kin.SealNo % 4}（1赤・2白・3青・0黄）＝{card.ColorName}／波＝（{kin.Number}−1）÷13の商＋1＝第{kin.WavespellNo}／城＝（{kin.Number}−1）÷52の商＋1＝第{kin.CastleNo}",
                "色は紋章番号を4で割った余りで決まります。13日ごとの区切りがウェイブスペル（20の波）、52日ごとの区切りが城（5つ）です。"),
            new("5", "オラクル5点を求める",
                $"反対＝{kin.Number}{(kin.Number <= 130 ? "＋130" : "−130")}＝キン{oracle.Antipode.Number}／神秘＝261−{kin.Number}＝キン{oracle.Occult.Number}／類似＝同じ音で紋章が（19−{kin.SealNo}）の位置＝キン{oracle.Analog.Number}／ガイド＝同じ音で紋章を{guideStep}進めた位置＝キン{oracle.Guide.Number}",
                "出生キンを「運命」とし、ガイド・類似・反対・神秘の4点を加えた5点がオラクルです。反対は130離れたキン、神秘は261から引いたキン、類似は同じ音で紋章の並びを反転した位置、ガイドは音ごとに決まった数だけ紋章を進めた位置にあたります。"),
        };

        // ── 解く練習（4択） ──
        var quiz = new List<LecturerKitQuizDto>
        {
            MakeQuiz("1",
                RationaleLabels.DateLabel(date) + "生まれ（" + RationaleLabels.LeapModeLabel(settings.LeapMode) + "）のキン番号は？",
                Neighbors(kin.Number, 260, 17).Select(x => $"キン{x}").ToList(),
                $"キン{kin.Number}", kin.Number,
                $"基準日からの日数の余りでキンを求め、閏日の方式で調整します。答えはキン{kin.Number}です。"),
            MakeQuiz("2",
                $"キン{kin.Number}の太陽の紋章は？",
                kit.Master.Seals.Select(s => s.Name).ToList(),
                card.SealName, kin.Number,
                $"（{kin.Number}−1）÷20の余り＋1＝{kin.SealNo}番目が{card.SealName}です。"),
            MakeQuiz("3",
                $"キン{kin.Number}の銀河の音の番号は？",
                Enumerable.Range(1, 13).Select(x => $"音{x}").ToList(),
                $"音{kin.ToneNo}", kin.Number + 1,
                $"（{kin.Number}−1）÷13の余り＋1＝{kin.ToneNo}です。"),
            MakeQuiz("4",
                $"キン{kin.Number}の反対のキンは？",
                Neighbors(oracle.Antipode.Number, 260, 19).Select(x => $"キン{x}").ToList(),
                $"キン{oracle.Antipode.Number}", kin.Number + 2,
                $"反対のキンは{(kin.Number <= 130 ? "＋130" : "−130")}の位置にあります。答えはキン{oracle.Antipode.Number}です。"),
            MakeQuiz("5",
                $"キン{kin.Number}の神秘のキンは？",
                Neighbors(oracle.Occult.Number, 260, 23).Select(x => $"キン{x}").ToList(),
                $"キン{oracle.Occult.Number}", kin.Number + 3,
                $"神秘のキンは261−{kin.Number}＝{oracle.Occult.Number}です。"),
        };
        // Fields, hints and quiz are passed in that order to the record's positional parameters.
        return new LecturerKitWorksheet(fields, hints, quiz);
    }

    /// <summary>正解の周辺から「惑わしの選択肢」として別のキン番号を拾う。</summary>
    private static IReadOnlyList<int> Neighbors(int correct, int max, int step)
    {
        // Maps any integer into 1..max; with max 260, 267 becomes 7 and 0 becomes 260.
        int Wrap(int n) => ((n - 1) % max + max) % max + 1;
        // The correct value comes first and the three offsets are distinct multiples of step; for
        // correct 250 and step 17 this gives 250, 7, 216, 41.
        return new[] { correct, Wrap(correct + step), Wrap(correct - step * 2), Wrap(correct + step * 3) };
    }

    /// <summary>4択を組み立て、正解をア〜エのどれかに置く（seedで置き場所をずらす）。</summary>
    private static LecturerKitQuizDto MakeQuiz(string no, string question, IReadOnlyList<string> candidates,
        string correct, int seed, string explanation)
    {
        var pool = candidates.Distinct().ToList();
        // Candidate lists of four or fewer are used whole; larger ones, such as the 20 seal names
        // or 13 tones, are cut down around the correct answer.
        var four = pool.Count <= 4 ? pool : PickFour(pool, correct);
        // Rotating by seed modulo the count moves the answer's slot; Build passes kin, kin+1,
        // kin+2 and kin+3 so that questions on the same sheet land differently.
        int shift = four.Count == 0 ? 0 : seed % four.Count;
        // Left rotation: with four items A B C D and seed 6, shift is 2 and the order becomes C D
        // A B.
        var ordered = four.Skip(shift).Concat(four.Take(shift)).ToList();
        string[] labels = { "ア", "イ", "ウ", "エ" };
        var choices = ordered.Select((t, i) => new LecturerKitQuizChoiceDto(labels[i], t, t == correct)).ToList();
        // Requires correct to be among the candidates; otherwise First throws
        // InvalidOperationException.
        var answer = choices.First(c => c.IsCorrect);
        return new LecturerKitQuizDto(no, question, choices, $"{answer.Label}　{answer.Text}", explanation);
    }

    private static List<string> PickFour(IReadOnlyList<string> candidates, string correct)
    {
        // The correct answer's position anchors a stride-3 walk through the list.
        int idx = candidates.ToList().IndexOf(correct);
        var picked = new List<string> { correct };
        for (int k = 1; picked.Count < 4 && k < candidates.Count; k++)
        {
            // Adding Count keeps the index non-negative; for 20 seals with the answer at index 5
            // this picks indexes 8, 11 and 14.
            picked.Add(candidates[(idx + k * 3 + candidates.Count) % candidates.Count]);
        }
        // Distinct and Take(4) remove repeats from the stride walk, so the list can hold fewer
        // than four items.
        return picked.Distinct().Take(4).ToList();
    }
}

/// <summary>
/// Positional record that bundles the labels and texts for one wave: period, position, relation and
/// library entries, plus day and gap-day counts with the gap dates label.
/// </summary>
public sealed record MayaMonthlyDeepWave(
    string WaveLabel, string SealName, string ColorName, string Keyword, string Nature,
    string PeriodLabel, string PositionLabel,
    int DayCount, int GapDayCount, string GapDatesLabel,
    string RelationLabel, string RelationText,
    string LibraryTitle, string LibraryBody);
