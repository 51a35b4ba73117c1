using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Zenbera.Shared
{
    /// <summary>
    /// Immutable record whose equality, ordering and hash all use the same four fields, so two
    /// instances that compare as 0 are also Equal.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class EditBatchDescription :
        IEquatable<EditBatchDescription>,
        IStructuralEquatable,
        IComparable<EditBatchDescription>,
        IComparable,
        IStructuralComparable,
        ITimelineEventDescription
    {
        private const int HashSeed = -1640531527;

        internal int numEditsField;
        internal string targetDateTermField;
        internal int targetDateDeltaMinField;
        internal string targetDateDeltaLabelField;

        public EditBatchDescription(int numEdits, string targetDateTerm, int targetDateDeltaMin, string targetDateDeltaLabel)
        {
            numEditsField = numEdits;
            targetDateTermField = targetDateTerm;
            targetDateDeltaMinField = targetDateDeltaMin;
            targetDateDeltaLabelField = targetDateDeltaLabel;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int numEdits => numEditsField;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string targetDateTerm => targetDateTermField;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int targetDateDeltaMin => targetDateDeltaMinField;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string targetDateDeltaLabel => targetDateDeltaLabelField;

        public override string ToString()
        {
            // "%+A" prints the record structurally, field by field.
            var format = new PrintfFormat<FSharpFunc<EditBatchDescription, string>, Unit, string, string, EditBatchDescription>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EditBatchDescription, string>>(format).Invoke(this);
        }

        public int CompareTo(EditBatchDescription obj)
        {
            // A null argument sorts before every instance.
            if (obj == null)
            {
                return 1;
            }

            // Order: numEdits, then targetDateTerm, then targetDateDeltaMin, then
            // targetDateDeltaLabel. Strings compare ordinally, matching the ordinal string.Equals
            // in Equals.
            int result = numEditsField.CompareTo(obj.numEditsField);
            if (result != 0)
            {
                return result;
            }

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
            // Any argument that is neither null nor an EditBatchDescription throws
            // InvalidCastException.
            return CompareTo((EditBatchDescription)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            return CompareTo((EditBatchDescription)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are mixed in reverse declaration order, and a null string contributes 0.
            int hash = 0;
            hash = Mix(hash, targetDateDeltaLabelField != null ? targetDateDeltaLabelField.GetHashCode() : 0);
            hash = Mix(hash, targetDateDeltaMinField);
            hash = Mix(hash, targetDateTermField != null ? targetDateTermField.GetHashCode() : 0);
            hash = Mix(hash, numEditsField);
            return hash;
        }

        private static int Mix(int hash, int value)
        {
            // Adds the constant at every step. From hash 0 with value 5 this gives -1640531522.
            return HashSeed + (value + ((hash << 6) + (hash >> 2)));
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return Equals(obj as EditBatchDescription);
        }

        public bool Equals(EditBatchDescription obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A null string equals only another null string.
            return numEditsField == obj.numEditsField
                && string.Equals(targetDateTermField, obj.targetDateTermField)
                && targetDateDeltaMinField == obj.targetDateDeltaMinField
                && string.Equals(targetDateDeltaLabelField, obj.targetDateDeltaLabelField);
        }

        public override bool Equals(object obj)
        {
            EditBatchDescription other = obj as EditBatchDescription;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }
}
