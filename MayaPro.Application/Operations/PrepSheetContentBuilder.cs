/*
 * Turns a calendar appointment, plus an optional customer lookup, last session and note, into the
 * input for a one-page pre-reading sheet. If there is no customer, the profile cannot be built, or
 * the target date is outside the supported range, it returns only the appointment fields, with
 * every reading part empty and at most a reason. Otherwise it builds the profile once. It then
 * reuses that profile with the same resolved settings for the day snapshot, the yearly-cycle
 * change list, the summary card and the oracle line, so all parts of the sheet agree.
 */
using FortuneKit.Application.Practice;

namespace MayaPro.Application.Operations;

/// <summary>鑑定前 1 枚シートの書き出し結果。</summary>
public sealed record PrepSheetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// 鑑定前 1 枚シートへ充てる本文（`PrepSheetAppointmentInput`）を組み立てるビルダー。
/// </summary>
public static class PrepSheetContentBuilder
{
    /// <param name="appointment">画面のカレンダーから渡す面談本体。</param>
    /// <param name="customer">顧客管理から引いた生年月日・性別。`null` なら鑑定内容の付かない面談として出す。</param>
    /// <param name="targetDate">前回鑑定からの変化を取る「今日」。`DateOnly.FromDateTime(appointment.ScheduledAt.LocalDateTime)` を渡す。</param>
    /// <param name="lastSession">鑑定履歴の直近の 1 件。`null` なら対象日の半年前からの変化を出す。</param>
    /// <param name="lastNote">その顧客の直近のメモ。`null` ならメモは出さない。</param>
    /// <param name="settings">鑑定に使う設定。`null` なら既定の設定を使う。</param>
    /// <param name="isDuplicateName">`customer` が `null` のとき、同姓同名のため突合を見送った旨を理由として出すかどうか。</param>
    public static PrepSheetAppointmentInput Build(
        AppointmentDto appointment,
        CustomerLookup? customer,
        DateOnly targetDate,
        FortuneKit.Application.Customers.ReadingSessionDto? lastSession,
        CockpitNoteEntry? lastNote,
        MayaPro.Core.RulesetsContract.MayaProfileSettings? settings = null,
        bool isDuplicateName = false)
    {
        if (customer is null)
        {
            // The reason text is set only for an ambiguous same-name match. An unregistered
            // customer gets a sheet with a null reason.
            return new PrepSheetAppointmentInput(
                appointment.CustomerName,
                appointment.ScheduledAt,
                appointment.Theme,
                appointment.Status,
                appointment.Memo,
                BirthSummary: null,
                OracleSummary: null,
                Snapshot: null,
                LastReadingSummary: null,
                LastCockpitNoteSummary: null,
                RecentChanges: [],
                UnmatchedReason: isDuplicateName
                    ? "同姓同名の顧客が複数登録されているため、自動での出生キン突合を見送りました。顧客管理から対象者を確認し、必要であれば手動で鑑定を実行してください。"
                    : null);
        }

        // When no settings are passed, the detector's defaults are used. The same resolved value
        // then feeds the profile, the snapshot and the diff.
        var resolved = settings ?? MayaFollowUpDetector.DefaultSettings;
        var toolsKit = MayaToolsKit.Default;
        MayaPro.Core.Domain.MayaProfile profile;
        try
        {
            profile = toolsKit.Engine.BuildProfile(new MayaPro.Core.RulesetsContract.MayaProfileRequest(
                new MayaPro.Core.Domain.ReadingSubject(customer.DisplayName, customer.BirthDate, customer.Gender),
                resolved));
        }
        catch
        {
            // Any exception from profile building produces the same bare sheet with a null reason.
            // On the sheet, this looks the same as an unregistered customer.
            return new PrepSheetAppointmentInput(
                appointment.CustomerName,
                appointment.ScheduledAt,
                appointment.Theme,
                appointment.Status,
                appointment.Memo,
                BirthSummary: null,
                OracleSummary: null,
                Snapshot: null,
                LastReadingSummary: null,
                LastCockpitNoteSummary: null,
                RecentChanges: [],
                UnmatchedReason: null);
        }

        // This check runs only after the profile was built. The snapshot and diff below are
        // computed only for in-range target dates.
        if (!MayaToolsKit.InRange(targetDate))
        {
            return new PrepSheetAppointmentInput(
                appointment.CustomerName,
                appointment.ScheduledAt,
                appointment.Theme,
                appointment.Status,
                appointment.Memo,
                BirthSummary: null,
                OracleSummary: null,
                Snapshot: null,
                LastReadingSummary: null,
                LastCockpitNoteSummary: null,
                RecentChanges: [],
                UnmatchedReason: "対象日が計算範囲（1900〜2100年）の外です。");
        }

        var snapshot = MayaCockpitSnapshotBuilder.Build(profile, resolved, targetDate);

        // 前回鑑定日は、履歴の直近の日付（あれば）か、なければ対象日の半年前。
        // 対象日以降、または計算範囲の外になる場合は対象日の前日にする。
        var previousDate = lastSession is not null
            ? DateOnly.FromDateTime(lastSession.CreatedAt.LocalDateTime)
            : targetDate.AddMonths(-6);
        // A session created on or after the target day would leave an empty or reversed span, so
        // the previous date moves back to the day before the target.
        if (previousDate >= targetDate)
        {
            previousDate = targetDate.AddDays(-1);
        }
        // With no session, six months back can fall before the range near its lower edge. The day
        // before the target is then used instead.
        if (!MayaToolsKit.InRange(previousDate))
        {
            previousDate = targetDate.AddDays(-1);
        }

        var diff = MayaDiffBuilder.Build(profile, resolved, previousDate, targetDate);
        // Past switches come first, newest first, then future switches, nearest first. Take(3)
        // applies to the joined list, so future switches appear only when there are fewer than
        // three past ones. For example, two past and four future switches give both past ones plus
        // the nearest future one.
        var changes = diff.YearEvents
            .Where(e => e.Date <= targetDate)
            .OrderByDescending(e => e.Date)
            .Select(e => new PrepSheetChange(e.Date, FollowUpKinds.Year, e.Title, IsUpcoming: false))
            .Concat(diff.YearEvents
                .Where(e => e.Date > targetDate)
                .OrderBy(e => e.Date)
                .Select(e => new PrepSheetChange(e.Date, FollowUpKinds.Year, e.Title, IsUpcoming: true)))
            .Take(3)
            .ToList();

        var card = MayaPro.Application.Readings.RationaleLabels.Card(profile.Birth.Primary, toolsKit.Master);
        var summary = MayaCardText.Summary(card);

        // Each oracle card becomes "role＝kin label", and entries are joined with a full-width
        // space.
        var oracleSummary = string.Join(
            "　",
            toolsKit.OracleCards(profile).Select(o => o.Role + "＝" + o.Card.KinLabel));

        var previousTheme = lastSession is not null
            ? lastSession.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd") + " " + lastSession.Theme
            : null;

        // Only the latest note is shown, trimmed and capped at 220 characters.
        var notes = lastNote is null ? null : Truncate(lastNote.Text, 220);

        return new PrepSheetAppointmentInput(
            appointment.CustomerName,
            appointment.ScheduledAt,
            appointment.Theme,
            appointment.Status,
            appointment.Memo,
            BirthSummary: summary,
            OracleSummary: oracleSummary,
            Snapshot: snapshot,
            LastReadingSummary: previousTheme,
            LastCockpitNoteSummary: notes,
            RecentChanges: changes,
            UnmatchedReason: null);
    }

    private static string Truncate(string text, int maxLength)
    {
        var trimmed = text.Trim();
        // The length is measured after trimming. Text that is still too long keeps its first
        // maxLength characters and gains "…", so a 230-character note becomes 220 characters plus
        // the ellipsis.
        return trimmed.Length <= maxLength ? trimmed : trimmed[..maxLength] + "…";
    }

    /// <summary>顧客管理から引いた生年月日・性別（同姓同名・未登録は `null` のまま渡す）。</summary>
    public sealed record CustomerLookup(
        string CustomerId,
        string DisplayName,
        DateOnly BirthDate,
        FortuneKit.Domain.Gender Gender);
}
