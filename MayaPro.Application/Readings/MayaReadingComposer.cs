/*
 * Assembles a Tzolkin reading document from a request holding the subject, profile settings, birth
 * date and base date, using only engine calculations, master tables and dictionary lookups.
 * Compose validates the base date, builds the profile once and derives the age and base-day kin,
 * then passes them to one builder per section. Each builder reads the same profile and master, and
 * turns missing dictionary entries into empty text. Deep dives are added from the finished
 * sections. The plain-text summary is generated last from the assembled document, and a separate
 * static method yields a one-line topic from its overview.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Core.Services;
using MayaPro.Text;
using MayaPro.Text.Models;

namespace MayaPro.Application.Readings;

/// <summary>
/// マヤ暦（ツォルキン）の拡充鑑定文書を、構造マスタ（固定データ）と入力だけから導出して組み立てる。
///
/// 設計方針:
///  - <b>額枠は固定データが主役</b>: 出生キン・紋章/音/城/黒キン・ウェイブスペル・オラクル役割・ツォルキン年回り・マヤ歴換算・
///    関係表示・留意事項はすべてコードが計算した事実。
///  - <b>解釈文は辞書キー参照</b>: 文面は <c>MayaTextRepository</c> から参照する。
///    辞書から引けないキーは <c>string.Empty</c>（プレースホルダーは入れない）。AI に生成させない（非目的）。
///  - <b>生年月日の範囲外でも落とさない</b>: 日付依存の計算は <c>MayaEngine</c>/<c>Profile</c> 側で <c>Result</c> 化されており、
///    本クラスもそれを前提に「IsOutsideLookupRange」等の所見のみを辞書から付ける。
///  - ViewModel/UI に依存しない静的な組み立て（同一入力→同一文書）。
///  - 出生キンの原理的由来（紋章×音の通り番号・全周期数学的対応）は文書に置かない（根拠資料不明のため）。
/// </summary>
public sealed class MayaReadingComposer : IMayaReadingComposer
{
    /// <summary>製品側の固定文言。</summary>
    private const string ProductBrand = "マヤ暦（ツォルキン）";

    /// <summary>
    /// Collaborators set once by the constructor and shared by every builder. The master's seal,
    /// tone and castle lists are indexed with 1-based numbers minus one throughout, so a seal
    /// number of 1 reads element 0.
    /// </summary>
    private readonly IMayaEngine _engine;
    private readonly IRelationResolver _relation;
    private readonly IClassicMayaConverter _classic;
    private readonly IMayaMasterProvider _master;
    private readonly MayaTextRepository _text;

    /// <summary>
    /// Stores the five collaborators as given; Compose and all private builders depend on them, so
    /// each must be a usable instance before Compose is called.
    /// </summary>
    public MayaReadingComposer(
        IMayaEngine engine,
        IRelationResolver relation,
        IClassicMayaConverter classic,
        IMayaMasterProvider master,
        MayaTextRepository text)
    {
        _engine = engine;
        _relation = relation;
        _classic = classic;
        _master = master;
        _text = text;
    }

    /// <summary>組み込みマスタと既定辞書で初期化する。</summary>
    public static MayaReadingComposer CreateDefault() => new(
        new MayaEngine(),
        new RelationResolver(),
        new ClassicMayaConverter(),
        MayaMasterProvider.Default,
        MayaTextRepository.Default);

    /// <inheritdoc />
    public MayaReadingDocument Compose(MayaReadingRequest request)
    {
        // The request is checked before Profile and BaseDate are read from it, so a null request
        // fails here rather than with a null dereference further down.
        ArgumentNullException.ThrowIfNull(request);
        var settings = request.Profile;
        var baseDate = request.BaseDate;

        // Only the base date is range-checked, and this happens before any engine call. A birth
        // date outside the lookup range is not rejected; it surfaces later through the profile's
        // IsOutsideLookupRange flag and the matching note.
        if (baseDate < KinCalculator.MinDate || baseDate > KinCalculator.MaxDate)
            throw new ArgumentOutOfRangeException(nameof(request), baseDate,
                "基準日の受け付け範囲は 1900-01-01〜2100-12-31 です。");

        // The profile is built once, and every section below reads its birth kin, seal, tone,
        // oracle and life-cycle rows, so it must exist before any builder runs.
        var profile = _engine.BuildProfile(new MayaProfileRequest(request.Subject, settings));
        var mode = settings.LeapMode;
        // Age on the base date follows the Feb29Policy: for a birth on 2000-02-29 and a base date
        // of 2023-02-28, Mar01 puts the 2023 birthday on 03-01, so the age is 22; the other
        // policy uses 02-28, giving 23.
        var age = AgeOn(request.BirthDate, baseDate, settings.Feb29Policy);

        var subject = new MayaSubject(
            DisplayName: request.Subject.DisplayName,
            CustomerId: request.CustomerId,
            BirthDate: request.BirthDate,
            BaseDate: baseDate,
            ProfileId: settings.RulesetId,
            Gender: request.Subject.Gender);

        // The base day's kin is resolved once and reused for BaseDayKin, the day section and the
        // period deep dives, so all three show the same kin and the same alternate.
        var dayKin = _engine.DailyKin(baseDate, mode);

        // 固定表示の取り落としが無いこと
        var overview = BuildOverview(profile, settings, age);
        var oracle = BuildOracle(profile);
        var themes = BuildThemes(profile);
        var yearFortune = BuildYearFortune(profile, settings, age);
        var monthFortune = BuildMonthFortune(profile, baseDate, mode);
        var dayFortune = BuildDayFortune(profile, baseDate, mode, dayKin);
        var lifeCycle = BuildLifeCycle(profile, age);
        var classic = BuildClassic(request.BirthDate, baseDate);
        var notes = BuildNotes(profile);

        // The document is first built with an empty AiSummary, because BuildAiSummary reads
        // sections of a finished document. The deep dives take the wavespell number of the first
        // month row, or 0 when no month rows exist.
        var doc = new MayaReadingDocument
        {
            Subject = subject,
            Profile = profile,
            BaseDayKin = dayKin.Primary,
            Overview = overview,
            Oracle = oracle,
            Themes = themes,
            YearFortune = yearFortune,
            MonthFortune = monthFortune,
            DayFortune = dayFortune,
            LifeCycle = lifeCycle,
            Classic = classic,
            Notes = notes,
            DeepDives =
            [
                .. MayaDeepDives.ForReading(profile, _master),
                .. MayaDeepDives.ForPeriods(profile, _relation, age, YearKinOf(profile, age),
                    monthFortune.Months.FirstOrDefault()?.MainWavespellNo ?? 0, dayKin.Primary),
            ],
            AiSummary = string.Empty,
        };
        // A copy of the document is returned with the summary filled in; the first instance only
        // serves as input to BuildAiSummary.
        return doc with
        {
            AiSummary = BuildAiSummary(doc),
        };
    }
    // その1年の人生周期キン（深掘りの年回りキン・オラクル「年回りとの関係」用）
    private static Kin YearKinOf(MayaProfile p, int age) => p.LifeCycle[age <= 52 ? age : age % 52].Kin;

    // --- 総合サマリー -------------------------------------------------
    private MayaOverviewSection BuildOverview(MayaProfile p, MayaProfileSettings s, int age)
    {
        // The wave theme seal is the seal whose number matches the wavespell's SealNo, read from
        // the master rather than from the birth kin.
        var birth = p.Birth.Primary;
        var seal = p.Seal;
        var tone = p.Tone;
        var waveThemeSeal = _master.Seals[p.Wavespell.SealNo - 1];
        var alt = p.Birth.Alternate;

        // GapText stays null when the birth kin is not a gap kin, so consumers can tell an absent
        // gap note from a dictionary miss, which becomes an empty string through Txt.
        string? gap = birth.IsGap ? _text.FindGap(MayaTextKeys.GapBirth) : null;

        return new MayaOverviewSection
        {
            Birth = RationaleLabels.Card(birth, _master),
            Age = age,
            SealKeyword = seal.Keyword,
            SealNature = seal.Nature,
            SealPerson = seal.Person,
            SealStrength = seal.Strength,
            SealCaution = seal.Caution,
            ToneKeyword = tone.Keyword,
            TonePhaseLabel = RationaleLabels.PhaseLabel(tone.Phase),
            WavePositionLabel = $"波の{tone.No}日目（{tone.Phase}）",
            WaveThemeSealName = waveThemeSeal.Name,
            ToneNatureText = Txt(_text.FindTone(tone.No, MayaTextKeys.ToneNature)),
            ColorText = Txt(_text.FindColor(MayaTextKeys.ColorKey(birth.Color))?.Text),
            WavespellText = Txt(_text.FindWavespell(p.Wavespell.No)),
            CastleText = Txt(_text.FindCastle(p.Castle.No)),
            GapText = gap,
            RulesetDisplayName = s.DisplayName,
            RulesetVersion = s.Version,
            LeapModeLabel = RationaleLabels.LeapModeLabel(s.LeapMode),
            MasterNote = "ツォルキン構造マスタ（太陽の紋章20・銀河の音13・城5・ウェイブスペル20・黒キン52）と、日本標準早見表（1910〜2065年）との照合",
            IsLeapAffected = p.Birth.IsLeapAffected,
            AlternateModeLabel = alt == null ? null : RationaleLabels.LeapModeLabel(RationaleLabels.OtherLeapMode(s.LeapMode)),
            AlternateBirth = alt == null ? null : RationaleLabels.Card(alt, _master),
            IsOutsideLookupRange = p.Birth.IsOutsideLookupRange,
        };
    }

    // --- オラクル -----------------------------------------------------
    private MayaOracleSection BuildOracle(MayaProfile p)
    {
        // Unlike the other four roles, the destiny reading is not taken from the dictionary but
        // built from the seal's name, nature and person text.
        var o = p.Oracle;
        var seal = p.Seal;

        // 運命（出生キン）の本体文は、紋章の持ち味から組む。
        var destinyReading =
            $"{seal.Name}の「{seal.Nature}」があなたの中心にあります。{seal.Person}傾向があります。";

        // The five points keep a fixed order, which BuildAiSummary prints as is. Only the antipode
        // and occult roles carry an alias label; the others pass null.
        return new MayaOracleSection
        {
            IntroText = Txt(_text.FindGlossaryTerm("オラクル")?.Meaning),
            Points = new[]
            {
                OraclePoint(o.Destiny, "運命", null, destinyReading),
                OraclePoint(o.Guide, "ガイド", null, Txt(_text.FindOracle(MayaTextKeys.OracleGuide))),
                OraclePoint(o.Analog, "類似", null, Txt(_text.FindOracle(MayaTextKeys.OracleAnalog))),
                OraclePoint(o.Antipode, "反対", "絶対反対", Txt(_text.FindOracle(MayaTextKeys.OracleAntipode))),
                OraclePoint(o.Occult, "神秘", "鏡の向こう", Txt(_text.FindOracle(MayaTextKeys.OracleOccult))),
            },
        };
    }

    // --- テーマ別（出生キンの紋章固定のテーマ）-----------------------
    private IReadOnlyList<MayaThemeSection> BuildThemes(MayaProfile p)
        => MayaThemes.All.Select(theme => new MayaThemeSection
        {
            ThemeKey = theme,
            ThemeLabel = MayaThemes.Label(theme),
            SealName = p.Seal.Name,
            Text = Txt(_text.FindSealTheme(p.Seal.No, theme)),
        }).ToList();

    // --- 今年 -----------------------------------
    // 編年: 年回りキンは人生周期（52年周期）から決定論的に引く。日付逆算はしない。
    private MayaYearFortuneSection BuildYearFortune(MayaProfile p, MayaProfileSettings s, int age)
    {
        // The life-cycle row for this year is chosen by age: up to 52 the age itself is the index,
        // and above 52 age modulo 52 is used, so age 53 reads row 1, age 60 reads row 8 and age
        // 104 reads row 0.
        var birthDate = p.Subject.BirthDate;
        var cycleIdx = age <= 52 ? age : age % 52;
        var cycle = p.LifeCycle[cycleIdx];
        // The period runs from the birthday reached at this age to the day before the next one:
        // for a birth on 1990-05-10 at age 35 it runs from 2025-05-10 to 2026-05-09. Feb 29 births
        // shift with the same policy that AgeOn uses.
        var periodStart = BirthdayIn(birthDate, birthDate.Year + age, s.Feb29Policy);
        var periodEnd = BirthdayIn(birthDate, birthDate.Year + age + 1, s.Feb29Policy).AddDays(-1);

        // The relation between birth kin and year kin picks the dictionary entry. When no entry is
        // found, the label falls back to a fixed word and the text becomes empty.
        var relation = _relation.Relation(p.Birth.Primary, cycle.Kin);
        var rel = _text.FindRelation(MayaTextKeys.RelationKey(relation));
        // The year's tone is looked up from the year kin's tone number and drives the headline,
        // the phase label and the tone text.
        var yearTone = _master.Tones[cycle.Kin.ToneNo - 1];

        return new MayaYearFortuneSection
        {
            Age = age,
            PeriodLabel = $"{RationaleLabels.DateLabel(periodStart)}〜{RationaleLabels.DateLabel(periodEnd)}",
            PeriodStart = periodStart,
            PeriodEnd = periodEnd,
            YearCard = RationaleLabels.Card(cycle.Kin, _master),
            RelationLabel = rel?.Label ?? "関係",
            RelationText = Txt(rel?.Text),
            Headline = Txt(_text.FindFortune(MayaTextKeys.YearToneKey(yearTone.No))),
            PhaseLabel = RationaleLabels.PhaseLabel(yearTone.Phase),
            ToneYearText = Txt(_text.FindTone(yearTone.No, MayaTextKeys.ToneYear)),
            GapText = cycle.IsGap ? _text.FindGap(MayaTextKeys.GapYear) : null,
            CycleNote = age > 52 ? "年回りキンは52年周期で巡るため、53歳以降は52年前と同じ並びで読んでいます。" : null,
            IndexNote = Txt(_text.FindFortune(MayaTextKeys.DocIndexNote)),
        };
    }

    // --- 今月 -----------------------------------------
    // 毎月1日起点で、その月に掛かるウェイブスペルから決定論的に組む。月またぎ（期間途中の遷移）をそのまま出す。
    private MayaMonthFortuneSection BuildMonthFortune(MayaProfile p, DateOnly baseDate, LeapMode mode)
    {
        // Up to twelve rows, starting at the first day of the base month; for a base date of
        // 2100-06-15 the loop stops after December 2100, giving seven rows. A month whose wave
        // list is empty gets no row at all.
        var rows = new List<MayaMonthRow>();
        for (var i = 0; i < 12; i++)
        {
            var cal = new DateOnly(baseDate.Year, baseDate.Month, 1).AddMonths(i);
            if (cal > KinCalculator.MaxDate) break;
            var waves = _engine.MonthlyWaves(cal.Year, cal.Month, mode);
            if (waves.Count == 0) continue;

            // 月の旗（紋章レベルの相性に使う主役のウェイブ）＝ 日数が最大、同日数なら月内で早いもの
            var main = waves.OrderByDescending(w => w.DayCount).ThenBy(w => w.From).First();
            var mainSeal = _master.Seals[main.SealNo - 1];
            // A single seal-level relation key, computed from the oracle and the main wave's seal,
            // selects both the relation label and the month text, so the two always agree.
            var levelKey = RationaleLabels.SealLevelRelation(p.Oracle, main.SealNo);
            // Gap days are summed over every wave touching the month, and the gap note appears
            // only when the total is above zero.
            var gapTotal = waves.Sum(w => w.GapDayCount);

            rows.Add(new MayaMonthRow
            {
                Year = cal.Year,
                Month = cal.Month,
                MonthLabel = $"{cal.Year}年{cal.Month}月",
                MainWavespellNo = main.WavespellNo,
                MainWaveLabel = RationaleLabels.WavespellLabel(main.WavespellNo, _master),
                MainSealName = mainSeal.Name,
                MainColorName = RationaleLabels.ColorName(mainSeal.Color),
                RelationLabel = RationaleLabels.SealLevelRelationLabel(levelKey, _text),
                Text = Txt(_text.FindFortune(MayaTextKeys.MonthRelationKey(levelKey))),
                GapDayCount = gapTotal,
                GapNote = gapTotal > 0 ? Txt(_text.FindFortune(MayaTextKeys.MonthGap)) : null,
                Waves = waves.Select(w =>
                {
                    // Each wave is turned into a row with its own seal and colour and a month/day
                    // period, so a wavespell that crosses the month boundary shows dates from both
                    // months.
                    var ws = _master.Seals[w.SealNo - 1];
                    return new MayaMonthWaveRow
                    {
                        WaveLabel = RationaleLabels.WavespellLabel(w.WavespellNo, _master),
                        SealName = ws.Name,
                        ColorName = RationaleLabels.ColorName(ws.Color),
                        PeriodLabel =
                            $"{w.From.Month}月{w.From.Day}日〜{w.To.Month}月{w.To.Day}日",
                        DayCount = w.DayCount,
                        GapDayCount = w.GapDayCount,
                    };
                }).ToList(),
            });
        }
        // Rows keep calendar order from the base month onward, and skipped months leave no
        // placeholder row.
        return new MayaMonthFortuneSection
        {
            IntroText = Txt(_text.FindFortune(MayaTextKeys.MonthIntro)),
            Months = rows,
        };
    }

    // --- 今日（基準日）-----------------------------------------
    private MayaDayFortuneSection BuildDayFortune(
        MayaProfile p, DateOnly baseDate, LeapMode mode, KinResolution dayRes)
    {
        // The base day's relation and tone come from the resolution that Compose passed in, not
        // from a second engine call.
        var birthKin = p.Birth.Primary;
        var dayKin = dayRes.Primary;
        var relation = _relation.Relation(birthKin, dayKin);
        var rel = _text.FindRelation(MayaTextKeys.RelationKey(relation));
        var tone = _master.Tones[dayKin.ToneNo - 1];

        // 同月の各日のキン（今月のカレンダー＝UIの月カレンダーをそのまま表で持つ）
        var daysInMonth = DateTime.DaysInMonth(baseDate.Year, baseDate.Month);
        // The calendar covers every day of the base month, not just the base day. It calls
        // DailyKin once per day, keeps only the primary kin and marks the base date with
        // IsBaseDate.
        var calendar = new List<MayaDayCalendarRow>();
        for (var d = 1; d <= daysInMonth; d++)
        {
            var date = new DateOnly(baseDate.Year, baseDate.Month, d);
            var k = _engine.DailyKin(date, mode).Primary;
            var seal = _master.Seals[k.SealNo - 1];
            calendar.Add(new MayaDayCalendarRow
            {
                Date = date,
                DateLabel = $"{date.Month}月{date.Day}日",
                KinLabel = RationaleLabels.KinLabel(k.Number),
                SealName = seal.Name,
                ToneLabel = RationaleLabels.ToneLabel(k.ToneNo, _master.Tones[k.ToneNo - 1].Name),
                RelationLabel = RationaleLabels.ShortRelationLabel(_relation.Relation(birthKin, k)),
                IsGap = k.IsGap,
                IsBaseDate = date == baseDate,
            });
        }

        // An alternate day card is shown only when the day resolution carries an alternate kin;
        // otherwise it stays null.
        return new MayaDayFortuneSection
        {
            Date = baseDate,
            DateLabel = RationaleLabels.DateLabel(baseDate),
            IntroText = Txt(_text.FindFortune(MayaTextKeys.DayIntro)),
            DayCard = RationaleLabels.Card(dayKin, _master),
            AlternateDayCard = dayRes.Alternate == null ? null : RationaleLabels.Card(dayRes.Alternate, _master),
            RelationLabel = rel?.Label ?? "関係",
            RelationText = Txt(rel?.Text),
            PhaseLabel = RationaleLabels.PhaseLabel(tone.Phase),
            PhaseText = Txt(_text.FindFortune(MayaTextKeys.DayPhaseKey(tone.Phase))),
            GapText = dayKin.IsGap ? _text.FindGap(MayaTextKeys.GapDay) : null,
            MonthCalendar = calendar,
        };
    }

    // --- 人生周期（今年に＊＝現在年齢）------------------------
    private MayaLifeCycleSection BuildLifeCycle(MayaProfile p, int age)
    {
        // The same age-to-index rule as the year section marks the current row by comparing each
        // row's Age with the index, so at age 60 the row with Age 8 is flagged.
        var currentIdx = age <= 52 ? age : age % 52;
        // One output row is produced per profile life-cycle entry, in profile order, each resolved
        // against the master and related to the birth kin.
        var rows = p.LifeCycle.Select(yk =>
        {
            var seal = _master.Seals[yk.Kin.SealNo - 1];
            var tone = _master.Tones[yk.Kin.ToneNo - 1];
            var castle = _master.Castles[yk.Kin.CastleNo - 1];
            var rel = _relation.Relation(p.Birth.Primary, yk.Kin);
            return new MayaLifeCycleRow
            {
                Age = yk.Age,
                Year = yk.Year,
                KinNumber = yk.Kin.Number,
                KinLabel = RationaleLabels.KinLabel(yk.Kin.Number),
                SealName = seal.Name,
                ToneNo = tone.No,
                ToneLabel = RationaleLabels.ToneLabel(tone.No, tone.Name),
                CastleNo = castle.No,
                CastleLabel = RationaleLabels.CastleLabel(castle),
                ColorName = RationaleLabels.ColorName(yk.Kin.Color),
                RelationLabel = RationaleLabels.RelationLabel(rel, _text),
                Headline = Txt(_text.FindFortune(MayaTextKeys.YearToneKey(tone.No))),
                IsGap = yk.IsGap,
                IsCurrent = yk.Age == currentIdx,
            };
        }).ToList();
        return new MayaLifeCycleSection
        {
            IntroText = Txt(_text.FindFortune(MayaTextKeys.DocCycleIntro)),
            Rows = rows,
        };
    }

    // --- マヤ暦換算 -----------------------------------------
    // 出生日・基準日を同一換算器に通すだけで、長期暦・ツォルキン・ハアブの数値表示をそのまま出す（本文の創作なし）。
    private MayaClassicSection BuildClassic(DateOnly birthDate, DateOnly baseDate)
    {
        // A local function converts one date with the classic converter and keeps each part's
        // string form, so birth and base date are formatted identically.
        MayaClassicDateRow Row(DateOnly d)
        {
            var c = _classic.Convert(d);
            return new MayaClassicDateRow
            {
                DateLabel = RationaleLabels.DateLabel(d),
                LongCount = c.LongCount.ToString(),
                Tzolkin = c.Tzolkin.ToString(),
                Haab = c.Haab.ToString(),
            };
        }
        // Only the note comes from the dictionary; the converted values are shown without
        // interpretation.
        return new MayaClassicSection
        {
            Note = Txt(_text.FindFortune(MayaTextKeys.DocClassicNote)),
            Birth = Row(birthDate),
            BaseDate = Row(baseDate),
        };
    }

    // --- 留意事項（本節は必ず文面に出す）-----------------------
    private MayaNotesSection BuildNotes(MayaProfile p)
        => new()
        {
            Disclaimer = Txt(_text.FindFortune(MayaTextKeys.DocDisclaimer)),
            IndexNote = Txt(_text.FindFortune(MayaTextKeys.DocIndexNote)),
            LeapNote = p.Birth.IsLeapAffected ? _text.FindFortune(MayaTextKeys.DocLeapNote) : null,
            OutsideRangeNote = p.Birth.IsOutsideLookupRange ? _text.FindFortune(MayaTextKeys.DocOutsideRange) : null,
        };

    // --- AiSummary（本文完成時に1回だけ生成・モデル非保存）--------
    public static string BuildAiSummary(MayaReadingDocument d)
    {
        // The summary text is built only from the overview, oracle, year and day sections; the
        // month, life-cycle, classic and deep-dive content does not appear in it.
        var o = d.Overview;
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("【マヤ暦（ツォルキン） 鑑定サマリー】");
        sb.AppendLine($"採用方式: {o.RulesetDisplayName}（{o.LeapModeLabel}）");
        sb.AppendLine($"出生キン: {o.Birth.AiLabel}／{o.Birth.ToneLabel}／色は{o.Birth.ColorName}／{o.Birth.WavespellLabel}の{o.WavePositionLabel}／{o.Birth.CastleLabel}");
        sb.AppendLine($"年齢: {o.Age}歳");
        sb.AppendLine($"紋章の持ち味: キーワード「{o.SealKeyword}」／{o.SealNature}／{o.SealPerson}／強み={o.SealStrength}／注意点={o.SealCaution}");
        sb.AppendLine($"音の持ち味: キーワード「{o.ToneKeyword}」／位相={o.TonePhaseLabel}");
        sb.AppendLine($"黒キン: {(o.Birth.IsGap ? "出生キンは黒キンに該当" : "出生キンは黒キンに該当しない")}");
        // The alternate birth line needs both the leap flag and an alternate card; if either is
        // missing, the line is left out.
        if (o.IsLeapAffected && o.AlternateBirth != null)
            sb.AppendLine($"閏日の併記: 他方式（{o.AlternateModeLabel}）では{o.AlternateBirth.AiLabel}");
        sb.AppendLine("オラクル:");
        // The alias appears in parentheses only when it is non-null, so roles without an alias
        // print the role label and card alone.
        foreach (var point in d.Oracle.Points)
            sb.AppendLine($"・{point.RoleLabel}{(point.AliasLabel == null ? "" : "（" + point.AliasLabel + "）")}={point.Card.AiLabel}");
        var y = d.YearFortune;
        sb.AppendLine($"今年の年回り（{y.Age}歳）: {y.YearCard.AiLabel}／出生キンとの関係={y.RelationLabel}／{y.YearCard.GapLabel}／見出し={y.Headline}");
        var dy = d.DayFortune;
        sb.AppendLine($"基準日（{dy.DateLabel}）のキン: {dy.DayCard.AiLabel}／出生キンとの関係={dy.RelationLabel}／{dy.DayCard.GapLabel}／{dy.PhaseLabel}");
        // This fixed disclaimer always closes the summary, independent of dictionary content.
        sb.AppendLine("注意: 年運・月運・日運は本ソフト独自の目安で、結果を保証するものではありません。医療・法律・投資などの判断の代わりにはなりません。");
        return sb.ToString();
    }

    /// <summary>
    /// 即時投稿のトピック用サマリー。出生キンの紋章・音・キーワードだけの短い要点。
    /// </summary>
    public static string BuildSocialPostTopicSummary(MayaReadingDocument d)
    {
        // Only the overview's birth seal, tone label and two keywords are used, prefixed by the
        // product brand constant.
        var o = d.Overview;
        return $"{ProductBrand}の「{o.Birth.SealName}」×{o.Birth.ToneLabel}。キーワードは「{o.SealKeyword}」と「{o.ToneKeyword}」。";
    }

    /// <summary>
    /// Every dictionary lookup passes through here, so a missing key yields an empty string and
    /// never a placeholder.
    /// </summary>
    private static string Txt(string? s) => s ?? string.Empty;
    /// <summary>
    /// For a Feb 29 birth in a non-leap year, Mar01 gives March 1 and any other policy gives Feb
    /// 28; all other dates keep their month and day. For 2000-02-29 in 2025 under Mar01 this
    /// returns 2025-03-01.
    /// </summary>
    internal static DateOnly BirthdayIn(DateOnly birth, int year, Feb29Policy policy) =>
        birth.Month == 2 && birth.Day == 29 && !DateTime.IsLeapYear(year)
            ? policy == Feb29Policy.Mar01 ? new DateOnly(year, 3, 1) : new DateOnly(year, 2, 28)
            : new DateOnly(year, birth.Month, birth.Day);
    /// <summary>
    /// Subtracts years, then removes one if the birthday in the target year has not yet been
    /// reached. A date before the birth would give a negative value, so the result is clamped to 0.
    /// </summary>
    internal static int AgeOn(DateOnly birth, DateOnly on, Feb29Policy policy)
    {
        var age = on.Year - birth.Year;
        if (on < BirthdayIn(birth, on.Year, policy)) age--;
        return Math.Max(age, 0);
    }
    /// <summary>
    /// Combines the kin's card with the keyword and nature of its master seal; the reading text is
    /// stored as given and may be null.
    /// </summary>
    private MayaOraclePoint OraclePoint(Kin kin, string role, string? alias, string? reading)
    {
        var seal = _master.Seals[kin.SealNo - 1];
        return new MayaOraclePoint
        {
            RoleLabel = role,
            AliasLabel = alias,
            Card = RationaleLabels.Card(kin, _master),
            SealKeyword = seal.Keyword,
            SealNature = seal.Nature,
            ReadingText = reading,
        };
    }
    /// <summary>
    /// Builds the same month wave row, with the same label formats, as the inline projection in
    /// BuildMonthFortune.
    /// </summary>
    private MayaMonthWaveRow WaveRow(MonthWave w)
    {
        var seal = _master.Seals[w.SealNo - 1];
        return new MayaMonthWaveRow
        {
            WaveLabel = RationaleLabels.WavespellLabel(w.WavespellNo, _master),
            SealName = seal.Name,
            ColorName = RationaleLabels.ColorName(seal.Color),
            PeriodLabel = $"{w.From.Month}月{w.From.Day}日〜{w.To.Month}月{w.To.Day}日",
            DayCount = w.DayCount,
            GapDayCount = w.GapDayCount,
        };
    }
}
