/*
 * Lists a client's birthdays that fall after today and within the next one to three months. Each
 * one becomes an event naming the year kin for the age reached and its relation to the birth kin,
 * plus a second event when that kin is flagged as a gap. Detect builds the profile once per
 * client. DetectAll joins the per-client lists and sorts them across clients.
 */
using FortuneKit.Domain;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;
using MayaPro.Rulesets;

namespace MayaPro.Application.Operations;

/// <summary>今後の主な節目。</summary>
public sealed record FollowUpEvent(
    string CustomerId,
    string CustomerName,
    DateOnly Date,
    string Kind,
    string Title,
    string Detail);

public static class FollowUpKinds
{
    public const string Year = "年回りキンの切替";
    public const string Gap = "黒キン年入り";
    public static readonly IReadOnlyList<string> All = [Year, Gap];
}

/// <summary>前方参照のみ。月・3ヶ月表示でも年回りキン切替は表示してよい。</summary>
public static class MayaFollowUpDetector
{
    public static MayaProfileSettings DefaultSettings => MayaProfilePresets.JpStandard;

    public static IReadOnlyList<FollowUpEvent> Detect(
        string customerId,
        string customerName,
        DateOnly birthDate,
        Gender gender,
        DateOnly today,
        int months,
        MayaProfileSettings? settings = null)
    {
        var set = settings ?? DefaultSettings;
        var kit = MayaToolsKit.Default;
        // Months are clamped to 1 to 3, so 0 becomes 1 and 5 becomes 3. From November with 3
        // months, the window runs into the next year and the loop visits both years.
        var to = today.AddMonths(Math.Clamp(months, 1, 3));
        var list = new List<FollowUpEvent>();
        MayaProfile profile;
        try
        {
            profile = kit.Engine.BuildProfile(new MayaProfileRequest(new ReadingSubject(customerName, birthDate, gender), set));
        }
        catch
        {
            // Any failure while building the profile gives no events rather than an exception, so
            // one bad client record does not stop DetectAll.
            return list;
        }

        for (var year = today.Year; year <= to.Year; year++)
        {
            var date = MayaToolsKit.BirthdayIn(profile, set, year);
            // Only birthdays strictly after today count, so a birthday falling today is skipped;
            // the window's last day is included.
            if (date <= today || date > to || !MayaToolsKit.InRange(date)) continue;
            var age = MayaToolsKit.AgeOn(profile, set, date);
            // Ages above 104 produce no events.
            if (age > MayaLifetimeComposer.MaxAge) continue;
            var kin = kit.YearKinAt(profile, set, age);
            var card = RationaleLabels.Card(kin, kit.Master);
            var relation = RationaleLabels.RelationLabel(
                kit.Resolver.Relation(profile.Birth.Primary, kin), kit.Text);
            list.Add(new FollowUpEvent(
                customerId,
                customerName,
                date,
                FollowUpKinds.Year,
                $"{age}歳の年回りキン　{card.KinLabel}（{card.SealName}・{card.ToneLabel}）",
                $"出生キンとの関係：{relation}"));
            if (card.IsGap)
            {
                // The gap event uses the same date as the year event above it.
                list.Add(new FollowUpEvent(
                    customerId,
                    customerName,
                    date,
                    FollowUpKinds.Gap,
                    $"{age}歳は黒キンの年に入ります（{card.KinLabel}）",
                    "誕生日から次の誕生日の前日まで"));
            }
        }

        // Events on the same date are ordered by the ordinal comparison of their kind strings.
        return list.OrderBy(e => e.Date).ThenBy(e => e.Kind, StringComparer.Ordinal).ToList();
    }

    public static IReadOnlyList<FollowUpEvent> DetectAll(
        IEnumerable<(string Id, string Name, DateOnly Birth, Gender Gender)> customers,
        DateOnly today,
        int months,
        MayaProfileSettings? settings = null)
    {
        var list = new List<FollowUpEvent>();
        foreach (var c in customers)
        {
            list.AddRange(Detect(c.Id, c.Name, c.Birth, c.Gender, today, months, settings));
        }

        // Same-date events from different clients are ordered by name. OrderBy is stable, so one
        // client's same-day events keep the order Detect gave them.
        return list.OrderBy(e => e.Date).ThenBy(e => e.CustomerName, StringComparer.Ordinal).ToList();
    }
}
