/*
 * Describes a group of schedule revisions by an event count plus the target-date term, minute
 * delta and label, and gives the record value semantics. Ordering compares numEvents, then the
 * term, the delta and the label, returning at the first difference. Equality checks the same four
 * fields, and the hash folds them from last to first. The field checks are written out inline in
 * CompareFields, both typed equality methods and the hash, so adding or reordering a field means
 * editing each of them together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Zenbera.Shared
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class ScheduleRevisionGroupDescription : global::System.IEquatable<ScheduleRevisionGroupDescription>, global::System.Collections.IStructuralEquatable, global::System.IComparable<ScheduleRevisionGroupDescription>, global::System.IComparable, global::System.Collections.IStructuralComparable, ITimelineEventDescription
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _numEvents;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _targetDateTerm;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _targetDateDeltaMin;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _targetDateDeltaLabel;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public int numEvents => _numEvents;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public string targetDateTerm => _targetDateTerm;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public int targetDateDeltaMin => _targetDateDeltaMin;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public string targetDateDeltaLabel => _targetDateDeltaLabel;

        /// <summary>
        /// Stores its arguments with no checks; a null term or label is kept, sorts before any
        /// non-null string and hashes as 0.
        /// </summary>
        public ScheduleRevisionGroupDescription(int numEvents, string targetDateTerm, int targetDateDeltaMin, string targetDateDeltaLabel)
        {
            _numEvents = numEvents;
            _targetDateTerm = targetDateTerm;
            _targetDateDeltaMin = targetDateDeltaMin;
            _targetDateDeltaLabel = targetDateDeltaLabel;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ScheduleRevisionGroupDescription, string>, Unit, string, string, ScheduleRevisionGroupDescription>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Example: numEvents 2 against 2 ties, and the terms are compared next. If they match too,
        /// a delta of 30 against 15 returns 1 and the label is never read.
        /// </summary>
        private int CompareFields(ScheduleRevisionGroupDescription other)
        {
            int result = (_numEvents < other._numEvents) ? (-1) : ((_numEvents > other._numEvents) ? 1 : 0);
            if (result != 0)
            {
                return result;
            }
            // Ordinal comparison, consistent with the string.Equals used in the equality checks;
            // only the sign of the result matters.
            result = string.CompareOrdinal(_targetDateTerm, other._targetDateTerm);
            if (result != 0)
            {
                return result;
            }
            result = (_targetDateDeltaMin < other._targetDateDeltaMin) ? (-1) : ((_targetDateDeltaMin > other._targetDateDeltaMin) ? 1 : 0);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(_targetDateDeltaLabel, other._targetDateDeltaLabel);
        }

        public int CompareTo(ScheduleRevisionGroupDescription obj)
        {
            // A null argument returns 1, which places null before every instance; otherwise
            // CompareFields decides.
            return (this != null) ? ((obj != null) ? CompareFields(obj) : 1) : ((obj != null) ? (-1) : 0);
        }

        public int CompareTo(object obj)
        {
            // Casts without a type test, so an object of another type throws InvalidCastException,
            // while null returns 1.
            return CompareTo((ScheduleRevisionGroupDescription)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            ScheduleRevisionGroupDescription other = (ScheduleRevisionGroupDescription)obj;
            // The comparer argument is unused, so the result always matches the typed CompareTo.
            return (this != null) ? ((other != null) ? CompareFields(other) : 1) : ((other != null) ? (-1) : 0);
        }

        /// <summary>
        /// Each step adds the fixed constant, the field's hash and the running hash shifted left 6
        /// plus right 2, going from the label to numEvents. Null strings add 0, and the comparer is
        /// not used.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (_targetDateDeltaLabel?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _targetDateDeltaMin + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + (_targetDateTerm?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _numEvents + ((hash << 6) + (hash >> 2));
                return hash;
            }
            return 0;
        }

        public sealed override int GetHashCode()
        {
            // Same number as the structural overload, which ignores the comparer it is given.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ScheduleRevisionGroupDescription scheduleEditGroupDescription = obj as ScheduleRevisionGroupDescription;
                // Null or an object of another type gives false here, not the cast exception
                // CompareTo(object) would throw.
                return scheduleEditGroupDescription != null && _numEvents == scheduleEditGroupDescription._numEvents && string.Equals(_targetDateTerm, scheduleEditGroupDescription._targetDateTerm) && _targetDateDeltaMin == scheduleEditGroupDescription._targetDateDeltaMin && string.Equals(_targetDateDeltaLabel, scheduleEditGroupDescription._targetDateDeltaLabel);
            }
            return obj == null;
        }

        public bool Equals(ScheduleRevisionGroupDescription obj)
        {
            if (this != null)
            {
                // Same four checks as CompareFields, with the same null handling, so this is true
                // exactly when CompareFields returns 0.
                return obj != null && _numEvents == obj._numEvents && string.Equals(_targetDateTerm, obj._targetDateTerm) && _targetDateDeltaMin == obj._targetDateDeltaMin && string.Equals(_targetDateDeltaLabel, obj._targetDateDeltaLabel);
            }
            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            ScheduleRevisionGroupDescription scheduleEditGroupDescription = obj as ScheduleRevisionGroupDescription;
            // Routes through the typed Equals, so every equality overload agrees.
            return (scheduleEditGroupDescription != null && Equals(scheduleEditGroupDescription)) ? true : false;
        }
    }
}
