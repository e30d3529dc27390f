/*
 * Reads a comma-separated resource from the assembly and turns each data row into a dictionary
 * keyed by the header's column names.
 */
using System.Reflection;
using System.Text;

namespace MayaPro.Core.Services;

/// <summary>assembly に埋め込まれた CSV リソースを列名付きの行として読む内部ヘルパ。</summary>
internal static class EmbeddedCsv
{
    /// <summary><paramref name="fileName"/>（例 "seals.csv"）に一致する埋め込みリソースを行ごとの辞書として返す。</summary>
    public static IReadOnlyList<IReadOnlyDictionary<string, string>> ReadRows(Assembly assembly, string fileName)
    {
        // The match is on the name suffix, ignoring case. SingleOrDefault throws if more than one
        // resource matches.
        var resName = assembly.GetManifestResourceNames()
            .SingleOrDefault(n => n.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("埋め込みリソースが見つかりません: " + fileName);
        using var stream = assembly.GetManifestResourceStream(resName)!;
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        // Blank lines and lines starting with '#' are dropped before the header is chosen. A
        // resource with no other lines therefore fails at lines[0].
        var lines = reader.ReadToEnd().Replace("\r\n", "\n").Split('\n')
            .Where(l => l.Length > 0 && !l.StartsWith('#')).ToList();
        var header = lines[0].Split(',');
        var rows = new List<IReadOnlyDictionary<string, string>>();
        foreach (var line in lines.Skip(1))
        {
            var cols = line.Split(',');
            var d = new Dictionary<string, string>(StringComparer.Ordinal);
            // Splitting is on bare commas, with no quoting. Short rows are padded with "" and
            // extra columns are ignored.
            for (var i = 0; i < header.Length; i++) d[header[i]] = i < cols.Length ? cols[i] : "";
            rows.Add(d);
        }
        return rows;
    }
}
