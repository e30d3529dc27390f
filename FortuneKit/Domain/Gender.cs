namespace FortuneKit.Domain;

/// <summary>鑑定対象の性別。</summary>
public enum Gender
{
    Unknown = 0,
    Male,
    Female,
}
