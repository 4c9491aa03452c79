using System;
using Xunit;
using ZALVATRO.ContentPlayerTasks;

public class UploadTimeCheckerTests
{
    [Fact]
    public void FirstUploadOfARun_WaitsBetweenAMinuteAndTheInterval_LaterOnesTheFullInterval()
    {
        var start = DateTime.UtcNow;
        var checker = new UploadTimeChecker(TimeSpan.FromMinutes(10), start, "test");

        // nothing uploaded in this run yet (the last upload is from before the start)
        Assert.False(checker.Check(start.AddSeconds(59), start.AddDays(-1)));
        Assert.True(checker.Check(start.AddMinutes(10).AddSeconds(1), DateTime.MinValue));

        var last = start.AddMinutes(20);
        Assert.False(checker.Check(last.AddMinutes(10), last));
        Assert.True(checker.Check(last.AddMinutes(10).AddSeconds(1), last));
    }
}
