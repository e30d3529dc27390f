/*
 * The practitioner's branding that every PDF and SNS card prints: the store (brand) name, address,
 * contact, brand colour, mark and disclaimer. The store name is read as Name and as Brand; the
 * practitioner's own name is optional and stays empty unless set.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定者（屋号）の表示情報。PDF・SNS カードの帯に使う。</summary>
public sealed record PractitionerProfile(
    string Name,
    string Address,
    string Contact,
    string BrandColorHex,
    string Mark,
    string Disclaimer)
{
    /// <summary>屋号（<see cref="Name"/> と同じもの）。</summary>
    public string Brand => Name;

    /// <summary>鑑定者の個人名（空なら屋号だけを出す）。</summary>
    public string PractitionerName { get; init; } = "";
}
