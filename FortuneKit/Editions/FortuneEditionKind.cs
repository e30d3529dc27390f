namespace FortuneKit.Editions;

/// <summary>製品のエディション。</summary>
public enum FortuneEditionKind
{
    Trial,
    Learning,
    Standard,
    Pro,
    Premium,
}
