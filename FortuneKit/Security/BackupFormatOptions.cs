/*
 * The app's backup format: the product id that doubles as the magic at the head of the encrypted
 * payload, the name written into the manifest, and the base of the zip file name.
 */
namespace FortuneKit.Security;

/// <summary>バックアップファイルの書式。</summary>
/// <param name="ProductId">書式の識別子（暗号化データの先頭に置く Magic）。</param>
/// <param name="ProductDisplayName">マニフェストに記す製品名。</param>
/// <param name="ZipFileBaseName">バックアップ ZIP のファイル名の先頭。</param>
public sealed record BackupFormatOptions(string ProductId, string ProductDisplayName, string ZipFileBaseName)
{
    /// <summary>暗号化データの先頭に置く識別子（<see cref="ProductId"/> と同じもの）。</summary>
    public string Magic => ProductId;
}
