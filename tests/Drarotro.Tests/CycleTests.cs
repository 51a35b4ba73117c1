/*
 * Checks EngineHelpers.DetectCycle on small networks built from activity types and predecessor
 * index lists, expecting each loop as a closed path that begins and ends on the same activity, or
 * None when the links form no loop.
 */
using Drarotro;
using Drarotro.Cs;
using Drarotro.Scheduling;
using UtilFs.Collections;
using Xunit;

namespace Drarotro.Tests;

public class CycleTests
{
    /// <summary>
    /// Keeps index order, so predecessor lists can name activities by position.
    /// </summary>
    private static Activity[] Acts(params ActivityType[] types) => System.Array.ConvertAll(types, t => new Activity(t));

    /// <summary>
    /// preds[i] lists the predecessor indices of activity i; each index becomes a Relationship.
    /// </summary>
    private static Schedule Network(Activity[] acts, params int[][] preds)
        => new(new(acts), new(System.Array.ConvertAll(preds, p => System.Array.ConvertAll(p, i => new Relationship(i)))));

    [Fact]
    public void FindsALoop()
    {
        // 0 depends on 1, 1 on 2 and 2 on 0; 3 hangs off the loop.
        var a = Acts(ActivityType.TaskDependent, ActivityType.TaskDependent, ActivityType.FinishMilestone, ActivityType.TaskDependent);
        var cycle = EngineHelpers.DetectCycle(Network(a, new[] { 1 }, new[] { 2 }, new[] { 0 }, new[] { 0 }));
        Assert.True(cycle.IsSome);
        Assert.Equal(new[] { a[0], a[2], a[1], a[0] }, cycle.Item);
        // 1 is pushed by both 0 and 2; the loop 0 <- 2 <- 1 <- 0 lists it once.
        Assert.Equal(new[] { a[0], a[1], a[2], a[0] }, EngineHelpers.DetectCycle(Network(a, new[] { 1, 2 }, new[] { 0 }, new[] { 1 })).Item);

        // Activity 2 has no predecessors, so the links 1 and 2 into 0, 2 into 1, and 0 and 2 into
        // 3 close no loop.
        Assert.True(EngineHelpers.DetectCycle(Network(a, new[] { 1, 2 }, new[] { 2 }, new int[0], new[] { 0, 2 })).IsNone);
        Assert.True(EngineHelpers.DetectCycle(Network(new Activity[0])).IsNone);
    }

    [Fact]
    public void LevelOfEffortAndSummariesBreakLoops()
    {
        var loe = Acts(ActivityType.TaskDependent, ActivityType.LevelOfEffort);
        // The same two-activity loop goes unreported once one side is LevelOfEffort or WBSSummary.
        Assert.True(EngineHelpers.DetectCycle(Network(loe, new[] { 1 }, new[] { 0 })).IsNone);
        var wbs = Acts(ActivityType.WBSSummary, ActivityType.TaskDependent);
        Assert.True(EngineHelpers.DetectCycle(Network(wbs, new[] { 1 }, new[] { 0 })).IsNone);
        // A self-link is a loop of one.
        var self = Acts(ActivityType.TaskDependent);
        Assert.Equal(new[] { self[0], self[0] }, EngineHelpers.DetectCycle(Network(self, new[] { 0 })).Item);
    }
}
