/*
 * Exercises the structural equality, ordering, hashing and printing of the EPPM API response
 * records, built from fixed field values. Same requires two records to match on every equality,
 * comparison and hash path; Before requires a strict order both ways, through CompareTo and
 * through the structural comparer. The records compare their fields in declaration order, as text.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Xunit;
using static Drarotro.EppmApi.ApiResponse;

namespace Drarotro.Tests;

public class EppmTests
{
    /// <summary>
    /// Each time string is split at '-' into start and finish; a day given no times gets a null
    /// (None) WorkTime rather than an empty array.
    /// </summary>
    private static ApiStandardWorkHours Hours(string day, params string[] times)
        => new(day, times.Length == 0 ? null : FSharpOption<ApiWorkTime[]>.Some(Array.ConvertAll(times, t => new ApiWorkTime(t.Split('-')[0], t.Split('-')[1]))));

    /// <summary>
    /// Only Monday's first shift and the comma-separated holiday list vary, so every comparison in
    /// the tests turns on those two fields.
    /// </summary>
    private static ApiCalendar Calendar(string mondayTimes = "08:00-12:00", string holiday = "2024-01-03")
        => new("11", "Standard", "Global",
            new[] { new ApiStandardWorkWeek(new[] { Hours("Monday", mondayTimes, "13:00-17:00"), Hours("Sunday") }) },
            new[] { new ApiHolidayOrExceptions(Array.ConvertAll(holiday.Split(','), d => new ApiHolidayOrException(d, null))) },
            null, "8", "172", "40", "2000", null, null);

    /// <summary>
    /// Builds an ApiActivity through its 28-string constructor by reflection; every field is "v"
    /// plus its index except the one at changed, so a test can vary one field, and -1 varies none.
    /// </summary>
    private static ApiActivity Activity(int changed = -1, string value = "x")
    {
        var f = new string[28];
        for (int i = 0; i < 28; i++) f[i] = i == changed ? value : "v" + i;
        return (ApiActivity)Activator.CreateInstance(typeof(ApiActivity), f);
    }

    private static void Same<T>(T a, T b) where T : IComparable<T>, IStructuralEquatable
    {
        Assert.True(a.Equals(b));
        Assert.True(a.Equals((object)b));
        Assert.True(a.Equals(b, StructuralComparisons.StructuralEqualityComparer));
        Assert.Equal(0, a.CompareTo(b));
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.Equal(a.GetHashCode(StructuralComparisons.StructuralEqualityComparer), b.GetHashCode(StructuralComparisons.StructuralEqualityComparer));
    }

    /// <summary>a sorts before b, and the two are unequal.</summary>
    private static void Before<T>(T a, T b) where T : IComparable<T>, IStructuralComparable
    {
        Assert.False(a.Equals(b));
        Assert.True(a.CompareTo(b) < 0);
        Assert.True(b.CompareTo(a) > 0);
        Assert.True(a.CompareTo(b, StructuralComparisons.StructuralComparer) < 0);
        Assert.True(b.CompareTo(a, StructuralComparisons.StructuralComparer) > 0);
    }

    [Fact]
    public void RecordsCompareEquateAndHashByTheirFields()
    {
        Same(Calendar(), Calendar());
        // Times compare as strings, so "07:00" sorts before "08:00"; an earlier holiday string
        // likewise sorts first.
        Before(Calendar("07:00-12:00"), Calendar());
        Before(Calendar(holiday: "2024-01-02"), Calendar());
        // Nested arrays of other lengths (two holidays against one) order instead of throwing.
        Assert.True(Calendar().CompareTo(Calendar(holiday: "2024-01-03,2024-01-04")) < 0);

        Same(new ApiRelationship("1", "a", "b", "p", "p", "FS", "0"), new ApiRelationship("1", "a", "b", "p", "p", "FS", "0"));
        // Lag values compare as text, so "10" sorts before "2".
        Before(new ApiRelationship("1", "a", "b", "p", "p", "FS", "10"), new ApiRelationship("1", "a", "b", "p", "p", "FS", "2"));

        Same(new ApiWbs("5", "1.2", "Design", "4", "p", "10"), new ApiWbs("5", "1.2", "Design", "4", "p", "10"));
        // A null field sorts before a non-null one in the same position.
        Before(new ApiWbs("5", "1.2", "Design", null, "p", "10"), new ApiWbs("5", "1.2", "Design", "4", "p", "10"));
        // Any record sorts after null.
        Assert.Equal(1, new ApiWbs("5", null, null, null, null, null).CompareTo(null));
        // Equals against an object of another type returns false rather than throwing.
        Assert.False(new ApiWbs("5", null, null, null, null, null).Equals((object)"5"));

        Same(Activity(), Activity());
        // The first field decides in either direction; later fields only break ties.
        Before(Activity(0, "a"), Activity());
        // The first fields "a" and "v0" decide the order even though the second fields differ the
        // other way.
        Before(Activity(0, "a"), Activity(1, "a"));
        // With all earlier fields tied, "a" sorts before "v27" in the last field.
        Before(Activity(27, "a"), Activity());
        Before(Activity(12, "a"), Activity());
    }

    [Fact]
    public void RecordsPrintTheirFields()
    {
        // ToString prints one field per line, strings quoted and null fields as null.
        Assert.Equal("{ ObjectId = \"5\"\n  Code = \"1.2\"\n  Name = \"Design\"\n  ParentObjectId = null\n  ProjectObjectId = \"p\"\n  SequenceNumber = \"10\" }",
            new ApiWbs("5", "1.2", "Design", null, "p", "10").ToString());
        var text = Calendar().ToString();
        Assert.StartsWith("{ ObjectId = \"11\"\n  Name = \"Standard\"\n  Type = \"Global\"\n  StandardWorkWeek = [|", text);
        Assert.Contains("WorkTime = Some [|{ Start = \"08:00\"", text);
        Assert.EndsWith("HoursPerYear = \"2000\"\n  ProjectId = null\n  ProjectObjectId = null }", text);
    }
}
