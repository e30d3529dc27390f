namespace FortuneKit.Application.Operations;

/// <summary>鑑定者プロフィールの保存先。</summary>
public interface IPractitionerProfileStore
{
    /// <summary>保存済みのプロフィール（未保存・読めないときは既定値）を返す。</summary>
    PractitionerProfile Load();

    /// <summary>プロフィールを保存する。</summary>
    void Save(PractitionerProfile profile);
}
