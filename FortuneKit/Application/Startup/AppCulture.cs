/*
 * Sets the process culture before anything else runs: Japanese (ja-JP) with the Gregorian
 * calendar instead of the Japanese era calendar, so that dates print and parse as yyyy/MM/dd
 * everywhere (screens, PDFs, command-line tools) whatever the user's calendar setting is.
 */
using System.Globalization;

namespace FortuneKit.Application.Startup;

/// <summary>アプリ全体のカルチャ設定。</summary>
public static class AppCulture
{
    /// <summary>
    /// 現在のスレッドと以後のスレッドのカルチャを、西暦（グレゴリオ暦）の ja-JP にする。
    /// </summary>
    public static void EnsureGregorianCalendar()
    {
        var culture = (CultureInfo)CultureInfo.GetCultureInfo("ja-JP").Clone();
        culture.DateTimeFormat.Calendar = new GregorianCalendar();
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
