/*
 * Values passed between the licence service, the licence manager and the licensing use cases. A
 * token lists the machine hashes it is bound to; an empty list means it works on any machine.
 */
namespace FortuneKit.Licensing;

/// <summary>署名済みの認証キー（ライセンストークン）。<see cref="Compact"/> が顧客へ渡す文字列。</summary>
public sealed record LicenseToken(string LicenseKey, IReadOnlyList<string> MachineHashes, string Reason, string Compact);

/// <summary>認証キーの検証結果。成功時だけ <see cref="Token"/> が入る。</summary>
public sealed record LicenseVerification(bool IsValid, LicenseToken? Token, string Detail);

/// <summary>ライセンスの状態。新規インストールは体験版。</summary>
public enum LicenseState
{
    Trial,
    Activated,
}

/// <summary>現在のライセンス状態。</summary>
public sealed record LicenseStatusDto(LicenseState State, string? LicenseKey, string Detail)
{
    /// <summary>製品版として有効化済みか。</summary>
    public bool IsActivated => State == LicenseState.Activated;
}

/// <summary>認証キー入力の結果。</summary>
public sealed record ActivationResultDto(bool IsActivated, string Detail);

/// <summary>手動認証の申請内容。<see cref="RequestCode"/> を販売者へ送る。</summary>
public sealed record ManualActivationRequestDto(string LicenseKey, string MachineHash, string RequestCode);
