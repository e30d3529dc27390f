/*
 * Time stamps as the repositories store them: UTC text of fixed width, so that comparing and
 * ordering the text compares and orders the instants.
 */
using System.Globalization;

namespace FortuneKit.Data.Sqlite;

/// <summary>日時をデータベースの文字列（UTC・固定幅）と相互に変換する。</summary>
internal static class SqliteStamp
{
    public static string Format(DateTimeOffset value) =>
        value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);

    public static DateTimeOffset Parse(string text) =>
        DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
}
