namespace MayaPro.Core.Domain;

/// <summary>
/// Kin 番号と、それに対応する紋章・音・色・ウェイブスペル・城の番号。
/// </summary>
public sealed record Kin(
    int Number,
    int SealNo,
    int ToneNo,
    Color Color,
    int WavespellNo,
    int CastleNo,
    bool IsGap);
