/*
 * Holds everything needed to render one follow-up letter: the client, preformatted date labels,
 * upcoming events, the letter wording, the output folder, and optional profile, trial and theme
 * settings.
 */
using FortuneKit.Application.Operations;

namespace MayaPro.Application.Operations;

public sealed record FollowUpLetterPdfRequest(
    string CustomerId,
    string CustomerName,
    string ThisYearLabel,
    string ThisMonthLabel,
    string TodayLabel,
    IReadOnlyList<FollowUpEvent> UpcomingEvents,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
