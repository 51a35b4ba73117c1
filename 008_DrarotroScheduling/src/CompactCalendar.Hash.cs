namespace Drarotro.Scheduling;

public partial class CompactCalendar
{
	/// <summary>
	/// Hashes the raw values that Equals compares, so equal calendars hash alike.
	/// </summary>
	private static int getHashCode(CompactDayWorkShifts[] standardShifts, CompactDayWorkShifts[] exceptions)
	{
		var hash = new HashCode();
		hash.Add(standardShifts.Length);
		foreach (var day in standardShifts)
			hash.Add(day.data);
		foreach (var day in exceptions)
			hash.Add(day.data);
		return hash.ToHashCode();
	}
}
