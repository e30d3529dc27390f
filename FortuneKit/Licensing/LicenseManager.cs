/*
 * Holds the licence of this installation. A token is verified against the public key built into
 * the app and this machine's hash; only a token that passes is written to the token file. The
 * state is read back from that file and verified again each time it is asked for, so a missing,
 * altered or copied file leaves the app in the trial state.
 */
namespace FortuneKit.Licensing;

/// <summary>このPCのライセンス状態の管理。</summary>
public interface ILicenseManager
{
    /// <summary>このPCのマシンハッシュ。</summary>
    string MachineHash { get; }

    /// <summary>保存済みの認証キーを検証して現在の状態を返す。</summary>
    LicenseStatusDto GetStatus();

    /// <summary>認証キーを検証し、このPCで有効なら保存する。</summary>
    ActivationResultDto Activate(string compactToken);
}

/// <summary>公開鍵PEMとトークンファイルによるオフライン認証。</summary>
public sealed class LicenseManager : ILicenseManager
{
    private readonly ILicenseService _service;
    private readonly string _publicKeyPem;
    private readonly string _tokenPath;

    /// <param name="machineFingerprint">マシン識別文字列。null ならマシン名|ユーザー名。</param>
    public LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath, string? machineFingerprint = null)
    {
        _service = service;
        _publicKeyPem = publicKeyPem;
        _tokenPath = tokenPath;
        MachineHash = service.ComputeMachineHash(machineFingerprint ?? Environment.MachineName + "|" + Environment.UserName);
    }

    public string MachineHash { get; }

    public LicenseStatusDto GetStatus()
    {
        if (!File.Exists(_tokenPath))
        {
            return new LicenseStatusDto(LicenseState.Trial, null, "体験版");
        }

        var verification = _service.Verify(File.ReadAllText(_tokenPath), _publicKeyPem, MachineHash);
        return verification.IsValid
            ? new LicenseStatusDto(LicenseState.Activated, verification.Token!.LicenseKey, "製品版（認証済み）")
            : new LicenseStatusDto(LicenseState.Trial, null, "体験版（保存済みの認証キーが無効です: " + verification.Detail + "）");
    }

    public ActivationResultDto Activate(string compactToken)
    {
        var verification = _service.Verify(compactToken, _publicKeyPem, MachineHash);
        if (!verification.IsValid)
        {
            return new ActivationResultDto(false, verification.Detail);
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_tokenPath))!);
        File.WriteAllText(_tokenPath, verification.Token!.Compact);
        return new ActivationResultDto(true, "ライセンスキー " + verification.Token.LicenseKey + " で製品版を有効化しました。");
    }
}
