namespace MayaPro.Application.Readings;

using MayaPro.Core.Domain;
using MayaPro.Core.RulesetsContract;

/// <summary>一生の側面別カレンダー。</summary>
public interface IMayaLifetimeComposer
{
    /// <summary>入口鑑定 + 流派設定から一生カレンダー文書を組む。</summary>
    MayaLifetimeDocument Compose(
        MayaReadingDocument reading,
        MayaProfileSettings settings);
}
/// <summary>鑑定の組成口。</summary>
public interface IMayaReadingComposer
{
    /// <summary>鑑定文書を組む。</summary>
    MayaReadingDocument Compose(MayaReadingRequest request);
}
