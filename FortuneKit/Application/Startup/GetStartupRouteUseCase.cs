/*
 * Picks the first screen at start. The very first start goes to the diagnostics (first-run)
 * screen and records that it did, so later starts skip it. After that an app that may not run
 * without a licence and is not activated goes to activation; everything else to the dashboard.
 */
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

/// <summary>起動時に最初に開く画面。</summary>
public enum StartupRoute
{
    Diagnostics,
    Activation,
    Dashboard,
}

/// <summary>起動時の画面を決める。</summary>
public sealed class GetStartupRouteUseCase(ILicenseManager licenseManager, IAppStateStore appState)
{
    /// <param name="allowTrialUsage">有効化しなくても（体験版として）使えるアプリか。</param>
    public StartupRoute Execute(bool allowTrialUsage)
    {
        var state = appState.Load();
        if (!state.FirstRunCompleted)
        {
            appState.Save(state with { FirstRunCompleted = true });
            return StartupRoute.Diagnostics;
        }
        if (!allowTrialUsage && !licenseManager.GetStatus().IsActivated) return StartupRoute.Activation;
        return StartupRoute.Dashboard;
    }
}
