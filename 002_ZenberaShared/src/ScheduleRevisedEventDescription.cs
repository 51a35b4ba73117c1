/*
 * An immutable record of four values (an event count, a target-date term, a minute delta and a
 * delta label) that can be used as a timeline event description. Equality checks all four fields,
 * comparing strings ordinally. Ordering compares the fields in declaration order. Hashing mixes
 * them in reverse order. Text output uses F# structural formatting.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Zenbera.Shared
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ScheduleRevisedEventDescription :
        IEquatable<ScheduleRevisedEventDescription>,
        IStructuralEquatable,
        IComparable<ScheduleRevisedEventDescription>,
        IComparable,
        IStructuralComparable,
        ITimelineEventDescription
    {
        /// <summary>
        /// Added at every Mix step, so even all-zero fields give a nonzero hash.
        /// </summary>
        private const int HashSeed = -1640531527;

        /// <summary>
        /// Set once by the constructor; the public properties below only read them.
        /// </summary>
        internal int numEventsField;
        internal string targetDateTermField;
        internal int targetDateDeltaMinField;
        internal string targetDateDeltaLabelField;

        /// <summary>
        /// No validation: null strings and any integers are accepted. Equality, ordering and
        /// hashing all tolerate null strings.
        /// </summary>
        public ScheduleRevisedEventDescription(int numEvents, string targetDateTerm, int targetDateDeltaMin, string targetDateDeltaLabel)
        {
            numEventsField = numEvents;
            targetDateTermField = targetDateTerm;
            targetDateDeltaMinField = targetDateDeltaMin;
            targetDateDeltaLabelField = targetDateDeltaLabel;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int numEvents => numEventsField;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string targetDateTerm => targetDateTermField;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int targetDateDeltaMin => targetDateDeltaMinField;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string targetDateDeltaLabel => targetDateDeltaLabelField;

        public override string ToString()
        {
            // "%+A" prints the record structurally, listing each field name with its value.
            var format = new PrintfFormat<FSharpFunc<ScheduleRevisedEventDescription, string>, Unit, string, string, ScheduleRevisedEventDescription>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScheduleRevisedEventDescription, string>>(format).Invoke(this);
        }

        public int CompareTo(ScheduleRevisedEventDescription obj)
        {
            // A null argument sorts before any instance.
            if (obj == null)
            {
                return 1;
            }

            // Order: numEvents, then targetDateTerm, then targetDateDeltaMin, then
            // targetDateDeltaLabel. Strings compare ordinally, matching the ordinal string.Equals
            // in Equals.
            int result = numEventsField.CompareTo(obj.numEventsField);
            if (result != 0)
            {
                return result;
            }

            // CompareOrdinal ranks null below every non-null string, so a null term sorts first.
            result = string.CompareOrdinal(targetDateTermField, obj.targetDateTermField);
            if (result != 0)
            {
                return result;
            }

            result = targetDateDeltaMinField.CompareTo(obj.targetDateDeltaMinField);
            if (result != 0)
            {
                return result;
            }

            return string.CompareOrdinal(targetDateDeltaLabelField, obj.targetDateDeltaLabelField);
        }

        public int CompareTo(object obj)
        {
            // Any argument that is neither null nor a ScheduleRevisedEventDescription throws
            // InvalidCastException.
            return CompareTo((ScheduleRevisedEventDescription)obj);
        }

        /// <summary>
        /// The comparer is ignored; this behaves exactly like CompareTo(object), including throwing
        /// on a foreign type.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((ScheduleRevisedEventDescription)obj);
        }

        /// <summary>
        /// Starts at 0 and folds in the label, delta, term and count in that order, with null
        /// strings contributing 0; comp is ignored. For example, a null label gives Mix(0, 0) =
        /// HashSeed after the first step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = Mix(hash, targetDateDeltaLabelField != null ? targetDateDeltaLabelField.GetHashCode() : 0);
            hash = Mix(hash, targetDateDeltaMinField);
            hash = Mix(hash, targetDateTermField != null ? targetDateTermField.GetHashCode() : 0);
            hash = Mix(hash, numEventsField);
            return hash;
        }

        private static int Mix(int hash, int value)
        {
            // hash >> 2 is an arithmetic shift that keeps the sign. Overflow wraps silently in the
            // default unchecked context.
            return HashSeed + (value + ((hash << 6) + (hash >> 2)));
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// The comparer is ignored; null or another type yields false through the typed overload.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return Equals(obj as ScheduleRevisedEventDescription);
        }

        public bool Equals(ScheduleRevisedEventDescription obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Static string.Equals is ordinal and treats two nulls as equal. This matches the
            // null-as-zero hashing, so equal records hash alike.
            return numEventsField == obj.numEventsField
                && string.Equals(targetDateTermField, obj.targetDateTermField)
                && targetDateDeltaMinField == obj.targetDateDeltaMinField
                && string.Equals(targetDateDeltaLabelField, obj.targetDateDeltaLabelField);
        }

        public override bool Equals(object obj)
        {
            // A null argument or another type yields false rather than throwing.
            ScheduleRevisedEventDescription other = obj as ScheduleRevisedEventDescription;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }
}
