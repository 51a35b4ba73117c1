/*
 * Relays schedule updates to subscribers: each Update method raises its event with the value it is
 * given, and does nothing when no handler is attached.
 */
using System;
using Zenbera.Shared;

namespace Zenbera.Views;

public class ScheduleDetailsController
{
    public event Action<ScheduleInfoTrends> TrendsChanged;
    public void UpdateTrends(ScheduleInfoTrends newTrends)
    {
        TrendsChanged?.Invoke(newTrends);
    }

    public event Action<ScheduleInfoValues>? CurrentInfoChanged;
    public void UpdateCurrentInfo(ScheduleInfoValues newInfo)
    {
        CurrentInfoChanged?.Invoke(newInfo);
    }
}
