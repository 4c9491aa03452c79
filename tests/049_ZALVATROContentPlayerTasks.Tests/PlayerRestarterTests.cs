using System;
using System.Threading;
using ContentManager.DataModel;
using Xunit;
using ZALVATRO.ContentPlayerTasks;

public class PlayerRestarterTests
{
    [Fact]
    public void Restart_FiresOnTick_WhenIntervalFromLastStartHasPassed()
    {
        using var restarter = new PlayerRestarter();
        restarter.RestartInterval = TimeSpan.FromHours(1);
        restarter.LastPlayerStartTime = DateTime.Now - TimeSpan.FromHours(2);
        using var fired = new ManualResetEventSlim();
        restarter.Restart += (s, e) => fired.Set();
        restarter.Start();

        Assert.True(fired.Wait(TimeSpan.FromSeconds(10)));
        // the start time is reset to the tick, so the next interval counts from now
        Assert.True(DateTime.Now - restarter.LastPlayerStartTime < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void Restart_DoesNotFire_BeforeIntervalHasPassed()
    {
        using var restarter = new PlayerRestarter();
        restarter.RestartInterval = TimeSpan.FromHours(6);
        restarter.LastPlayerStartTime = DateTime.Now;
        var fired = false;
        restarter.Restart += (s, e) => fired = true;
        restarter.Start();

        Thread.Sleep(2500);
        Assert.False(fired);
    }

    [Fact]
    public void LastSetterChoosesTheRecurrenceMode()
    {
        using var restarter = new PlayerRestarter();
        restarter.RestartInterval = TimeSpan.FromHours(3);
        Assert.Equal(RecurringTimeType.Interval, restarter.RestartRecurrenceType);
        restarter.RestartTimeOfDay = TimeSpan.FromHours(4);
        Assert.Equal(RecurringTimeType.TimeOfDay, restarter.RestartRecurrenceType);
    }

    [Theory]
    [InlineData(-1.0)]
    [InlineData(24.0)]
    public void OutOfRangeTimes_AreRejected(double hours)
    {
        using var restarter = new PlayerRestarter();
        Assert.Throws<ArgumentException>(() => restarter.RestartInterval = TimeSpan.FromHours(hours));
        Assert.Throws<ArgumentException>(() => restarter.RestartTimeOfDay = TimeSpan.FromHours(hours));
    }
}
