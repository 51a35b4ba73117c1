using System;
using System.Collections.Generic;
using Drarotro;
using Drarotro.Scheduling;
using Drarotro.Shared;
using UtilFs.Collections;
using Xunit;
using static Drarotro.Tests.Calendars;

namespace Drarotro.Tests;

public class EngineTests
{
    private const int None = int.MaxValue;
    private const int HasLag = 0x20000000, IsFinal = 0x08000000, Ignored = 0x40000000;

    private static ActivityInputs Act(int id, ActivityType type = ActivityType.TaskDependent, int predsOffset = -1,
        int actualStart = None, int actualFinish = None, int flags = 0, int calendarId = 0)
        => new(id, calendarId, actualStart, actualFinish, (predsOffset << 3) | (int)type, flags);

    private static RelationshipInputs Rel(int predId, RelationshipType type, int relId, int bits = HasLag | IsFinal)
        => new(predId, int.MinValue | bits | ((int)type << 25) | relId);

    private static ScheduleInputs<int> Inputs(ActivityInputs[] acts, RelationshipInputs[] rels, int[] lags, int dataDate = 0,
        LagCalendarMode mode = LagCalendarMode.PredecessorCalendar, int? projectCalendar = null,
        Dictionary<int, ExternalEarlyStartDate> external = null, Dictionary<int, (int, int)> suspensions = null)
    {
        var cals = new[] { new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base), new ReferenceProcessedCalendar(1, FullDays(), 0, Base) };
        return new ScheduleInputs<int>(mode, new(cals), new ReferenceProcessedCalendar(2, FullDays(), 0, Base), projectCalendar, dataDate,
            new(acts), new(rels), new(lags), new(new int[lags.Length]), external ?? new(), suspensions ?? new());
    }

    private static ForwardPassOutput Output(int dataDate, int[] remStarts, int[] remFinishes, int rels = 1)
        => new(dataDate, new(new int[remStarts.Length]), new(new int[remStarts.Length]), new(remStarts), new(remFinishes),
            new(new int[rels]), new(new bool[rels]), new(new ActivityRetainedAncestorFlags[remStarts.Length]));

    [Theory]
    // The predecessor works Monday 08:00-12:00; a 60-minute lag on its calendar ends at 14:00
    // after its finish and at 09:00 after its start.
    [InlineData(RelationshipType.FinishStart, 840, int.MinValue)]
    [InlineData(RelationshipType.StartStart, 540, int.MinValue)]
    [InlineData(RelationshipType.FinishFinish, int.MinValue, 840)]
    [InlineData(RelationshipType.StartFinish, int.MinValue, 540)]
    public void LogicalDatesFromALaggedPredecessor(RelationshipType type, int start, int finish)
    {
        var succ = Act(1, predsOffset: 0);
        var s = Inputs(new[] { Act(0), succ }, new[] { Rel(0, type, 0) }, new[] { 60 });
        var output = Output(0, new[] { 480, 0 }, new[] { 720, 0 });

        Assert.Equal((start, finish), Engine.computeLogicalDatesP6ProgressOverride(s, succ, output));
        Assert.Equal(start, output.actLogicalEarlyStarts.rawArrayUnsafe[1]);
        Assert.Equal(finish, output.actLogicalEarlyFinishes.rawArrayUnsafe[1]);
        Assert.Equal(Math.Max(start, finish), output.relDrivingDates.rawArrayUnsafe[0]);
        Assert.True(output.relDrivingDateIsActive.rawArrayUnsafe[0]);
        Assert.Equal(60, s.remLags.rawArrayUnsafe[0]);
    }

    [Fact]
    public void PlacesTheRemainingDuration()
    {
        var cal = new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base);
        var act = Act(1);
        // Pushed forward from the logical start: 120 working minutes from 14:00.
        Assert.Equal((840, 960), Engine.ds(0, act, cal, 120, false, 840, 0));
        // A later logical finish keeps the work just before it: Tuesday 15:00-17:00.
        Assert.Equal((1440 + 900, 1440 + 1020), Engine.ds(0, act, cal, 120, false, 840, 1440 + 1020));
        // Work never starts before the data date.
        Assert.Equal((1440 + 480, 1440 + 600), Engine.ds(1440 + 300, act, cal, 120, false, 0, 0));

        var stable = Act(1, flags: 32);
        var rnd = new Random(5);
        for (int i = 0; i < 2000; i++)
        {
            int dataDate = rnd.Next(0, 4000), start = rnd.Next(0, 8000), finish = rnd.Next(0, 8000), rem = rnd.Next(0, 2000);
            bool impulse = rnd.Next(3) == 0;
            var a = rnd.Next(2) == 0 ? act : stable;
            var ds = Engine.ds(dataDate, a, cal, rem, impulse, start, finish);
            Assert.Equal(ds, Engine.dp(dataDate, a, start, finish, cal, rem, impulse, null));
            Assert.Equal(ds, Engine.dw(dataDate, a, cal, rem, impulse, start, finish, null));
        }
    }

    [Fact]
    public void PlacingRulesForImpulsesAndStableFinishes()
    {
        var cal = new ReferenceProcessedCalendar(0, TwoShifts(), 0, Base);
        // Backing 240 minutes off Monday 17:00 reaches the 12:00 boundary: a start takes the
        // afternoon's 13:00, an impulse or a stable finish the morning's 12:00.
        Assert.Equal((780, 1020), Engine.ds(0, Act(1), cal, 240, false, 0, 1020));
        Assert.Equal((720, 1020), Engine.ds(0, Act(1), cal, 240, true, 0, 1020));
        Assert.Equal((720, 1020), Engine.ds(0, Act(1, flags: 32), cal, 240, false, 0, 1020));
        // More work than fits before the finish starts at the logical start instead.
        Assert.Equal((780, 1440 + 720), Engine.ds(0, Act(1), cal, 480, false, 750, 1020));
        // A stable finish starting in a gap keeps the next shift start; an impulse the last finish.
        Assert.Equal((780, 1440 + 720), Engine.ds(0, Act(1, flags: 32), cal, 480, false, 750, 1020));
        Assert.Equal((720, 1440 + 720), Engine.ds(0, Act(1), cal, 480, true, 750, 1020));
    }

    [Theory]
    // Lags run in working minutes from the predecessor's start: a zero lag keeps the 13:00 start,
    // one ending with the morning shift lands on its 12:00 finish, and one reaching back before
    // the calendar's first minute gives no date.
    [InlineData(780, 0, 780)]
    [InlineData(480, 240, 720)]
    [InlineData(540, -120, int.MinValue)]
    public void LagsRunInWorkingTime(int predStart, int lag, int date)
    {
        var succ = Act(1, predsOffset: 0);
        var s = Inputs(new[] { Act(0), succ }, new[] { Rel(0, RelationshipType.StartStart, 0) }, new[] { lag });
        var output = Output(0, new[] { predStart, 0 }, new[] { 1020, 0 });
        Engine.computeLogicalDatesP6ProgressOverride(s, succ, output);
        Assert.Equal(date, output.relDrivingDates.rawArrayUnsafe[0]);
    }

    [Fact]
    public void MilestonesUseTheDateTheyHave()
    {
        // A start milestone predecessor is linked from its start, a finish milestone from its finish.
        var succ = Act(1, predsOffset: 0);
        var output = Output(0, new[] { 480, 0 }, new[] { 720, 0 });
        var s = Inputs(new[] { Act(0, ActivityType.StartMilestone), succ }, new[] { Rel(0, RelationshipType.FinishStart, 0) }, new[] { 60 });
        Assert.Equal((540, int.MinValue), Engine.computeLogicalDatesP6ProgressOverride(s, succ, output));
        s = Inputs(new[] { Act(0, ActivityType.FinishMilestone), succ }, new[] { Rel(0, RelationshipType.StartFinish, 0) }, new[] { 60 });
        Assert.Equal((int.MinValue, 840), Engine.computeLogicalDatesP6ProgressOverride(s, succ, output));

        // A milestone successor keeps the later bound as its one date.
        Assert.Equal((250, int.MinValue), Engine.coerceAndStoreLogicalDates(output, Act(1, ActivityType.StartMilestone), 100, 250));
        Assert.Equal((int.MinValue, 250), Engine.coerceAndStoreLogicalDates(output, Act(1, ActivityType.FinishMilestone), 250, 100));
        Assert.Equal(RelationshipType.StartFinish, Engine.correctRelTypeForPredType(ActivityType.StartMilestone, RelationshipType.FinishFinish));
        Assert.Equal(RelationshipType.FinishFinish, Engine.correctRelTypeForPredType(ActivityType.FinishMilestone, RelationshipType.StartFinish));
        Assert.Equal(RelationshipType.StartStart, Engine.correctRelTypeForPredType(ActivityType.TaskDependent, RelationshipType.StartStart));
    }

    [Fact]
    public void ProgressOnThePredecessors()
    {
        // Four predecessors: finished Monday 12:00 (FS, 300-minute lag), started Monday 09:00
        // (SS, no lag), an ignored link, and an unstarted one (SS, no lag) planned Tuesday 08:00.
        var rels = new[] { Rel(0, RelationshipType.FinishStart, 0, HasLag), Rel(1, RelationshipType.StartStart, 1, 0),
            Rel(2, RelationshipType.FinishStart, 2, Ignored | HasLag), Rel(3, RelationshipType.StartStart, 3, IsFinal) };
        var succ = Act(4, predsOffset: 0);
        var acts = new[] { Act(0, actualStart: 480, actualFinish: 720), Act(1, actualStart: 540), Act(2), Act(3), succ };
        int dataDate = 1440 + 480;
        var s = Inputs(acts, rels, new[] { 300, 0, 60, 0 }, dataDate);
        var output = Output(dataDate, new[] { 0, 0, 0, 1920, 0 }, new[] { 720, 0, 9999, 0, 0 }, 4);
        output.relDrivingDates.rawArrayUnsafe[2] = 5;
        s.remLags.rawArrayUnsafe[2] = 5;

        // The lag runs 240 minutes on Monday afternoon and ends Tuesday 09:00.
        Assert.Equal((1440 + 540, int.MinValue), Engine.computeLogicalDatesP6ProgressOverride(s, succ, output));
        Assert.Equal(new[] { 1440 + 540, 540, int.MinValue, 1920 }, output.relDrivingDates.rawArrayUnsafe);
        Assert.Equal(new[] { true, false, false, true }, output.relDrivingDateIsActive.rawArrayUnsafe);
        Assert.Equal(new[] { 60, 0, 0, 0 }, s.remLags.rawArrayUnsafe);

        // Once the lag is worked off before the data date, its date no longer drives.
        s = Inputs(acts, rels, new[] { 200, 0, 60, 0 }, dataDate);
        Engine.computeLogicalDatesP6ProgressOverride(s, succ, output);
        Assert.False(output.relDrivingDateIsActive.rawArrayUnsafe[0]);
        Assert.Equal(0, s.remLags.rawArrayUnsafe[0]);
    }

    [Fact]
    public void ExternalStartsAndResumptionsRaiseTheStart()
    {
        var succ = Act(1, predsOffset: 0, flags: 3);
        var output = Output(0, new[] { 480, 0 }, new[] { 720, 0 });
        var s = Inputs(new[] { Act(0), succ }, new[] { Rel(0, RelationshipType.FinishStart, 0) }, new[] { 60 },
            external: new() { [1] = new ExternalEarlyStartDate(900) }, suspensions: new() { [1] = (100, 1000) });
        Assert.Equal((1000, int.MinValue), Engine.computeLogicalDatesP6ProgressOverride(s, succ, output));

        var alone = Act(1, flags: 2);
        s = Inputs(new[] { Act(0), alone }, new RelationshipInputs[0], new int[0], external: new() { [1] = new ExternalEarlyStartDate(900) });
        Assert.Equal((900, int.MinValue), Engine.computeLogicalDatesP6ProgressOverride(s, alone, output));
    }

    [Theory]
    // The data date is Monday 15:00. Finish-based lags run from the actual finish (12:00, 120
    // minutes worked since), start-based ones from the actual start (08:00, 360 minutes).
    [InlineData(RelationshipType.FinishStart, 360)]
    [InlineData(RelationshipType.FinishFinish, 360)]
    [InlineData(RelationshipType.StartStart, 120)]
    public void RemainingLag(RelationshipType type, int expected)
    {
        var rel = Rel(0, type, 0);
        var succ = Act(1);
        var s = Inputs(new[] { Act(0, actualStart: 480, actualFinish: 720), succ }, new[] { rel }, new[] { 480 }, 900);
        Assert.Equal(expected, Engine.computeRemainingLagWithInputs(s, succ, rel));
        // Nothing is left once both have finished, and all of it before the predecessor has begun.
        Assert.Equal(0, Engine.computeRemainingLagWithInputs(s, Act(1, actualFinish: 800), rel));
        // A started start milestone has no finish, so its lag runs from its start, as the forward pass takes it.
        var milestone = Inputs(new[] { Act(0, ActivityType.StartMilestone, actualStart: 480), succ }, new[] { rel }, new[] { 480 }, 900);
        Assert.Equal(120, Engine.computeRemainingLagWithInputs(milestone, succ, rel));
        s = Inputs(new[] { Act(0), succ }, new[] { rel }, new[] { 480 }, 900);
        Assert.Equal(480, Engine.computeRemainingLagWithInputs(s, succ, rel));
        Assert.Equal(0, Engine.computeRemainingLagWithInputs(s, succ, Rel(0, type, 0, IsFinal)));
        Assert.Equal(0, Engine.computeRemainingLagWithInputs(s, succ, Rel(0, type, 0, Ignored | HasLag)));
    }

    [Fact]
    public void LagCalendarFollowsTheMode()
    {
        var pred = Act(0, calendarId: 0);
        var succ = Act(1, calendarId: 1);
        ReferenceProcessedCalendar Lag(LagCalendarMode mode, int? project = null)
        {
            var s = Inputs(new[] { pred, succ }, new RelationshipInputs[0], new int[0], mode: mode, projectCalendar: project);
            var cal = Engine.getLagCalendar(s, pred, succ);
            Assert.Same(cal, Engine.getLagCalendarInline(s, pred, succ));
            return cal;
        }
        Assert.Equal(0, Lag(LagCalendarMode.PredecessorCalendar).Id);
        Assert.Equal(1, Lag(LagCalendarMode.SuccessorCalendar).Id);
        Assert.Equal(2, Lag(LagCalendarMode.TwentyFourHourCalendar).Id);
        Assert.Equal(1, Lag(LagCalendarMode.ProjectDefaultCalendar, 1).Id);
        Assert.Throws<InvalidOperationException>(() => Lag(LagCalendarMode.ProjectDefaultCalendar));
        Assert.Throws<Exception>(() => Lag((LagCalendarMode)7));
    }
}
