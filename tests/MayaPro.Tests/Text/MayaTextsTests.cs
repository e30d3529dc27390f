/*
 * Checks that MayaTextRepository.Default and the static libraries return text for every key family
 * the composers ask for, and that an unknown key returns null. The key lists are built from
 * numeric ranges and enum names. Adding an enum member or widening a range therefore makes the
 * test demand a new entry.
 */
using MayaPro.Core.Domain;
using MayaPro.Text;
using MayaPro.Text.Library;
using MayaPro.Text.Models;

namespace MayaPro.Tests.Text;

public class MayaTextsTests
{
    private static readonly MayaTextRepository Texts = MayaTextRepository.Default;

    [Fact]
    public void EveryKindOfKeyTheComposersAskForHasAText()
    {
        // The fixed keys are joined by generated ones: day_phase_1 to 4, year_tone_1 to 13, and
        // compat keys named after each member of ColorRelation and ToneRelation.
        var fortuneKeys = new List<string>
        {
            "doc_cycle_intro", "doc_classic_note", "doc_leap_note", "doc_outside_range", "doc_index_note",
            "doc_disclaimer", "month_intro", "month_gap", "day_intro", "compat_intro",
        };
        fortuneKeys.AddRange(Enumerable.Range(1, 4).Select(i => $"day_phase_{i}"));
        fortuneKeys.AddRange(Enumerable.Range(1, 13).Select(i => $"year_tone_{i}"));
        fortuneKeys.AddRange(new[] { "SameSeal", "Guide", "Analog", "Antipode", "Occult", "None" }.Select(r => "month_rel_" + r));
        fortuneKeys.AddRange(Enum.GetValues<ColorRelation>().Select(r => $"compat_color_{r}"));
        fortuneKeys.AddRange(Enum.GetValues<ToneRelation>().Select(r => $"compat_tone_{r}"));
        fortuneKeys.AddRange(new[] { "overall", "love", "work", "friendship", "family" }.Select(t => "compat_theme_" + t));
        fortuneKeys.AddRange(new[] { "high", "mid", "low" }.Select(l => "compat_level_" + l));
        // The key is passed as the failure message, so a missing entry names itself.
        Assert.All(fortuneKeys, k => Assert.False(string.IsNullOrWhiteSpace(Texts.FindFortune(k)), k));

        Assert.All(Enum.GetValues<KinRelation>(), r => Assert.NotEmpty(Texts.FindRelation(r.ToString())!.Label));
        Assert.All(new[] { "guide", "analog", "antipode", "occult" }, r => Assert.NotNull(Texts.FindOracle(r)));
        Assert.All(new[] { "birth", "year", "day" }, c => Assert.NotNull(Texts.FindGap(c)));
        // Tones run from 1 to 13, seals from 1 to 20 and castles from 1 to 5. Each seal needs
        // every theme, the purpose entry and the four phases ki, sho, ten and ketsu.
        Assert.All(Enumerable.Range(1, 13), n =>
        {
            Assert.NotNull(Texts.FindTone(n, "nature"));
            Assert.NotNull(Texts.FindTone(n, "year"));
            Assert.NotNull(ToneStageLibrary.Find(n, "prime"));
        });
        Assert.All(Enumerable.Range(1, 20), n =>
        {
            Assert.NotNull(Texts.FindWavespell(n));
            Assert.NotNull(WavespellLibrary.Find(n));
            Assert.All(MayaThemes.All, t =>
            {
                Assert.NotNull(Texts.FindSealTheme(n, t));
                Assert.NotNull(SealDomainLibrary.Find(n, t));
            });
            Assert.NotNull(SealDomainLibrary.Find(n, "purpose"));
            Assert.All(new[] { "ki", "sho", "ten", "ketsu" }, p => Assert.NotNull(SealPhaseLibrary.Find(n, p)));
        });
        Assert.All(Enumerable.Range(1, 5), n => Assert.NotNull(Texts.FindCastle(n)));
        Assert.All(Enum.GetValues<Color>(), c => Assert.NotNull(Texts.FindColor(c.ToString())?.Text));
        Assert.NotNull(Texts.FindGlossaryTerm("オラクル")?.Meaning);
        Assert.Contains(Texts.Glossary, g => g.Term == "オラクル");
        // The premium library must span exactly 11 distinct categories.
        Assert.Equal(11, PremiumReadingLibrary.AllEntries().Select(e => e.Category).Distinct().Count());
    }

    [Fact]
    public void MissingKeysGiveNull()
    {
        // year_tone_14 is one past the 13 tones, so this lookup shows that a missing key gives
        // null rather than throwing.
        Assert.Null(Texts.FindFortune("year_tone_14"));
    }
}
