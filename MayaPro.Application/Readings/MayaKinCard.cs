/*
 * Holds one kin's numbers together with ready-made labels for display. Every property is required
 * and init-only, so all of them must be set when the record is created. RationaleLabels.Card fills
 * them from the kin and the master lists. Two cards compare equal when all their values match.
 */
namespace MayaPro.Application.Readings;

/// <summary>
/// 1つキンを、Webなどで絵や色にしやすいまとまりに直したもの（<see cref="RationaleLabels.Card"/> が作る）。
/// </summary>
public sealed record MayaKinCard
{
	public required int KinNumber { get; init; }
	public required string KinLabel { get; init; }
	public required int SealNo { get; init; }
	public required string SealName { get; init; }
	public required string SealReading { get; init; }
	public required int ToneNo { get; init; }
	public required string ToneName { get; init; }
	public required string ToneLabel { get; init; }
	public required string ColorName { get; init; }
	public required int WavespellNo { get; init; }
	public required string WavespellLabel { get; init; }
	public required int CastleNo { get; init; }
	public required string CastleLabel { get; init; }
	public required bool IsGap { get; init; }
	public required string GapLabel { get; init; }
	public required string AiLabel { get; init; }
}
