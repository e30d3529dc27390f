/*
 * Defines the deep-dive targets, numbered explicitly from zero to four.
 */
namespace MayaPro.Pdf;

public enum MayaDeepDiveTarget
{
    Standard = 0,
    Summary = 1,
    LifeCycle = 2,
    Lifetime = 3,
    /// <summary>相性</summary>
    Compatibility = 4,
}
