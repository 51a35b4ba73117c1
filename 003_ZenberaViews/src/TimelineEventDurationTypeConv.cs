using System;
using System.ComponentModel;
using Zenbera.Shared;

namespace Zenbera.Views;
class TimelineEventDurationTypeConv : OneWayConv<TimelineEventDurationType, string> {
  /// <summary>
  /// Undefined enum values throw rather than showing text. Every phrase ends with a comma, so the
  /// bound text presumably continues with the event description.
  /// </summary>
  protected override string Convert(TimelineEventDurationType input) => input switch{
    TimelineEventDurationType.At => "At this time,",
    TimelineEventDurationType.DayFull => "On this day,",
    TimelineEventDurationType.DayPartial => "On this (partial) day,",
    TimelineEventDurationType.WeekFull => "During this week,",
    TimelineEventDurationType.WeekPartial => "During this (partial) week,",
    TimelineEventDurationType.Arbitrary => "During this interval,",
    _ => throw new InvalidEnumArgumentException()
  };
}
