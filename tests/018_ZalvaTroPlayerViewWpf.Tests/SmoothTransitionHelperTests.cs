using System;
using System.Threading;
using Xunit;
using ZalvaTro.PlayerViewWpf.Text;

namespace ZalvaTro.PlayerViewWpf.Tests
{
    /// <summary>
    /// The scrolling ticker places its text at SmoothTransitionHelper.CurrentValue on every frame.
    /// </summary>
    public class SmoothTransitionHelperTests
    {
        [Fact]
        public void CurrentValue_MovesLinearlyWithElapsedTime_AndStopsAtTheEnd()
        {
            // -200 to 800 over 10 s: 0.1 per millisecond.
            var helper = new SmoothTransitionHelper { StartValue = -200, EndValue = 800, Duration = TimeSpan.FromSeconds(10) };
            Assert.Equal(-200, helper.CurrentValue);

            helper.Start();
            Thread.Sleep(30);
            helper.Stop();
            Assert.Equal(-200 + 0.1 * helper.ElapsedMilliseconds, helper.CurrentValue, 6);
            Assert.False(helper.DurationHasElapsed);

            helper.Duration = TimeSpan.FromMilliseconds(1);
            Assert.True(helper.DurationHasElapsed);
            Assert.Equal(800, helper.CurrentValue);
        }

        [Fact]
        public void ZeroDuration_GivesNoMovementAndHasElapsedAtOnce()
        {
            var helper = new SmoothTransitionHelper { StartValue = 5, EndValue = 50, Duration = TimeSpan.Zero };
            Assert.True(helper.DurationHasElapsed);
            Assert.Equal(5, helper.CurrentValue);
        }
    }
}
