namespace MayaPro.Application.Readings;

/// <summary>鑑定の組成口。</summary>
public interface IMayaReadingComposer
{
    /// <summary>鑑定文書を組む。</summary>
    MayaReadingDocument Compose(MayaReadingRequest request);
}
