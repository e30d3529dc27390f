/*
 * The premium gate as the program applies it: the reading's deep dives come from the premium
 * library only while PremiumReadingLibrary.Enabled is on (the desktop app sets it from the edition).
 * The switch is process-wide, so this class runs alone and puts the previous value back.
 */
using MayaPro.Application.Readings;
using MayaPro.Text.Library;
using static MayaPro.Tests.Application.AppSamples;

namespace MayaPro.Tests.Application;

[CollectionDefinition(nameof(PremiumSwitch), DisableParallelization = true)]
public sealed class PremiumSwitch;

[Collection(nameof(PremiumSwitch))]
public class PremiumGateTests
{
    [Fact]
    public void Reading_deep_dives_are_hidden_while_the_premium_library_is_off()
    {
        var request = new MayaReadingRequest(Sample, BaseDate: BaseDate, Settings: Jp);
        var previous = PremiumReadingLibrary.Enabled;
        try
        {
            PremiumReadingLibrary.Enabled = false;
            Assert.Empty(MayaReadingComposer.CreateDefault().Compose(request).DeepDives);

            PremiumReadingLibrary.Enabled = true;
            Assert.NotEmpty(MayaReadingComposer.CreateDefault().Compose(request).DeepDives);
        }
        finally
        {
            PremiumReadingLibrary.Enabled = previous;
        }
    }
}
