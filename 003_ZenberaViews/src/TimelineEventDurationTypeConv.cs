/*
 * Turns a timeline event's duration type into a short phrase ending in a comma, so the text can
 * open a sentence about the event.
 */
using System;
using System.ComponentModel;
using Zenbera.Shared;

namespace Zenbera.Views;
class TimelineEventDurationTypeConv : OneWayConv<TimelineEventDurationType, string> {
  /// <summary>
  /// A value outside the six named cases, such as an integer cast to the enum, reaches the discard
  /// arm and throws.
  /// </summary>
  protected override string Convert(TimelineEventDurationType input) => input switch{
    TimelineEventDurationType.Instantaneous => "At this time,",
    TimelineEventDurationType.ExactDay => "On this day,",
    TimelineEventDurationType.PartialDay => "On this (partial) day,",
    TimelineEventDurationType.ExactWeek => "During this week,",
    TimelineEventDurationType.PartialWeek => "During this (partial) week,",
    TimelineEventDurationType.Interval => "During this interval,",
    _ => throw new InvalidEnumArgumentException()
  };
}
