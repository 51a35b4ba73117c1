/*
 * Packs a day's work shifts into one 64-bit value, and a calendar into arrays of such values, so
 * comparison, hashing and lookup work on plain integers. Each value holds a day offset from a base
 * date in its top 16 bits and one bit per half-hour block in its low 48 bits. A calendar keeps
 * seven weekday entries with offset zero plus dated exception entries. Lookups binary-search the
 * exceptions as raw ulongs, and Decompact turns both back into shift arrays.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.InteropServices;

namespace Drarotro.Scheduling;

public readonly struct CompactDayWorkShifts : IEquatable<CompactDayWorkShifts>, IComparable<CompactDayWorkShifts>
{
	/// <summary>
	/// Bit n of the low 48 bits is set when the half-hour block starting at minute 30*n is worked.
	/// </summary>
	internal readonly ulong data; // 16 bits++++++++++++++++------------------------------------------------
	                              //  base date                                        48 = media shift blocks
	
	internal CompactDayWorkShifts(int daysAfterBaseDate, WorkShift[] workShifts)
	{
		// The cast sign-extends negative offsets, so only offsets 0 to 65535 read back unchanged.
		ulong data = (ulong)daysAfterBaseDate << 48;
		foreach (var item in workShifts)
		{
			// Minutes are divided down to whole blocks, so a shift from 60 to 150 gives 2 and 5.
			// The masks 0b11 and 0b11111 XOR to 0b11100, marking blocks 2 to 4. OR-ing merges
			// overlapping shifts.
			var startPow2 = item.StartMinute / 30;
			var startMask = (1ul << startPow2) - 1;
			var endPow2 =  item.FinishMinute / 30;
			var endMask = (1ul << endPow2) - 1;
			data |= (startMask ^ endMask);
		}
		this.data = data;
		// 48 shift blocks is enough for the longest possible day (48 half hour blocks is 24 hours) 
	}

	/// <summary>
	/// With an empty mask this is the smallest value for the day, which the calendar uses as a
	/// search key.
	/// </summary>
	public CompactDayWorkShifts(int daysAfterBaseDate)
	{
		data = (ulong)daysAfterBaseDate << 48;
	}

	public int DaysAfterBaseDate => (int)(data >> 48);

	public bool Equals(CompactDayWorkShifts other) => data == other.data;
	public static bool operator ==(CompactDayWorkShifts left, CompactDayWorkShifts right) => left.data == right.data;
	public static bool operator !=(CompactDayWorkShifts left, CompactDayWorkShifts right) => left.data != right.data;
	public override int GetHashCode() => data.GetHashCode();

	public override bool Equals([NotNullWhen(true)] object? obj)
		=> obj is CompactDayWorkShifts shifts && Equals(shifts);

	/// <summary>
	/// Raw ordering sorts by day offset first, then by mask, which is the order the binary searches
	/// expect.
	/// </summary>
	public int CompareTo(CompactDayWorkShifts other) => data.CompareTo(other.data);

	public WorkShift[] DecompactShifts()
	{
		ulong bits = data & 0xFFFF_FFFF_FFFFul;
		int offset = 0;
		var shifts = new List<WorkShift>();

		while (true)
		{
			// Each pass takes the lowest run of set bits. For 0b11100, start is 2 and the inverted
			// trailing zeros give end 5, so the shift is 60 to 150. Shifting the run out and
			// adding it to offset keeps positions absolute. An empty mask yields 64 and ends the
			// loop. Touching shifts come back as one, so 0–60 and 60–120 decompact to 0–120.
			var start = BitOperations.TrailingZeroCount(bits);
			var end = start + BitOperations.TrailingZeroCount(~(bits >> start));
			if (start == 64)
				break;
			shifts.Add(new(30 * (start + offset), 30 * (end + offset)));
			bits >>= end;
			offset += end;
		}

		return shifts.ToArray();
	}

	public static CompactDayWorkShifts FromStandardDayShifts(DayOfWeek dayOfWeek, WorkShift[] workShifts)
		=> new(0, workShifts);

	public static CompactDayWorkShifts FromExceptionShifts(DateOnly date, WorkShift[] workShifts, DateOnly exceptionBaseDate)
		=> new(date.DayNumber - exceptionBaseDate.DayNumber, workShifts);
}

public partial class CompactCalendar : IEquatable<CompactCalendar>
{
	private readonly CompactDayWorkShifts[] standardShifts;
	private readonly CompactDayWorkShifts[] exceptions;
	private readonly int hashCode;

	public CompactCalendar(CompactDayWorkShifts[] standardShifts, CompactDayWorkShifts[] exceptions)
	{
		this.standardShifts = standardShifts;
		this.exceptions = exceptions;
		// The hash is cached once and the arrays are stored, not copied, so they are expected to
		// stay unchanged afterward.
		hashCode = getHashCode(standardShifts, exceptions);
	}

	public CompactCalendar(Calendar calendar, DateOnly exceptionBaseDate)
	{
		var standard = new CompactDayWorkShifts[7];
		for (int i = 0; i < 7; i++)
		{
			standard[i] = new(0, calendar.StandardShifts[i]);
		}

		var exceptions = new CompactDayWorkShifts[calendar.Exceptions.Length];
		for (int i = 0; i < calendar.Exceptions.Length; i++)
		{
			var x = calendar.Exceptions[i];
			// Exceptions keep input order, so they must already be sorted by date for the binary
			// searches to work.
			exceptions[i] = new(x.Date.DayNumber - exceptionBaseDate.DayNumber, x.Shifts);
		}

		this.standardShifts = standard;
		this.exceptions = exceptions;
		this.hashCode = getHashCode(standard, exceptions);
	}

	public CompactDayWorkShifts[] StandardShifts => standardShifts;
	public CompactDayWorkShifts[] Exceptions => exceptions;

	/// <summary>
	/// Standard entries are indexed by DayOfWeek value, Sunday at 0.
	/// </summary>
	public bool HasStandardWorkShifts(DayOfWeek day, WorkShift[] shifts)
		=> standardShifts[(int)day].data == new CompactDayWorkShifts(0, shifts).data;

	public bool HasException(DateOnly date, WorkShift[] shifts, DateOnly exceptionBaseDate)
	{
		var lookFor = new CompactDayWorkShifts(date.DayNumber - exceptionBaseDate.DayNumber, shifts);
		// A match needs both the day and the exact shift mask.
		return MemoryMarshal.Cast<CompactDayWorkShifts, ulong>(exceptions.AsSpan()).BinarySearch(lookFor.data) >= 0;
	}

	public CompactDayWorkShifts GetStandardWorkShifts(DayOfWeek day)
		=> standardShifts[(int)day];

	/// <returns>True, if these are shifts from an exception, false if standard shifts</returns>
	public (CompactDayWorkShifts Shifts, bool) GetCompactShiftsOnDate(DateOnly date, DateOnly exceptionBaseDate)
	{
		var daysAfterBaseDate = date.DayNumber - exceptionBaseDate.DayNumber;
		var lookFor = new CompactDayWorkShifts(daysAfterBaseDate);
		// Any exception for this day sorts at or just after the key. For example, with offset 3,
		// an entry (3<<48)|0b1100 lands at ~i.
		var i = MemoryMarshal.Cast<CompactDayWorkShifts, ulong>(exceptions.AsSpan()).BinarySearch(lookFor.data);

		// Exception on exactly this day
		if (i >= 0)
			return (exceptions[i], true);

		// Exception after date (if any, because negative value <i> returned from BinarySearch is the bitwise complement of the next larger value;
		// e.g. in a collection {_ _ _ #1 #2 _ _}, querying #0.5 'index' is 3, querying _ 'index' is 5, querying #5 'index' is 7)
		var j = ~i;
		if (j < exceptions.Length)
		{
			var e = exceptions[j];
			if (e.DaysAfterBaseDate == daysAfterBaseDate)
				return (e, true);

			// Standard shifts for date
			return (standardShifts[(int)date.DayOfWeek], false);
		}

		// Standard shifts for day (no shifts after date)
		return (standardShifts[(int)date.DayOfWeek], false);
	}


	public bool Equals(CompactCalendar? other)
	{
		var spanStandard = MemoryMarshal.Cast<CompactDayWorkShifts, ulong>(standardShifts.AsSpan());
		var spanOtherStandard = MemoryMarshal.Cast<CompactDayWorkShifts, ulong>(other!.standardShifts.AsSpan());
		var spanExceptions = MemoryMarshal.Cast<CompactDayWorkShifts, ulong>(exceptions.AsSpan());
		var spanOtherExceptions = MemoryMarshal.Cast<CompactDayWorkShifts, ulong>(other!.exceptions.AsSpan());

		return spanStandard.SequenceEqual(spanOtherStandard)
		    && spanExceptions.SequenceEqual(spanOtherExceptions);
	}

	public override int GetHashCode() => hashCode;

	public (WorkShift[][] standard, CalendarException[] exceptions) Decompact(DateOnly exceptionBaseDate)
	{
		var standardShifts = new WorkShift[7][];
		for (int i = 0; i < standardShifts.Length; i++)
		{
			standardShifts[i] = this.standardShifts[i].DecompactShifts();
		}

		var exceptions = new CalendarException[this.exceptions.Length];
		for (int i = 0; i < exceptions.Length; i++)
		{
			// Dates are rebuilt from the stored offset.
			var date = exceptionBaseDate.AddDays(this.exceptions[i].DaysAfterBaseDate);
			var shifts = this.exceptions[i].DecompactShifts();
			exceptions[i] = new(date, shifts, false);
		}

		return (standardShifts, exceptions);
	}
}
