namespace MayaPro.Application.Licensing;

/// <summary>配布用の公開鍵（公開情報＝秘密ではない）。ライセンスキーの署名検証に使う。</summary>
public static class MayaLicensing
{
    /// <summary>ライセンスキー署名検証用の公開鍵（PEM）。</summary>
    public const string PublicKeyPem = "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAER3A0WWJWO/uEvbc4HKYPrXo7IYWL\nZMicjWmhyp8+J12Xtcjsgrcpw7rJIVbPqMtOCFWEbQPFGPXUtxpmhUTYpQ==\n-----END PUBLIC KEY-----\n";

    /// <summary>実鍵由来の公開鍵か（プレースホルダーのままでないことの確認用）。</summary>
    public static bool HasRealPublicKey
        => !PublicKeyPem.Contains("PLACEHOLDER_PUBLIC_KEY", StringComparison.Ordinal);
}
