using MayaPro.Core.Domain;

namespace MayaPro.Core.RulesetsContract;

/// <summary>versionID 付き版切り替え設定（Rulesets 配下を差し替えるための契約）。</summary>
public sealed record MayaProfileSettings(
    string RulesetId,
    string Version,
    string DisplayName,
    MayaSystem System,
    LeapMode LeapMode,
    Feb29Policy Feb29Policy);

/// <summary>プロファイル生成の入力（対象者＋使用版の設定）。</summary>
public sealed record MayaProfileRequest(ReadingSubject Subject, MayaProfileSettings Settings);
