/*
 * Builds the text of a WPF TextBlock from a timeline event description object attached through the
 * Description property. Setting that property runs DescriptionPropertyChanged, which clears the
 * block's inlines and then appends sentence fragments chosen by the new value's concrete type,
 * with one switch case per description kind. Key values are set apart as Runs, either in medium
 * weight with darkHighlightBrush or in normal weight through getRun, while connecting phrases go
 * in as plain strings. Progress intervals go through a local function that builds a sentence from
 * counts of delayed and accelerated activities. Dates are formatted by Helpers, and the only
 * shared state is the two static fields, the registered property and the brush.
 */
using Zenbera.Shared;
using Microsoft.FSharp.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Zenbera.Views
{
    /// <summary>
    /// Every member is static; the class is used only through the attached Description property,
    /// and only TextBlock targets react to it.
    /// </summary>
    class TimelineEventDescriptionGenerator
    {
        /// <summary>
        /// Registers the attached Description property with a null default and
        /// DescriptionPropertyChanged as its callback, so the text is rebuilt whenever the WPF
        /// property system sees the effective value change; setting it on an element that is not a
        /// TextBlock stores the value but produces no text.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.RegisterAttached("Description",
                                                                    typeof(ITimelineEventDescription),
                                                                    typeof(TimelineEventDescriptionGenerator),
                                                                    new FrameworkPropertyMetadata(null, DescriptionPropertyChanged));

        /// <summary>
        /// Standard attached-property setter, the form that XAML and code use to assign a
        /// description; the change callback does all the rendering.
        /// </summary>
        public static void SetDescription(DependencyObject textBlock, ITimelineEventDescription value)
        {
            textBlock.SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// Returns null when no description was set, since the registered default is null.
        /// </summary>
        public static ITimelineEventDescription GetDescription(DependencyObject textBlock)
        {
            return (ITimelineEventDescription)textBlock.GetValue(DescriptionProperty);
        }

        /// <summary>
        /// a color that contrasts with our used of the color white for the background (esp. for approaching W3C recommended contrast ratios)
        /// </summary>
        private static System.Windows.Media.Brush darkHighlightBrush = BrushCache.GetSolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0x11, 0x11, 0x11));

        /// <summary>
        /// Makes a normal-weight Run with no Foreground of its own, so it takes the TextBlock's
        /// colour; used for counts, durations, dates, WBS entries and names that stand apart
        /// without the darker highlight brush.
        /// </summary>
        private static Run getRun(string text)
        {
            var run = new Run
            {
                Text = text,
                FontWeight = FontWeights.Normal,
            };
            return run;
        }

        /// <summary>
        /// Thin wrappers that keep the many date calls below short; the formatting itself is done
        /// by Helpers.
        /// </summary>
        private static string p6Date(DateTime dt) => Helpers.getP6DateStringNoLeadingZero(dt);
        private static string p6DateTime(DateTime dt) => Helpers.getP6DateTimeStringNoLeadingZero(dt);

        /// <summary>
        /// Rebuilds the TextBlock's inlines from scratch on every change: the old inlines are
        /// cleared first, so text never piles up across changes, and a null or unmatched new value
        /// leaves the block empty. An exception thrown while building, such as from the
        /// duration-type switch, leaves only what had been appended by then.
        /// </summary>
        private static void DescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets other than TextBlock are left untouched; the pattern also binds textBlock
            // for the rest of the method.
            if (!(d is TextBlock textBlock))
                return;
            var inl = textBlock.Inlines;
            // Must come before any Add below; without it each new description would be appended
            // after the previous one's text.
            inl.Clear();

            // Builds the progress sentence in a fixed order: a lead phrase from the duration type,
            // then either one of two early-exit sentences or up to four clauses (critical delays,
            // critical accelerations, other changed activities, net effect). It reads only counts
            // and push/pull totals from props and writes into the given collection.
            void generateProgressDescription(ProgressIntervalDescription props, InlineCollection inlines)
            {
                // Each duration type maps to the opening phrase of the sentence; a value outside
                // the listed cases throws InvalidEnumArgumentException before anything is added,
                // so the block is left empty after the clear above.
                string durTypeLeadPhrase = props.durationType switch
                {
                    TimelineEventDurationType.Instantaneous => "At this time, ",
                    TimelineEventDurationType.ExactDay => "On this day, ",
                    TimelineEventDurationType.PartialDay => "On this (partial) day, ",
                    TimelineEventDurationType.ExactWeek => "During this week, ",
                    TimelineEventDurationType.PartialWeek => "During this (partial) week, ",
                    TimelineEventDurationType.Interval => "During this interval, ",
                    _ => throw new System.ComponentModel.InvalidEnumArgumentException()
                };
                // InlineCollection.Add(string) wraps the text in a Run, so plain phrases take the
                // TextBlock's default formatting.
                inlines.Add(durTypeLeadPhrase);

                // Writes the subject of a clause: a count of 1 gives "an activity ", and any other
                // count gives the number as a normal-weight run plus " activities ", so 3 gives "3
                // activities ". The callers below only pass counts above zero.
                void activitySubject(InlineCollection inlines, int numberOfActivities)
                {
                    if (numberOfActivities == 1)
                    {
                        inlines.Add("an activity ");
                        return;
                    }
                    inlines.Add(getRun(text: numberOfActivities.ToString()));
                    inlines.Add(" activities ");
                }

                // numPushPullActivities minus this total is reported further down as the
                // activities that moved without affecting the target date.
                var totalCriticalActs = props.numCriticalPushActivities + props.numCriticalPullActivities;

                // Checked before the critical counts, so with zero push/pull activities the
                // critical counts are never looked at and the sentence ends here.
                if (props.numPushPullActivities == 0)
                {
                    inlines.Add("no activities delayed or accelerated, and the " + props.targetDateTerm + " date held steady.");
                    return;
                }
                // With no critical activities, every change is reported as not affecting the
                // target date; the singular and plural wordings differ, and the count is a run
                // only in the plural.
                if (totalCriticalActs == 0)
                {
                    if (props.numPushPullActivities == 1)
                    {
                        inlines.Add("an activity delayed/accelerated, but it did not affect the " + props.targetDateTerm + " date (usually due to lack of criticality).");
                    }
                    else
                    {
                        inlines.Add(getRun(text: props.numPushPullActivities.ToString()));
                        inlines.Add(" activities delayed/accelerated, but they did not affect the " + props.targetDateTerm + " date (usually due to lack of criticality).");
                    }
                    return;
                }
                // Delay clause: 2 critical pushes totalling 16 give "2 activities delayed while
                // critical, pushing out the ... date by ", followed by Helpers.getDurationString
                // of 16, passed as networkDayHours with durHrs left as None.
                if (props.numCriticalPushActivities > 0)
                {
                    activitySubject(inlines, props.numCriticalPushActivities);
                    inlines.Add("delayed while critical, pushing out the " + props.targetDateTerm + " date by " );
                    inlines.Add(getRun(Helpers.getDurationString(durHrs: FSharpValueOption<double>.None, networkDayHours: props.totalPush)));
                    inlines.Add(" total. ");
                }
                // Acceleration clause; "However, " and "also " are added only when the delay
                // clause came first, so push 2 and pull 1 reads "However, an activity also
                // accelerated in a manner that improved ...", while a pull alone reads "an
                // activity accelerated ...".
                if (props.numCriticalPullActivities > 0)
                {
                    if (props.numCriticalPushActivities > 0)
                    {
                        inlines.Add("However, ");
                    }
                    activitySubject(inlines, props.numCriticalPullActivities);
                    if (props.numCriticalPushActivities > 0)
                    {
                        inlines.Add("also ");
                    }
                    inlines.Add("accelerated in a manner that improved the " + props.targetDateTerm + " date by " );
                    inlines.Add(getRun(Helpers.getDurationString(durHrs: FSharpValueOption<double>.None, networkDayHours: props.totalPull)));
                    inlines.Add(" total. ");
                }
                // Reports the activities that moved without being critical: 5 push/pull activities
                // with 2 critical pushes and 1 critical pull leave 2, giving "(Another 2
                // activities delayed/accelerated, ...)". When the total does not exceed the
                // critical count, the clause is left out.
                if (props.numPushPullActivities > totalCriticalActs)
                {
                    var numOtherPushPullActs = props.numPushPullActivities - totalCriticalActs;
                    inlines.Add("(Another ");
                    if (numOtherPushPullActs == 1)
                    {
                        inlines.Add("activity delayed/accelerated, but did not affect the " + props.targetDateTerm + " date.) ");
                    }
                    else
                    {
                        inlines.Add(getRun(text: numOtherPushPullActs.ToString()));
                        inlines.Add(" activities delayed/accelerated, but did not affect the " + props.targetDateTerm + " date.) ");
                    }
                }
                // The net sentence appears only when both critical clauses appeared, since a
                // single clause already states the whole movement.
                if (props.numCriticalPushActivities > 0 && props.numCriticalPullActivities > 0)
                {
                    // Positive means later and negative earlier: totalPush 16 and totalPull 24
                    // give -8, which takes the last branch and passes 8 through Math.Abs, so the
                    // duration string gets a non-negative amount and the wording carries the
                    // direction.
                    var netPush = props.totalPush - props.totalPull;
                    inlines.Add("In net, the " + props.targetDateTerm + " date ");
                    if (netPush == 0)
                    {
                        inlines.Add("held steady. ");
                    }
                    else if (netPush > 0)
                    {
                        inlines.Add("was delayed by ");
                        inlines.Add(getRun(Helpers.getDurationString(durHrs: FSharpValueOption<double>.None, networkDayHours: netPush)));
                        inlines.Add(". ");
                    }
                    else
                    {
                        inlines.Add("was accelerated by ");
                        inlines.Add(getRun(Helpers.getDurationString(durHrs: FSharpValueOption<double>.None, networkDayHours: Math.Abs(netPush))));
                        inlines.Add(". ");
                    }
                }
            }

            // Dispatches on the runtime type of the new value; a null value or one with no
            // matching case adds nothing, leaving the block empty because it was already cleared.
            switch (e.NewValue)
            {
                // Period summary: the two data dates go in highlighted runs, then a blank line,
                // then a verdict chosen by the sign of targetDateDeltaMin, with
                // targetDateDeltaLabel supplying the amount text.
                case TimelinePeriodDescription props:
                    inl.Add("This section of the timeline shows how the project evolved from the snapshot with data date ");
                    inl.Add(new Run
                    {
                        Text = p6DateTime(props.startDate),
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                    });
                    inl.Add(" into the snapshot with data date ");
                    inl.Add(new Run
                    {
                        Text = p6DateTime(props.finishDate),
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                    });
                    inl.Add(", via a sequence of progress delays/accelerations and schedule edits.");
                    // Two line breaks in a row leave an empty line between the date sentence and
                    // the verdict.
                    inl.Add(new LineBreak());
                    inl.Add(new LineBreak());
                    inl.Add("The events that transpired in this period ");
                    // Only targetDateDeltaMin decides the direction, so a value of -2 takes the
                    // accelerate wording; the label is inserted as given.
                    if (props.targetDateDeltaMin < 0)
                    {
                        inl.Add($"caused the {props.targetDateTerm} date to accelerate (move earlier) by {props.targetDateDeltaLabel}. ");
                    }
                    else if (props.targetDateDeltaMin == 0)
                    {
                        // A delta of exactly 0 reports no net effect, and the label is not shown
                        // at all.
                        inl.Add($"had no net effect on the " + props.targetDateTerm + ". ");
                    }
                    else
                    {
                        inl.Add($"caused the {props.targetDateTerm} date to delay (move later) by {props.targetDateDeltaLabel}. ");
                    }
                    break;
                // Same text as the ScheduleRevisionGroupDescription case below, so a wording
                // change must be made in both; the count is a highlighted run, and the output ends
                // with two line breaks, leaving an empty line at the end.
                case ScheduleRevisedEventDescription props:
                    inl.Add("This entry groups together ");
                    inl.Add(new Run
                    {
                        Text = props.numEvents.ToString(),
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                    });
                    inl.Add(" different schedule edits; selecting it shows the state of the schedule after ");
                    // Only this run is italic; it gets neither the medium weight nor the dark
                    // brush.
                    inl.Add(new Run { Text = "all", FontStyle = FontStyles.Italic });
                    inl.Add(" of these edits have been applied.");
                    inl.Add(new LineBreak());
                    inl.Add(new LineBreak());
                    break;
                // A single flag picks one of two fixed sentences; no other field is read.
                case EngineEventDescription props:
                    if (props.isSwitchToSdaMode)
                        inl.Add("The scheduling mode was changed to SDA.");
                    else
                        inl.Add("The scheduling mode was changed to P6.");
                    break;
                // Mirrors the ScheduleRevisedEventDescription case word for word.
                case ScheduleRevisionGroupDescription props:
                    inl.Add("This entry groups together ");
                    inl.Add(new Run
                    {
                        Text = props.numEvents.ToString(),
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                    });
                    inl.Add(" different schedule edits; selecting it shows the state of the schedule after ");
                    inl.Add(new Run { Text = "all", FontStyle = FontStyles.Italic });
                    inl.Add(" of these edits have been applied.");
                    inl.Add(new LineBreak());
                    inl.Add(new LineBreak());
                    break;
                // Delegates to the local function, which writes straight into this block's
                // inlines.
                case ProgressIntervalDescription props:
                    generateProgressDescription(props: props, inlines: inl);
                    break;
                // Type pattern with no variable, since the sentence uses no field of the
                // description.
                case StructureChangedDescription:
                    inl.Add("The following activities and relationships were added to/removed from the schedule. ");
                    break;
                // Names the old and new calendar in highlighted runs whose ToolTip repeats the
                // name, then leads into a list: a count of exactly 1 gets the singular wording
                // with no number, and any other count, 0 included, is shown as a highlighted run
                // with the plural wording.
                case CalendarEditedDescription props:
                    inl.Add("The calendar ");
                    inl.Add(new Run
                    {
                        Text = props.prevCalendarName,
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                        ToolTip = props.prevCalendarName
                    });
                    inl.Add(" was edited to become ");
                    inl.Add(new Run
                    {
                        Text = props.nextCalendarName,
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                        ToolTip = props.nextCalendarName
                    });
                    inl.Add(". ");
                    inl.Add("The following ");
                    if (props.numAffectedActivities == 1)
                    {
                        inl.Add("activity was on the calendar at the time of the edit:");
                    }
                    else
                    {
                        inl.Add(new Run
                        {
                            Text = props.numAffectedActivities.ToString(),
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                        });
                        inl.Add(" activities were on the calendar at the time of the edit:");
                    }
                    break;
                // Single-activity counterpart of the calendar edit, with only the old and new
                // names, each highlighted and repeated as its tooltip.
                case CalendarReassignedDescription props:
                    inl.Add("The following activity had its calendar reassigned from ");
                    inl.Add(new Run
                    {
                        Text = props.prevCalendarName,
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                        ToolTip = props.prevCalendarName
                    });
                    inl.Add(" to ");
                    inl.Add(new Run
                    {
                        Text = props.nextCalendarName,
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                        ToolTip = props.nextCalendarName
                    });
                    inl.Add(". ");
                    break;
                // The old and new type strings are shown as given, highlighted and repeated as
                // tooltips.
                case ActivityTypeChangedDescription props:
                    inl.Add("The type of the following activity was changed from ");
                    inl.Add(new Run
                    {
                        Text = props.prevType,
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                        ToolTip = props.prevType
                    });
                    inl.Add(" to ");
                    inl.Add(new Run
                    {
                        Text = props.nextType,
                        FontWeight = FontWeights.Medium,
                        Foreground = darkHighlightBrush,
                        ToolTip = props.nextType
                    });
                    inl.Add(". ");
                    break;
                // Two flags select the wording: both set gives a change from old to new, only the
                // previous flag gives a removal, and only the next flag gives an addition; with
                // neither set, nothing is added and the block stays empty.
                case ConstraintChangedDescription props:
                    if (props.isPrevConstrained && props.isNextConstrainted)
                    {
                        inl.Add("The constraint of the following activity was changed from ");
                        inl.Add(new Run
                        {
                            Text = props.prevConstraint,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.prevConstraint
                        });
                        inl.Add(" to ");
                        inl.Add(new Run
                        {
                            Text = props.nextConstraint,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.nextConstraint
                        });
                        inl.Add(". ");
                    }
                    else if (props.isPrevConstrained)
                    {
                        inl.Add("The following activity had its constraint of ");
                        inl.Add(new Run
                        {
                            Text = props.prevConstraint,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.prevConstraint
                        });
                        inl.Add(" removed. ");
                    }
                    else if (props.isNextConstrainted)
                    {
                        inl.Add("The following activity was given a constraint of ");
                        inl.Add(new Run
                        {
                            Text = props.nextConstraint,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.nextConstraint
                        });
                        inl.Add(". ");
                    }
                    break;
                // Chooses among the suspend/resume sentences by testing, in order, which of the
                // four date strings are null and which stayed equal; each branch below relies on
                // the tests before it having failed, so reordering them changes which sentence a
                // case gets.
                case SuspendResumeChangedDescription props:
                    if (props.beforeSuspend is null) // setting a suspend date when none was present
                    {
                        // A new suspend date alone gets an extra note on its scheduling effect;
                        // with a resume date as well, both are highlighted in one sentence.
                        if (props.afterResume is null)
                        {
                            inl.Add("A suspend date of ");
                            inl.Add(new Run
                            {
                                Text = props.afterSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterSuspend
                            });
                            inl.Add(" was set for the following activity, but no resume date was given.");
                            // The line break puts the explanatory note on a line of its own.
                            inl.Add(new LineBreak());
                            inl.Add("(Setting a suspend date without a resume date has no direct impact on how the activity is scheduled, but the delay engine takes the suspension into account when deciding when the activity was making progress and when it was delaying.)");
                        }
                        else
                        {
                            inl.Add("A suspend date of ");
                            inl.Add(new Run
                            {
                                Text = props.afterSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterSuspend
                            });
                            inl.Add(" and a resume date of ");
                            inl.Add(new Run
                            {
                                Text = props.afterResume,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterResume
                            });
                            inl.Add(" were set for the following activity. ");
                        }
                    }
                    else if (props.beforeResume is null) // an existing suspend date without a resume date
                    {
                        if (props.afterSuspend is null)
                        {
                            inl.Add("The suspend date (");
                            // The date being removed is shown in a plain Run, while the word
                            // "removed" carries the highlight.
                            inl.Add(new Run { Text = props.beforeSuspend });
                            inl.Add(") was ");
                            inl.Add(new Run
                            {
                                Text = "removed",
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                            });
                            inl.Add(" from the following activity.");
                            inl.Add(new LineBreak());
                        }
                        else if (props.afterResume is null)
                        {
                            inl.Add("The suspend date of the following activity was changed from ");
                            inl.Add(new Run
                            {
                                Text = props.beforeSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.beforeSuspend
                            });
                            inl.Add(" to ");
                            inl.Add(new Run
                            {
                                Text = props.afterSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterSuspend
                            });
                            inl.Add("; its resume date remained undefined.");
                            inl.Add(new LineBreak());
                            inl.Add("(Setting a suspend date without a resume date has no direct impact on how the activity is scheduled, but the delay engine takes the suspension into account when deciding when the activity was making progress and when it was delaying.)");
                        }
                        else if (props.beforeSuspend != props.afterSuspend)
                        {
                            inl.Add("The suspend date of the following activity was changed from ");
                            inl.Add(new Run
                            {
                                Text = props.beforeSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.beforeSuspend
                            });
                            inl.Add(" to ");
                            inl.Add(new Run
                            {
                                Text = props.afterSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterSuspend
                            });
                            inl.Add(", and the resume date was set to ");
                            inl.Add(new Run
                            {
                                Text = props.afterResume,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterResume
                            });
                            inl.Add(". ");
                        }
                        else
                        {
                            inl.Add("A resume date of ");
                            inl.Add(new Run
                            {
                                Text = props.afterResume,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterResume
                            });
                            inl.Add(" was set for the following suspended activity. ");
                        }
                    }
                    else if (props.afterSuspend is null && props.afterResume is null)
                    {
                        // removing both the suspend and resume dates
                        inl.Add("The suspend date (");
                        inl.Add(new Run { Text = props.beforeSuspend });
                        inl.Add(") and resume date (");
                        inl.Add(new Run { Text = props.beforeResume });
                        inl.Add(") were ");
                        inl.Add(new Run
                        {
                            Text = "removed",
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                        });
                        inl.Add(" from the following activity. ");
                    }
                    else if (props.afterResume is null) // removing the resume date
                    {
                        inl.Add("The resume date (");
                        inl.Add(new Run { Text = props.beforeResume });
                        inl.Add(") was ");
                        inl.Add(new Run
                        {
                            Text = "removed",
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                        });
                        if (props.beforeSuspend == props.afterSuspend)
                        {
                            inl.Add(" from the following activity, although the suspend date (");
                            inl.Add(new Run { Text = props.afterSuspend });
                            inl.Add(") was retained. ");
                        }
                        else
                        {
                            inl.Add(" from the following activity, and the suspend date was changed from ");
                            inl.Add(new Run
                            {
                                Text = props.beforeSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.beforeSuspend
                            });
                            inl.Add(" to ");
                            inl.Add(new Run
                            {
                                Text = props.afterSuspend,
                                FontWeight = FontWeights.Medium,
                                Foreground = darkHighlightBrush,
                                ToolTip = props.afterSuspend
                            });
                            inl.Add(". ");
                        }
                    }
                    else if (props.beforeResume == props.afterResume) // changing suspend date only
                    {
                        inl.Add("The suspend date of the following activity was changed from ");
                        inl.Add(new Run
                        {
                            Text = props.beforeSuspend,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.beforeSuspend
                        });
                        inl.Add(" to ");
                        inl.Add(new Run
                        {
                            Text = props.afterSuspend,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.afterSuspend
                        });
                        inl.Add(", while the resume date (");
                        inl.Add(new Run { Text = props.afterResume });
                        inl.Add(") was retained.");
                        inl.Add(new LineBreak());
                        inl.Add("(The suspend date, unlike the resume date, does not directly affect how the activity is scheduled, but the delay engine does take the suspend date into account when deciding when the activity was making progress and when it was delaying.)");
                    }
                    else if (props.beforeSuspend == props.afterSuspend) // changing resume date only
                    {
                        inl.Add("The resume date of the following activity was changed from ");
                        inl.Add(new Run
                        {
                            Text = props.beforeResume,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.beforeResume
                        });
                        inl.Add(" to ");
                        inl.Add(new Run
                        {
                            Text = props.afterResume,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.afterResume
                        });
                        inl.Add(", while the suspend date (");
                        inl.Add(new Run { Text = props.afterSuspend });
                        inl.Add(") was retained.");
                    }
                    else
                    {
                        inl.Add("The suspend date of the following activity was changed from ");
                        inl.Add(new Run
                        {
                            Text = props.beforeSuspend,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.beforeSuspend
                        });
                        inl.Add(" to ");
                        inl.Add(new Run
                        {
                            Text = props.afterSuspend,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.afterSuspend
                        });
                        inl.Add(", while the resume date was changed from ");
                        inl.Add(new Run
                        {
                            Text = props.beforeResume,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.beforeResume
                        });
                        inl.Add(" to ");
                        inl.Add(new Run
                        {
                            Text = props.afterResume,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.afterResume
                        });
                        inl.Add(".");
                        inl.Add(new LineBreak());
                        inl.Add("(The suspend date, unlike the resume date, does not directly affect how the activity is scheduled, but the delay engine does take the suspend date into account when deciding when the activity was making progress and when it was delaying.)");
                    }
                    break;
                // isStartDate picks start or finish wording; within each, a null beforeDate with a
                // set afterDate reports a newly set date, two set dates report an overwrite, a set
                // beforeDate with a null afterDate reports a removal, and two nulls add nothing.
                case ActualDateImproperlyChangedDescription props:
                    if (props.isStartDate)
                    {
                        if (props.beforeDate is null)
                        {
                            if (props.afterDate is null)
                            {
                                // no change
                            }
                            else
                            {
                                inl.Add("The following activity's actual start was set to ");
                                // The cast succeeds because afterDate is non-null in this branch.
                                inl.Add(getRun(p6DateTime((DateTime)props.afterDate)));
                                // Lifted comparison on the nullable date: a value strictly later
                                // than currSnapshotDate gets the future wording, and anything
                                // else, including a value equal to currSnapshotDate, gets the
                                // wording that cites prevSnapshotDate.
                                if (props.afterDate > props.currSnapshotDate)
                                {
                                    inl.Add(", which is in the future relative to the source snapshot's data date of ");
                                    inl.Add(getRun(text: p6DateTime(props.currSnapshotDate)));
                                    inl.Add(". ");
                                }
                                else
                                {
                                    inl.Add(", which is on or before the previous snapshot's data date of ");
                                    inl.Add(getRun(text: p6DateTime(props.prevSnapshotDate)));
                                    inl.Add(", yet that snapshot had no recorded actual start for the activity. ");
                                }
                            }
                        }
                        else
                        {
                            // The text is built with casts. Both casts succeed on this path because
                            // both dates are non-null here.
                            if (props.afterDate is DateTime)
                            {
                                inl.Add("The following activity's actual start was overwritten from ");
                                inl.Add(getRun(p6DateTime((DateTime)props.beforeDate)));
                                inl.Add(" to ");
                                inl.Add(getRun(p6DateTime((DateTime)props.afterDate)));
                                inl.Add(". ");
                            }
                            else
                            {
                                inl.Add("The following activity's actual start of ");
                                inl.Add(getRun(p6DateTime((DateTime)props.beforeDate)));
                                inl.Add(" was removed. ");
                            }
                        }
                    }
                    else
                    {
                        // Same rules as the start branch, with the null check written as == null
                        // and is DateTime, and the empty no-change branch placed last.
                        if (props.beforeDate == null)
                        {
                            if (props.afterDate is DateTime)
                            {
                                inl.Add("The following activity's actual finish was set to ");
                                inl.Add(getRun(p6DateTime((DateTime)props.afterDate)));
                                // Same strictly-later test against currSnapshotDate as for the
                                // start date.
                                if (props.afterDate > props.currSnapshotDate)
                                {
                                    inl.Add(", which is in the future relative to the source snapshot's data date of ");
                                    inl.Add(getRun(text: p6DateTime(props.currSnapshotDate)));
                                    inl.Add(". ");
                                }
                                else
                                {
                                    inl.Add(", which is on or before the previous snapshot's data date of ");
                                    inl.Add(getRun(text: p6DateTime(props.prevSnapshotDate)));
                                    inl.Add(", yet that snapshot had no recorded actual finish for the activity. ");
                                }
                            }
                            else
                            {
                                // no change
                            }
                        }
                        else
                        {
                            if (props.afterDate is DateTime)
                            {
                                inl.Add("The following activity's actual finish was overwritten from ");
                                inl.Add(getRun(p6DateTime((DateTime)props.beforeDate)));
                                inl.Add(" to ");
                                inl.Add(getRun(p6DateTime((DateTime)props.afterDate)));
                                inl.Add(". ");
                            }
                            else
                            {
                                inl.Add("The following activity's actual finish of ");
                                inl.Add(getRun(p6DateTime((DateTime)props.beforeDate)));
                                inl.Add(" was removed. ");
                            }
                        }
                    }
                    break;
                // isStarted selects the wording: an unstarted activity reads as a plain revision,
                // and a started one as a remaining-duration change inferred between two snapshots.
                case ForecastDurationChangedDescription props:
                    if (!props.isStarted)
                    {
                        inl.Add("The following unstarted activity had its forecast duration revised from ");
                        inl.Add(new Run
                        {
                            Text = props.prevDur,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.prevDur
                        });
                        // The direction comes only from the sign of durDelta, so a negative delta
                        // reads "down" and zero or positive reads "up"; the durations themselves
                        // are the given prevDur and nextDur strings.
                        inl.Add(" " + (props.durDelta < 0 ? "down" : "up") + " to ");
                        inl.Add(new Run
                        {
                            Text = props.nextDur,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.nextDur
                        });
                        inl.Add(". ");
                    }
                    else
                    {
                        // The snapshot dates are inserted as they are, through interpolation and
                        // concatenation, not through the p6 formatting helpers used elsewhere.
                        inl.Add($"After all progress was achieved (or left unachieved) during the {props.prevSnapshotDate} to {props.nextSnapshotDate} performance period, the following activity's remaining duration stood at ");
                        inl.Add(new Run
                        {
                            Text = props.prevDur,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.prevDur
                        });
                        inl.Add(". However, the " + props.nextSnapshotDate + " schedule snapshot shows a remaining duration of ");
                        inl.Add(new Run
                        {
                            Text = props.nextDur,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                            ToolTip = props.nextDur
                        });
                        inl.Add(". We infer that the remaining duration was revised to the new value at the end of the performance period, and apply the change now. ");
                    }
                    break;
                // Each WBS location is written as "code: name", with all four parts as
                // normal-weight runs via getRun.
                case ActivityWbsNodeChangedDescription props:
                    inl.Add("The following activity was moved in the WBS from ");
                    inl.Add(getRun(props.prevWbsCode));
                    inl.Add(": ");
                    inl.Add(getRun(props.prevWbsName));
                    inl.Add(" to ");
                    inl.Add(getRun(props.nextWbsCode));
                    inl.Add(": ");
                    inl.Add(getRun(props.nextWbsName));
                    inl.Add(".");
                    break;
                // Both names are normal-weight runs, with no tooltip and no highlight brush.
                case NameChangedDescription props:
                    inl.Add("The following activity's name changed from ");
                    inl.Add(getRun(props.prevName));
                    inl.Add(" to ");
                    inl.Add(getRun(props.nextName));
                    inl.Add(".");
                    break;
                // Same flag logic as the constraint case: both flags give a change, one flag gives
                // a removal or an addition, and neither adds nothing; unlike most highlighted runs
                // here, the lag runs carry no tooltip.
                case LagChangedDescription props:
                    if (props.isPrevLagged && props.isNextLagged)
                    {
                        inl.Add("The lag of the following relationship was changed from ");
                        inl.Add(new Run
                        {
                            Text = props.prevLag,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                        });
                        inl.Add(" to ");
                        inl.Add(new Run
                        {
                            Text = props.nextLag,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                        });
                        inl.Add(". ");
                    }
                    else if (props.isPrevLagged)
                    {
                        inl.Add("The following relationship had its lag of ");
                        inl.Add(new Run
                        {
                            Text = props.prevLag,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                        });
                        inl.Add(" removed. ");
                    }
                    else if (props.isNextLagged)
                    {
                        inl.Add("The following relationship was given a lag of ");
                        inl.Add(new Run
                        {
                            Text = props.nextLag,
                            FontWeight = FontWeights.Medium,
                            Foreground = darkHighlightBrush,
                        });
                        inl.Add(". ");
                    }
                    break;
            }
        }
    }
}
