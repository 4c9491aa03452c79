using System;
using Xunit;
using ZalvaTro.PlayerViewWpf.Wayfinding;

namespace ZalvaTro.PlayerViewWpf.Tests
{
    /// <summary>
    /// The route container makes a new RouteAnimationManager for each route animation and starts it
    /// at once; the legs animate only while the manager is Running.
    /// </summary>
    public class RouteAnimationManagerTests
    {
        [Fact]
        public void Start_OnANewManager_RunsTheFirstCycle()
        {
            var manager = new RouteAnimationManager(new RouteAnimationTiming(TimeSpan.FromSeconds(2)))
            {
                RequestedCycleCount = 1
            };

            manager.Start();
            Assert.Equal(RouteAnimationState.Running, manager.State);

            manager.CompleteCycle();
            Assert.Equal(RouteAnimationState.Completed, manager.State);
        }
    }
}
