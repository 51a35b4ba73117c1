/*
 * Describes a timeline period by its start and finish dates plus the target-date term, minute
 * delta and label, and gives the record value semantics. Ordering sorts by start date, then finish
 * date, then the three target-date fields, returning at the first difference. Equality checks all
 * five fields, and the hash combines them from the label back to the start date. Dates go through
 * DateTime.Compare and DateTime.Equals and strings through ordinal comparison, so the order and
 * the equality agree on which records are the same.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Zenbera.Shared
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class TimelinePeriodDescription : global::System.IEquatable<TimelinePeriodDescription>, global::System.Collections.IStructuralEquatable, global::System.IComparable<TimelinePeriodDescription>, global::System.IComparable, global::System.Collections.IStructuralComparable, ITimelineEventDescription
    {
        /// <summary>
        /// First sort key. DateTime comparison and equality look only at ticks, so two values with
        /// the same clock time but a different Kind count as equal.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal DateTime _startDate;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal DateTime _finishDate;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _targetDateTerm;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _targetDateDeltaMin;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _targetDateDeltaLabel;

        // Rendering.ViewModelComparers reads the fields under these names.
        internal DateTime mw => _startDate;
        internal DateTime mx => _finishDate;
        internal string my => _targetDateTerm;
        internal int mz => _targetDateDeltaMin;
        internal string na => _targetDateDeltaLabel;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public DateTime startDate => _startDate;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public DateTime finishDate => _finishDate;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public string targetDateTerm => _targetDateTerm;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public int targetDateDeltaMin => _targetDateDeltaMin;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public string targetDateDeltaLabel => _targetDateDeltaLabel;

        /// <summary>
        /// Does not check that startDate precedes finishDate; a period whose finish comes before
        /// its start is stored and sorted like any other.
        /// </summary>
        public TimelinePeriodDescription(DateTime startDate, DateTime finishDate, string targetDateTerm, int targetDateDeltaMin, string targetDateDeltaLabel)
        {
            _startDate = startDate;
            _finishDate = finishDate;
            _targetDateTerm = targetDateTerm;
            _targetDateDeltaMin = targetDateDeltaMin;
            _targetDateDeltaLabel = targetDateDeltaLabel;
        }

        public override string ToString()
        {
            // Uses F# printf with %+A to print the record as its field names and values.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<TimelinePeriodDescription, string>, Unit, string, string, TimelinePeriodDescription>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Example: two periods with the same start and finishes a day apart are decided at the
        /// second step by finish date. The target-date fields break ties only when both dates
        /// match.
        /// </summary>
        private int CompareFields(TimelinePeriodDescription other)
        {
            int result = DateTime.Compare(_startDate, other._startDate);
            if (result != 0)
            {
                return result;
            }
            result = DateTime.Compare(_finishDate, other._finishDate);
            if (result != 0)
            {
                return result;
            }
            // Ordinal order, with null before any non-null string; it agrees with the
            // string.Equals used in the equality checks.
            result = string.CompareOrdinal(_targetDateTerm, other._targetDateTerm);
            if (result != 0)
            {
                return result;
            }
            // Explicit tests instead of subtraction keep the sign right even for extreme delta
            // values.
            result = (_targetDateDeltaMin < other._targetDateDeltaMin) ? (-1) : ((_targetDateDeltaMin > other._targetDateDeltaMin) ? 1 : 0);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(_targetDateDeltaLabel, other._targetDateDeltaLabel);
        }

        /// <summary>
        /// A null argument returns 1, which places null before every instance.
        /// </summary>
        public int CompareTo(TimelinePeriodDescription obj)
        {
            if (this != null)
            {
                return obj != null ? CompareFields(obj) : 1;
            }
            return obj != null ? -1 : 0;
        }

        /// <summary>
        /// Casts without a type test: another type throws InvalidCastException, and null returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((TimelinePeriodDescription)obj);
        }

        /// <summary>
        /// Same result as the typed CompareTo; the comparer argument is not consulted.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            TimelinePeriodDescription other = (TimelinePeriodDescription)obj;
            if (this != null)
            {
                return other != null ? CompareFields(other) : 1;
            }
            return other != null ? -1 : 0;
        }

        /// <summary>
        /// The fold runs label, delta, term, finish, start, each step adding the fixed constant,
        /// the field hash and the running hash shifted left 6 plus right 2. The dates are hashed
        /// through F#'s generic hash with the passed comparer, while the strings use their own
        /// GetHashCode, with null as 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (_targetDateDeltaLabel?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _targetDateDeltaMin + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + (_targetDateTerm?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _finishDate) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _startDate) + ((hash << 6) + (hash >> 2));
                return hash;
            }
            return 0;
        }

        /// <summary>
        /// Supplies F#'s generic equality comparer so the parameterless hash and the structural
        /// hash use the same date hashing.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Null or an object of another type gives false rather than throwing.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                TimelinePeriodDescription periodDescription = obj as TimelinePeriodDescription;
                return periodDescription != null && DateTime.Equals(_startDate, periodDescription._startDate) && DateTime.Equals(_finishDate, periodDescription._finishDate) && string.Equals(_targetDateTerm, periodDescription._targetDateTerm) && _targetDateDeltaMin == periodDescription._targetDateDeltaMin && string.Equals(_targetDateDeltaLabel, periodDescription._targetDateDeltaLabel);
            }
            return obj == null;
        }

        /// <summary>
        /// True exactly when CompareFields would return 0, since both use tick-based dates and
        /// ordinal strings.
        /// </summary>
        public bool Equals(TimelinePeriodDescription obj)
        {
            if (this != null)
            {
                return obj != null && DateTime.Equals(_startDate, obj._startDate) && DateTime.Equals(_finishDate, obj._finishDate) && string.Equals(_targetDateTerm, obj._targetDateTerm) && _targetDateDeltaMin == obj._targetDateDeltaMin && string.Equals(_targetDateDeltaLabel, obj._targetDateDeltaLabel);
            }
            return obj == null;
        }

        /// <summary>
        /// Routes through the typed Equals, so every equality overload checks the same five fields.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            TimelinePeriodDescription periodDescription = obj as TimelinePeriodDescription;
            return (periodDescription != null && Equals(periodDescription)) ? true : false;
        }
    }
}
