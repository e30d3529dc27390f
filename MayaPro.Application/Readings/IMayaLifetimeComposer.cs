namespace MayaPro.Application.Readings;

/// <summary>
/// 年回りのキン表と本文を組み立てる契約。
/// 年回り行は 0〜104 歳の全年。区切り（第1〜8期）は表示用の段組み。
/// </summary>
public interface IMayaLifetimeComposer
{
    /// <summary>年回りのキン表を組み立てる。</summary>
    MayaLifetimeDocument Compose(MayaReadingDocument reading, MayaPro.Core.RulesetsContract.MayaProfileSettings settings);
}
