/*
 * Splits text into sections at lines that start with 【 and contain 】, after turning CRLF into LF.
 * Lines before the first heading are dropped, and each body is trimmed. The final section is
 * yielded after the loop. The split runs lazily, only while the result is being enumerated.
 */
namespace MayaPro.Application.Readings;

/// <summary>
/// 診断の解説文を、見出し（【…】）ごとのまとまりに分ける。
/// </summary>
public static class ReadingTextSections
{
    public static IEnumerable<(string Heading, string Body)> Split(string text)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n');
        string? heading = null;
        var body = new System.Text.StringBuilder();
        foreach (var line in lines)
        {
            if (line.StartsWith('【') && line.Contains('】'))
            {
                if (heading is not null) yield return (heading, body.ToString().Trim());
                heading = line.Trim();
                body.Clear();
            }
            else
            {
                body.AppendLine(line);
            }
        }
        if (heading is not null) yield return (heading, body.ToString().Trim());
    }
}
