/*
 * Holds display-side types for the reading tool: immutable rows and board marks for views, a card
 * summary helper, and enums for screens and themes. The rule label tables pair each
 * on-screen text with its LeapMode or Feb29Policy value. Pickers show Labels, write the choice
 * back through Parse, and show the current setting through LabelOf.
 */
using System.Collections.Generic;
using System.Linq;
using MayaPro.Application.Readings;
using MayaPro.Core.Domain;

namespace MayaPro.Presentation.Models
{
    public sealed record CastleRow(int No, string Label, string Theme);

    public sealed record GapKinRow(string KinLabel, string SealName, string ToneLabel, string ColorName);

    public enum BoardMarkKind { Birth, PersonA, PersonB, Guide, Analog, Antipode, Occult, Year, Today }

    public sealed record BoardMark(int Kin, BoardMarkKind Kind);

    public sealed record FortuneCycleRow(string Label, string KinLabel, string Detail, bool IsCurrent);

    internal static class MayaKinCardExtensions
    {
        /// <summary>
        /// Parts are joined with full-width spaces (U+3000), not ASCII spaces.
        /// </summary>
        public static string Summary(this MayaKinCard c) => $"{c.KinLabel}　{c.SealName}　{c.ToneLabel}";
    }

    /// <summary>計算流派の方式名を、選択肢から取り出すための補助。</summary>
    public static class RuleSetAxisLabels
    {
        /// <summary>
        /// Entry order matters because the first entry of each table is the fallback for LabelOf
        /// and Parse.
        /// </summary>
        public static readonly (string Label, LeapMode Value)[] Leap =
        {
            ("日本標準方式（閏日を数える・日本の書籍や早見表と一致）", LeapMode.JpStandard),
            ("ドリームスペル厳密方式（閏日を数えない）", LeapMode.DreamspellStrict),
        };

        public static readonly (string Label, Feb29Policy Value)[] Feb29 =
        {
            ("2月28日に誕生日を迎える", Feb29Policy.Feb28),
            ("3月1日に誕生日を迎える", Feb29Policy.Mar01),
        };

        public static IReadOnlyList<string> Labels<T>((string Label, T Value)[] axis)
            => axis.Select(a => a.Label).ToArray();

        /// <summary>閏日の扱いの選択肢（表示名）。</summary>
        public static IReadOnlyList<string> LeapOptions { get; } = Labels(Leap);

        /// <summary>2月29日生まれの誕生日の選択肢（表示名）。</summary>
        public static IReadOnlyList<string> Feb29Options { get; } = Labels(Feb29);

        /// <summary>
        /// An unmatched value yields a default tuple whose Label is null, so the first label is
        /// used. An empty table throws when it indexes element zero.
        /// </summary>
        public static string LabelOf<T>((string Label, T Value)[] axis, T value)
            => axis.FirstOrDefault(a => a.Value!.Equals(value)).Label ?? axis[0].Label;

        public static T Parse<T>((string Label, T Value)[] axis, string label)
        {
            var found = axis.FirstOrDefault(a => a.Label == label);
            // Example: for Feb29, the label "3月1日に誕生日を迎える" parses to Mar01, while any unknown
            // label parses to Feb28.
            return found.Label == null ? axis[0].Value : found.Value;
        }
    }
}

namespace MayaPro.Presentation.Navigation
{
    public enum AppScreen
    {
        FirstRun,
        Activation,
        Dashboard,
        Customers,
        Intake,
        Chart,
        Details,
        Fortune,
        Comparison,
        Compatibility,
        Group,
        Editor,
        Pdf,
        Practice,
        Takujitsu,
        Tools,
        RuleSetSettings,
        Master,
        Settings,
        Ai,
        ReportStudio,
        LibraryViewer,
        LiveCockpit,
        MailReadingPack,
        PresentationMode,
    }
}

namespace MayaPro.Presentation.ViewModels
{
    public enum PresentationTheme { BirthKin, Oracle, ThisYear, ThisMonth }
}
