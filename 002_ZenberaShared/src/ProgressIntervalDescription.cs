/*
 * Holds the progress figures for one timeline interval and gives the record value semantics: the
 * duration kind, push/pull activity counts, push and pull totals with their net, and the
 * target-date term with its minute delta and label. The constructor sets every field, and both the
 * public properties and the internal accessors return those same backing fields. Ordering walks
 * the ten fields in declaration order and stops at the first difference. Equality checks all ten,
 * and the hash folds them in reverse order, so records with equal fields compare as 0, are Equal
 * and hash alike. All comparison and equality entry points end in CompareFields or FieldsEqual.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Zenbera.Shared
{
    /// <summary>
    /// Sorted collections and hash-based sets treat instances as plain values through the generic
    /// and non-generic comparison and equality interfaces: instances built from the same ten
    /// arguments are Equal and give the same hash.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class ProgressIntervalDescription : global::System.IEquatable<ProgressIntervalDescription>, global::System.Collections.IStructuralEquatable, global::System.IComparable<ProgressIntervalDescription>, global::System.IComparable, global::System.Collections.IStructuralComparable, ITimelineEventDescription
    {
        /// <summary>
        /// First sort key. Because it is an enum, ordering follows its underlying numeric value,
        /// not the member name.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal TimelineEventDurationType _durationType;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _numPushPullActivities;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _numCriticalPushActivities;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _numCriticalPullActivities;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _totalPush;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _totalPull;

        /// <summary>
        /// Stored exactly as passed; the constructor does not compute it from _totalPush and
        /// _totalPull, so it can disagree with them.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _netPushPull;

        /// <summary>
        /// May be null. Ordering puts null before any non-null string, and hashing counts it as 0.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _targetDateTerm;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int _targetDateDeltaMin;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _targetDateDeltaLabel;

        // Rendering.ViewModelComparers reads the fields under these names.
        internal TimelineEventDurationType nb => _durationType;
        internal int nc => _numPushPullActivities;
        internal int nd => _numCriticalPushActivities;
        internal int ne => _numCriticalPullActivities;
        internal int nf => _totalPush;
        internal int ng => _totalPull;
        internal int nh => _netPushPull;
        internal string ni => _targetDateTerm;
        internal int nj => _targetDateDeltaMin;
        internal string nk => _targetDateDeltaLabel;

        /// <summary>
        /// The Field index on each property gives its position in the record, from 0 to 9, which is
        /// the order CompareFields walks.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public TimelineEventDurationType durationType => _durationType;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public int numPushPullActivities => _numPushPullActivities;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public int numCriticalPushActivities => _numCriticalPushActivities;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public int numCriticalPullActivities => _numCriticalPullActivities;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
        public int totalPush => _totalPush;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
        public int totalPull => _totalPull;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
        public int netPushPull => _netPushPull;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
        public string targetDateTerm => _targetDateTerm;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
        public int targetDateDeltaMin => _targetDateDeltaMin;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
        public string targetDateDeltaLabel => _targetDateDeltaLabel;

        /// <summary>
        /// Takes the values as given, with no range or null checks: negative counts and null
        /// strings are stored and later compared and hashed like any other value.
        /// </summary>
        public ProgressIntervalDescription(TimelineEventDurationType durationType, int numPushPullActivities, int numCriticalPushActivities, int numCriticalPullActivities, int totalPush, int totalPull, int netPushPull, string targetDateTerm, int targetDateDeltaMin, string targetDateDeltaLabel)
        {
            _durationType = durationType;
            _numPushPullActivities = numPushPullActivities;
            _numCriticalPushActivities = numCriticalPushActivities;
            _numCriticalPullActivities = numCriticalPullActivities;
            _totalPush = totalPush;
            _totalPull = totalPull;
            _netPushPull = netPushPull;
            _targetDateTerm = targetDateTerm;
            _targetDateDeltaMin = targetDateDeltaMin;
            _targetDateDeltaLabel = targetDateDeltaLabel;
        }

        public override string ToString()
        {
            // Formats through F# printf with the %+A specifier, which prints the record
            // structurally as its field names and values.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ProgressIntervalDescription, string>, Unit, string, string, ProgressIntervalDescription>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Yields -1, 0 or 1 by explicit tests rather than by subtracting, so a pair such as
        /// int.MinValue and 1 cannot overflow into the wrong sign.
        /// </summary>
        private static int CompareInt(int left, int right)
        {
            return (left < right) ? (-1) : ((left > right) ? 1 : 0);
        }

        /// <summary>
        /// Lexicographic order over the fields; the first field that differs decides and later
        /// fields are never read. Example: equal duration types with numPushPullActivities 3
        /// against 5 return -1 at the second step, whatever the totals or labels. other must be
        /// non-null, and the callers check that first.
        /// </summary>
        private int CompareFields(ProgressIntervalDescription other)
        {
            int result = (_durationType < other._durationType) ? (-1) : ((_durationType > other._durationType) ? 1 : 0);
            if (result != 0)
            {
                return result;
            }
            result = CompareInt(_numPushPullActivities, other._numPushPullActivities);
            if (result != 0)
            {
                return result;
            }
            result = CompareInt(_numCriticalPushActivities, other._numCriticalPushActivities);
            if (result != 0)
            {
                return result;
            }
            result = CompareInt(_numCriticalPullActivities, other._numCriticalPullActivities);
            if (result != 0)
            {
                return result;
            }
            result = CompareInt(_totalPush, other._totalPush);
            if (result != 0)
            {
                return result;
            }
            result = CompareInt(_totalPull, other._totalPull);
            if (result != 0)
            {
                return result;
            }
            result = CompareInt(_netPushPull, other._netPushPull);
            if (result != 0)
            {
                return result;
            }
            // Ordinal comparison ignores culture and agrees with the string.Equals used in
            // FieldsEqual. A null term sorts before any non-null term, and only the sign of the
            // result is meaningful.
            result = string.CompareOrdinal(_targetDateTerm, other._targetDateTerm);
            if (result != 0)
            {
                return result;
            }
            result = CompareInt(_targetDateDeltaMin, other._targetDateDeltaMin);
            if (result != 0)
            {
                return result;
            }
            // The last field is returned directly, so 0 comes out only when all ten fields match.
            return string.CompareOrdinal(_targetDateDeltaLabel, other._targetDateDeltaLabel);
        }

        /// <summary>
        /// A null argument returns 1, which places null before every instance; otherwise the fields
        /// decide.
        /// </summary>
        public int CompareTo(ProgressIntervalDescription obj)
        {
            if (this != null)
            {
                return (obj != null) ? CompareFields(obj) : 1;
            }
            return (obj != null) ? (-1) : 0;
        }

        /// <summary>
        /// Casts without a type test: null reaches the typed overload and returns 1, while an
        /// object of another type throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ProgressIntervalDescription)obj);
        }

        /// <summary>
        /// The comparer argument is not consulted. The result matches CompareTo(obj) for the same
        /// argument, including the cast exception.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ProgressIntervalDescription other = (ProgressIntervalDescription)obj;
            if (this != null)
            {
                return (other != null) ? CompareFields(other) : 1;
            }
            return (other != null) ? (-1) : 0;
        }

        /// <summary>
        /// Folds the fields from last to first. Each step adds the fixed constant, the field's
        /// value or hash, and the running hash shifted left 6 plus shifted right 2, so every field
        /// affects the result. Strings use their own GetHashCode, with null as 0, and comp is
        /// unused. Trace: the first step starts from 0, so both shifts give 0 and hash becomes the
        /// constant plus the label's hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (_targetDateDeltaLabel?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _targetDateDeltaMin + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + (_targetDateTerm?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _netPushPull + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _totalPull + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _totalPush + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _numCriticalPullActivities + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _numCriticalPushActivities + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + _numPushPullActivities + ((hash << 6) + (hash >> 2));
                // The cast feeds the enum's underlying value into the hash, the same value
                // CompareFields orders by.
                hash = -1640531527 + (int)_durationType + ((hash << 6) + (hash >> 2));
                return hash;
            }
            return 0;
        }

        /// <summary>
        /// Passes F#'s generic equality comparer to the structural overload, which ignores it, so
        /// both overloads return the same number.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks the same ten fields as CompareFields. string.Equals is ordinal and treats two
        /// nulls as equal, so this is true exactly when CompareFields returns 0.
        /// </summary>
        private bool FieldsEqual(ProgressIntervalDescription other)
        {
            return _durationType == other._durationType
                && _numPushPullActivities == other._numPushPullActivities
                && _numCriticalPushActivities == other._numCriticalPushActivities
                && _numCriticalPullActivities == other._numCriticalPullActivities
                && _totalPush == other._totalPush
                && _totalPull == other._totalPull
                && _netPushPull == other._netPushPull
                && string.Equals(_targetDateTerm, other._targetDateTerm)
                && _targetDateDeltaMin == other._targetDateDeltaMin
                && string.Equals(_targetDateDeltaLabel, other._targetDateDeltaLabel);
        }

        /// <summary>
        /// Unlike CompareTo(object), an argument of another type gives false instead of throwing;
        /// the comparer is not used.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ProgressIntervalDescription progressDescription = obj as ProgressIntervalDescription;
                return progressDescription != null && FieldsEqual(progressDescription);
            }
            return obj == null;
        }

        /// <summary>
        /// A null argument gives false.
        /// </summary>
        public bool Equals(ProgressIntervalDescription obj)
        {
            if (this != null)
            {
                return obj != null && FieldsEqual(obj);
            }
            return obj == null;
        }

        /// <summary>
        /// Routes through Equals(ProgressIntervalDescription), so all three equality overloads
        /// share FieldsEqual.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ProgressIntervalDescription progressDescription = obj as ProgressIntervalDescription;
            // This returns false for null or for any object that is not a ProgressIntervalDescription.
            return (progressDescription != null && Equals(progressDescription)) ? true : false;
        }
    }
}
