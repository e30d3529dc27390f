/*
 * Issues and verifies offline licence tokens. A token is three base64url parts joined by dots: a
 * header, a JSON payload (licence key, machine hashes, reason) and an ECDSA P-256 / SHA-256
 * signature over "header.payload". The machine hash is the uppercase hex SHA-256 of the machine
 * fingerprint, so the request code and the activating machine compute the same value.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

/// <summary>認証キーの発行・検証とマシンハッシュの算出。</summary>
public interface ILicenseService
{
    /// <summary>マシン識別文字列からマシンハッシュを求める。</summary>
    string ComputeMachineHash(string machineFingerprint);

    /// <summary>秘密鍵で認証キーを署名する。machineHashes が空ならどのPCでも使える。</summary>
    LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa privateKey, string reason);

    /// <summary>公開鍵PEMで署名を確かめ、マシンハッシュが対象に含まれるかを確かめる。</summary>
    LicenseVerification Verify(string compactToken, string publicKeyPem, string machineHash);
}

/// <summary>ECDSA P-256 署名による認証キーの実装。</summary>
public sealed class LicenseService : ILicenseService
{
    /// <summary>
    /// Verify never parses this header. It only enters the signed bytes as the first part, so a
    /// token whose header text differs from the one it was signed with fails the signature check.
    /// </summary>
    private const string Header = "{\"alg\":\"ES256\",\"typ\":\"LIC\"}";

    /// <summary>
    /// Convert.ToHexString gives 64 uppercase hex characters for the 32-byte digest. Verify
    /// compares hashes ordinally, so any hash listed in a token must keep exactly this form.
    /// </summary>
    public string ComputeMachineHash(string machineFingerprint)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineFingerprint)));

    public LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa privateKey, string reason)
    {
        // The hashes are copied into an array and serialized as a JSON array. The property names
        // come from TokenPayload, which Verify deserializes with the same default options.
        var payload = JsonSerializer.Serialize(new TokenPayload(licenseKey, machineHashes.ToArray(), reason));
        var signingInput = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(Header)) + "."
            + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload));
        // IEEE P1363 is a fixed-length r||s concatenation rather than DER. Verify asks for the
        // same format, and with a different format on one side no signature would match.
        var signature = privateKey.SignData(Encoding.ASCII.GetBytes(signingInput), HashAlgorithmName.SHA256,
            DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        // The compact form is "header.payload.signature". This is the string handed to the
        // customer and later written to the token file.
        return new LicenseToken(licenseKey, machineHashes.ToArray(), reason,
            signingInput + "." + Base64Url.EncodeToString(signature));
    }

    public LicenseVerification Verify(string compactToken, string publicKeyPem, string machineHash)
    {
        // Null becomes empty, which splits into one part and fails the count check. Trimming lets
        // pasted text with surrounding spaces or line breaks verify.
        var parts = (compactToken ?? "").Trim().Split('.');
        if (parts.Length != 3)
        {
            return Fail("認証キーの形式が正しくありません。");
        }

        TokenPayload? payload;
        byte[] signature;
        try
        {
            // The payload is decoded before the signature is checked, so bad base64url or JSON is
            // reported as a format error. A JSON null literal yields a null payload, which the
            // signature step rejects.
            payload = JsonSerializer.Deserialize<TokenPayload>(Base64Url.DecodeFromChars(parts[1]));
            signature = Base64Url.DecodeFromChars(parts[2]);
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return Fail("認証キーの形式が正しくありません。");
        }

        using var ecdsa = ECDsa.Create();
        try
        {
            // A PEM that cannot be read is reported with its own message, so the failure points at
            // the app's key and not at the customer's token.
            ecdsa.ImportFromPem(publicKeyPem);
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException)
        {
            return Fail("検証用の公開鍵を読み込めません。");
        }

        // The signature covers the first two parts exactly as received, not re-encoded, so any
        // changed character in either part fails verification.
        var signingInput = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
        if (payload is null || !ecdsa.VerifyData(signingInput, signature, HashAlgorithmName.SHA256,
                DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
        {
            return Fail("署名が一致しません。このアプリ用の認証キーではありません。");
        }

        // A payload without MachineHashes is treated as an empty list, and an empty list passes on
        // every machine. For example, ["AB12…"] passes only where the machine hash is exactly that
        // string.
        var hashes = payload.MachineHashes ?? Array.Empty<string>();
        if (hashes.Length > 0 && !hashes.Contains(machineHash, StringComparer.Ordinal))
        {
            return Fail("このPC用の認証キーではありません。");
        }

        // A missing key or reason becomes an empty string. Compact is the trimmed input, so the
        // file the manager saves has no surrounding whitespace.
        var token = new LicenseToken(payload.LicenseKey ?? "", hashes, payload.Reason ?? "", compactToken!.Trim());
        return new LicenseVerification(true, token, "ライセンスキー " + token.LicenseKey + " の認証キーを確認しました。");
    }

    private static LicenseVerification Fail(string detail) => new(false, null, detail);

    private sealed record TokenPayload(string? LicenseKey, string[]? MachineHashes, string? Reason);
}
