/*
 * Defines immutable records, each pairing a lookup key or number with a reference text, and a
 * fixed set of six consultation themes. Theme keys are plain strings, and Label turns one into its
 * Japanese display name.
 */
using System.Collections.Generic;

namespace MayaPro.Text.Models;

/// <summary>トーンの解説 1 件。</summary>
public sealed record ToneEntry(int ToneNo, string ToneName, string Kind, string Text);

/// <summary>ウェイブスペルの解説 1 件。</summary>
public sealed record WavespellEntry(int WaveNo, string SealName, string Text);

/// <summary>城の解説 1 件。</summary>
public sealed record CastleEntry(int CastleNo, string Name, string Text);

/// <summary>GAP の解説 1 件。</summary>
public sealed record GapEntry(string Context, string Text);

/// <summary>オラクルの役割ごとの解説 1 件。</summary>
public sealed record OracleEntry(string Role, string Text);

/// <summary>関係の解説 1 件。</summary>
public sealed record RelationEntry(string Relation, string Label, string Text);

/// <summary>色の解説 1 件。</summary>
public sealed record ColorEntry(string Color, string Name, string Text);

/// <summary>キーごとの読み物 1 件。</summary>
public sealed record FortuneEntry(string Key, string Text);

/// <summary>紋章×鑑定テーマの解説 1 件。</summary>
public sealed record SealThemeEntry(int SealNo, string Theme, string Text);

/// <summary>用語集の 1 語。</summary>
public sealed record GlossaryEntry(string Term, string Meaning);

/// <summary>鑑定テーマ 6 種。</summary>
public static class MayaThemes
{
    /// <summary>
    /// Keys are lowercase and matched exactly, so "Love" would not count as Love in Label.
    /// </summary>
    public const string Overall = "overall";
    public const string Love = "love";
    public const string Work = "work";
    public const string Relation = "relation";
    public const string Money = "money";
    public const string Health = "health";

    /// <summary>
    /// Callers that enumerate themes see them in this order, each exactly once.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
        [Overall, Love, Work, Relation, Money, Health];

    /// <summary>
    /// Any other key, including null or an empty string, falls to the default label. For example,
    /// Label("money") returns "金運", while Label("Money") returns "その他".
    /// </summary>
    public static string Label(string theme) => theme switch
    {
        Overall => "総合",
        Love => "恋愛・結婚",
        Work => "仕事・転職",
        Relation => "対人",
        Money => "金運",
        Health => "健康",
        _ => "その他"
    };
}
