/*
 * The licensing use cases the app registers: the manual activation request code, activation by a
 * token, and the current licence state. The request code is base64url (no padding) of the JSON
 * {"licenseKey","machineHash"} that the seller's tool decodes.
 */
using System.Buffers.Text;
using System.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>販売者へ送る手動認証の申請コードを作る。</summary>
public sealed class CreateManualActivationRequestUseCase(ILicenseService service)
{
    public ManualActivationRequestDto Execute(string licenseKey, string machineFingerprint)
    {
        var machineHash = service.ComputeMachineHash(machineFingerprint);
        var json = JsonSerializer.Serialize(new { licenseKey, machineHash });
        return new ManualActivationRequestDto(licenseKey, machineHash, Base64Url.EncodeToString(Encoding.UTF8.GetBytes(json)));
    }
}

/// <summary>入力された認証キーで製品版を有効化する。</summary>
public sealed class ActivateLicenseUseCase(ILicenseManager manager)
{
    public ActivationResultDto Execute(string token) => manager.Activate(token);
}

/// <summary>現在のライセンス状態を返す。</summary>
public sealed class GetLicenseStatusUseCase(ILicenseManager manager)
{
    public LicenseStatusDto Execute() => manager.GetStatus();
}
