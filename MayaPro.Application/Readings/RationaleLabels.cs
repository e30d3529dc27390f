/*
 * Turns calendar data into fixed Japanese display strings so that every reading words them the
 * same way. Most methods are pure switches or string formatting. The methods that take
 * IMayaMasterProvider index its Seals, Tones, Wavespells and Castles lists with a 1-based number
 * minus one. RelationLabel reads its wording from the text repository and falls back to 関係. Card
 * combines these labels into one MayaKinCard per kin.
 */
using MayaPro.Core.Domain;
using MayaPro.Core.Services;
using MayaPro.Text;

namespace MayaPro.Application.Readings;

/// <summary>
/// 診断の根拠を日本語ラベルに直す道具。
/// 全部の読みで同じ言い方にしておくための一か所。
/// </summary>
public static class RationaleLabels
{
	// ------------------------------------------------------------------
	// 色（名前の決まっているもの）
	// ------------------------------------------------------------------

    public static string ColorName(Color color) => color switch
    {
        Color.Red => "赤",
        Color.White => "白",
        Color.Blue => "青",
        _ => "黄",
    };

	// ------------------------------------------------------------------
	// キン・音・ウェイブスペル・城（名前のない番号は、番号そのものを言う）
	// ------------------------------------------------------------------

    public static string KinLabel(int kinNumber) => $"キン{kinNumber}";

    public static string ToneLabel(int toneNo, string toneName) => $"音{toneNo}（{toneName}）";

    /// <summary>
    /// The seal name comes from Seals[SealNo - 1], so SealNo must be 1-based and within that list.
    /// For example, seal 1 reads the first entry.
    /// </summary>
    public static string AiKinLabel(Kin kin, IMayaMasterProvider master) => $"KIN{kin.Number}（音{kin.ToneNo}・{master.Seals[kin.SealNo - 1].Name}）";

    /// <summary>
    /// Does two lookups: Wavespells[waveNo - 1] gives a SealNo, and that SealNo then indexes Seals.
    /// The wave is therefore named after its seal, so waveNo 1 reads Wavespells[0] and then that
    /// seal's name.
    /// </summary>
    public static string WavespellLabel(int waveNo, IMayaMasterProvider master) => $"第{waveNo}ウェイブスペル（{master.Seals[master.Wavespells[waveNo - 1].SealNo - 1].Name}の波）";

    /// <summary>
    /// The castle's Color, Direction and Theme are formatted by their own ToString, not through
    /// ColorName.
    /// </summary>
    public static string CastleLabel(Castle castle) => $"{castle.Color}の城（{castle.Direction}・{castle.Theme}）";

	/// <summary>段階（"起"/"承"/"転"/"結"）に、その意味を足して言う。</summary>
    public static string PhaseLabel(string phase) => phase switch
    {
        "起" => "起（はじまりの段階）",
        "承" => "承（育てる段階）",
        "転" => "転（変化の段階）",
        _ => "結（まとめの段階）",
    };

    /// <summary>
    /// Any mode other than JpStandard is labelled as the strict mode.
    /// </summary>
    public static string LeapModeLabel(LeapMode mode) => mode is LeapMode.JpStandard ? "日本標準方式" : "ドリームスペル厳密方式";

    /// <summary>
    /// Swaps between the two modes; any value other than JpStandard maps to JpStandard.
    /// </summary>
    public static LeapMode OtherLeapMode(LeapMode mode) => mode is LeapMode.JpStandard ? LeapMode.DreamspellStrict : LeapMode.JpStandard;

    /// <summary>
    /// 2つキンのつながり方のラベル。言い方は text の label から取る（同じ内容を二箇所に書かない）。
    /// </summary>
    public static string RelationLabel(KinRelation relation, MayaTextRepository text) =>
        text.FindRelation(MayaTextKeys.RelationKey(relation))?.Label ?? "関係";

    /// <summary>傾向スコアの内訳に出す、関係と同キンの短い言い方。</summary>
    public static string ShortRelationLabel(KinRelation relation) => relation switch
    {
        KinRelation.SameKin => "同キン",
        KinRelation.Antipode => "反対",
        KinRelation.Occult => "神秘",
        KinRelation.Guide => "ガイド",
        KinRelation.Analog => "類似",
        KinRelation.SameSeal => "同紋章",
        KinRelation.SameTone => "同音",
        KinRelation.ComplementTone => "補完音",
        KinRelation.SameColor => "同色",
        KinRelation.SameWavespell => "同波",
        _ => "—",
    };

    /// <summary>
    /// Any value other than Same or Complement is labelled as adjacent.
    /// </summary>
    public static string ColorRelationLabel(ColorRelation r) => r switch
    {
        ColorRelation.Same => "同じ色",
        ColorRelation.Complement => "補色",
        _ => "隣り合う色",
    };

    /// <summary>
    /// Complement means the two tones add up to 14, for example tone 3 with tone 11.
    /// </summary>
    public static string ToneRelationLabel(ToneRelation r) => r switch
    {
        ToneRelation.Same => "同じ音",
        ToneRelation.Complement => "補完の音（合計14）",
        _ => "同音でも補完でもない",
    };

	/// <summary>傾向スコアの値で出す「level」3段階。</summary>
	/// <remarks>
	/// high = 75 以上 / mid = 55–74 / low = 55 未満。
	/// </remarks>
    public static string ScoreLevel(int score) => score switch
    {
        >= 75 => "high",
        >= 55 => "mid",
        _ => "low",
    };

    /// <summary>
    /// Expects ScoreLevel output. Any string other than "high" or "mid" gets the low label.
    /// </summary>
    public static string ScoreLevelLabel(string level) => level switch
    {
        "high" => "結びつきが強め",
        "mid" => "ほどよいバランス",
        _ => "歩み寄りで育つ",
    };

	/// <summary>
	/// その紋章が、神託群（あなた自身・ガイド・類似・反対・神秘）の中のどれにあたるかを答える。
	/// </summary>
    public static string SealLevelRelation(Oracle oracle, int sealNo)
    {
        // The checks run in this fixed order and the first match wins, so Destiny is reported
        // ahead of the others if oracle members share a seal. The returned strings feed
        // MonthRelationKey and SealLevelRelationLabel.
        if (oracle.Destiny.SealNo == sealNo) return "SameSeal";
        if (oracle.Guide.SealNo == sealNo) return "Guide";
        if (oracle.Analog.SealNo == sealNo) return "Analog";
        if (oracle.Antipode.SealNo == sealNo) return "Antipode";
        if (oracle.Occult.SealNo == sealNo) return "Occult";
        return "None";
    }

    /// <summary>
    /// 神託群の中のどれにあたるかのラベル。
    /// 当てはまらない場合は「特別な関係なし」を返す。
    /// </summary>
    public static string SealLevelRelationLabel(string sealLevelRelation, MayaTextRepository text) => sealLevelRelation switch
    {
        "SameSeal" => "同じ紋章",
        "Guide" => "ガイドの紋章",
        "Analog" => "類似の紋章",
        "Antipode" => "反対の紋章",
        "Occult" => "神秘の紋章",
        _ => "特別な関係なし",
    };

    /// <summary>「2030年6月2日」の形（月・日はゼロ詰めしない）。</summary>
    public static string DateLabel(DateOnly d) => $"{d.Year}年{d.Month}月{d.Day}日";

	/// <summary>1つキンを、Webなどで絵や色にしやすいまとまりに直す（<see cref="MayaKinCard"/>）。</summary>
	public static MayaKinCard Card(Kin k, IMayaMasterProvider master)
	{
		// Tones and Castles are indexed in the same 1-based way. The card's SealNo, ToneNo and
		// CastleNo are taken from the master entries, not copied from the kin.
		var seal = master.Seals[k.SealNo - 1];
		var tone = master.Tones[k.ToneNo - 1];
		var castle = master.Castles[k.CastleNo - 1];
		return new MayaKinCard {
			KinNumber = k.Number,
			KinLabel = KinLabel(k.Number),
			SealNo = seal.No,
			SealName = seal.Name,
			SealReading = seal.Reading,
			ToneNo = tone.No,
			ToneName = tone.Name,
			ToneLabel = ToneLabel(tone.No, tone.Name),
			ColorName = ColorName(k.Color),
			WavespellNo = k.WavespellNo,
			WavespellLabel = WavespellLabel(k.WavespellNo, master),
			CastleNo = castle.No,
			CastleLabel = CastleLabel(castle),
			IsGap = k.IsGap,
			GapLabel = k.IsGap ? "黒キン" : "—",
			AiLabel = AiKinLabel(k, master),
		};
	}
}
