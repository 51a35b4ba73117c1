/*
 * Defines immutable reply records for an activity, a work time and a work breakdown element, each
 * with equality, ordering and hashing behind both the generic and the structural .NET interfaces.
 * The activity and work-time fields are all strings. Every structural overload takes a comparer
 * but passes the call on to the plain method without reading it, so a comparer supplied by a
 * caller never changes the result. Ordering compares fields ordinally in a fixed order, with the
 * first difference deciding. ApiWorkTime and ApiWbs equate and hash their own fields in place.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Drarotro
{
    public static partial class EppmApi
    {
        public static partial class ApiResponse
        {
            /// <summary>
            /// Immutable activity reply. Every field is a string; equality, ordering and hashing go
            /// through ActivitiesEqual, CompareActivities and HashActivity, which walk the same
            /// fields.
            /// </summary>
            [Serializable]
            public sealed class ApiActivity : IEquatable<ApiActivity>, IStructuralEquatable, IComparable<ApiActivity>, IComparable, IStructuralComparable
            {
                /// <summary>
                /// Declaration order matters: CompareActivitiesRest walks these fields in this
                /// order, so a field higher up decides before any field below it, and the
                /// constructor and ToString follow the same order.
                /// </summary>
                public string AtCompletionDuration { get; }
                public string AtCompletionExpenseCost { get; }
                public string AtCompletionLaborCost { get; }
                public string AtCompletionLaborUnits { get; }
                public string AtCompletionMaterialCost { get; }
                public string AtCompletionNonLaborUnits { get; }
                public string AtCompletionNonPLaborCost { get; }
                public string AtCompletionTotalCost { get; }
                public string CompletedDuration { get; }
                public string CompletedLaborUnits { get; }
                public string CompletedNonLaborUnits { get; }
                public string ConstraintDate { get; }
                public string ConstraintType { get; }
                public string CurrentDuration { get; }
                public string CurrentExpenseCost { get; }
                public string CurrentLaborCost { get; }
                public string CurrentLaborUnits { get; }
                public string CurrentMaterialCost { get; }
                public string CurrentNonLaborUnits { get; }
                public string CurrentNonPLaborCost { get; }
                public string CurrentTotalCost { get; }
                public string DrivingFloatPath { get; }
                public string DrivingFloatPathLevel { get; }
                public string EarlyFinishDate { get; }
                public string EarlyStartDate { get; }
                public string ExpenseCostVariance { get; }
                public string FinishDate { get; }
                public string FinishVariance { get; }

                /// <summary>
                /// All 28 parameters are strings taken by position, so two swapped arguments
                /// compile without complaint and only show up as wrong values; nothing here checks
                /// for null.
                /// </summary>
                public ApiActivity(string atCompletionDuration, string atCompletionExpenseCost, string atCompletionLaborCost, string atCompletionLaborUnits, string atCompletionMaterialCost, string atCompletionNonLaborUnits, string atCompletionNonPLaborCost, string atCompletionTotalCost, string completedDuration, string completedLaborUnits, string completedNonLaborUnits, string constraintDate, string constraintType, string currentDuration, string currentExpenseCost, string currentLaborCost, string currentLaborUnits, string currentMaterialCost, string currentNonLaborUnits, string currentNonPLaborCost, string currentTotalCost, string drivingFloatPath, string drivingFloatPathLevel, string earlyFinishDate, string earlyStartDate, string expenseCostVariance, string finishDate, string finishVariance)
                {
                    AtCompletionDuration = atCompletionDuration;
                    AtCompletionExpenseCost = atCompletionExpenseCost;
                    AtCompletionLaborCost = atCompletionLaborCost;
                    AtCompletionLaborUnits = atCompletionLaborUnits;
                    AtCompletionMaterialCost = atCompletionMaterialCost;
                    AtCompletionNonLaborUnits = atCompletionNonLaborUnits;
                    AtCompletionNonPLaborCost = atCompletionNonPLaborCost;
                    AtCompletionTotalCost = atCompletionTotalCost;
                    CompletedDuration = completedDuration;
                    CompletedLaborUnits = completedLaborUnits;
                    CompletedNonLaborUnits = completedNonLaborUnits;
                    ConstraintDate = constraintDate;
                    ConstraintType = constraintType;
                    CurrentDuration = currentDuration;
                    CurrentExpenseCost = currentExpenseCost;
                    CurrentLaborCost = currentLaborCost;
                    CurrentLaborUnits = currentLaborUnits;
                    CurrentMaterialCost = currentMaterialCost;
                    CurrentNonLaborUnits = currentNonLaborUnits;
                    CurrentNonPLaborCost = currentNonPLaborCost;
                    CurrentTotalCost = currentTotalCost;
                    DrivingFloatPath = drivingFloatPath;
                    DrivingFloatPathLevel = drivingFloatPathLevel;
                    EarlyFinishDate = earlyFinishDate;
                    EarlyStartDate = earlyStartDate;
                    ExpenseCostVariance = expenseCostVariance;
                    FinishDate = finishDate;
                    FinishVariance = finishVariance;
                }

                public override string ToString()
                {
                    // Passes name and value pairs to FormatRecord in declaration order; a new
                    // field appears in the text only once its pair is added here.
                    return FormatRecord(
                        ("AtCompletionDuration", AtCompletionDuration),
                        ("AtCompletionExpenseCost", AtCompletionExpenseCost),
                        ("AtCompletionLaborCost", AtCompletionLaborCost),
                        ("AtCompletionLaborUnits", AtCompletionLaborUnits),
                        ("AtCompletionMaterialCost", AtCompletionMaterialCost),
                        ("AtCompletionNonLaborUnits", AtCompletionNonLaborUnits),
                        ("AtCompletionNonPLaborCost", AtCompletionNonPLaborCost),
                        ("AtCompletionTotalCost", AtCompletionTotalCost),
                        ("CompletedDuration", CompletedDuration),
                        ("CompletedLaborUnits", CompletedLaborUnits),
                        ("CompletedNonLaborUnits", CompletedNonLaborUnits),
                        ("ConstraintDate", ConstraintDate),
                        ("ConstraintType", ConstraintType),
                        ("CurrentDuration", CurrentDuration),
                        ("CurrentExpenseCost", CurrentExpenseCost),
                        ("CurrentLaborCost", CurrentLaborCost),
                        ("CurrentLaborUnits", CurrentLaborUnits),
                        ("CurrentMaterialCost", CurrentMaterialCost),
                        ("CurrentNonLaborUnits", CurrentNonLaborUnits),
                        ("CurrentNonPLaborCost", CurrentNonPLaborCost),
                        ("CurrentTotalCost", CurrentTotalCost),
                        ("DrivingFloatPath", DrivingFloatPath),
                        ("DrivingFloatPathLevel", DrivingFloatPathLevel),
                        ("EarlyFinishDate", EarlyFinishDate),
                        ("EarlyStartDate", EarlyStartDate),
                        ("ExpenseCostVariance", ExpenseCostVariance),
                        ("FinishDate", FinishDate),
                        ("FinishVariance", FinishVariance));
                }

                /// <summary>
                /// A null argument sorts first (result 1). Otherwise the first differing field, in
                /// declaration order, decides.
                /// </summary>
                public int CompareTo(ApiActivity obj)
                {
                    if (obj == null)
                    {
                        return 1;
                    }
                    // The ordinal result for AtCompletionDuration is worked out here and passed in
                    // with both activities. Because the comparison is ordinal, "10" sorts before
                    // "9": at the first character, '1' (0x31) is below '9' (0x39).
                    return CompareActivities(this, obj, string.CompareOrdinal(AtCompletionDuration, obj.AtCompletionDuration), null);
                }

                public int CompareTo(object obj)
                {
                    // The cast throws InvalidCastException for an object of another type; a null
                    // object casts to null and so returns 1.
                    return CompareTo((ApiActivity)obj);
                }

                public int CompareTo(object obj, IComparer comp)
                {
                    // comp is ignored, so the same ordinal ordering comes back whatever comparer a
                    // structural caller supplies.
                    return CompareTo((ApiActivity)obj);
                }

                public int GetHashCode(IEqualityComparer comp)
                {
                    // comp is ignored, so this hash equals GetHashCode().
                    return HashActivity(this, null);
                }

                public override int GetHashCode()
                {
                    return HashActivity(this, null);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    // The as cast turns any object that is not an ApiActivity into null, which
                    // Equals(ApiActivity) answers with false.
                    return Equals(obj as ApiActivity);
                }

                public bool Equals(ApiActivity obj)
                {
                    // The null check comes first, so ActivitiesEqual is reached here only with a
                    // non-null obj.
                    return obj != null && ActivitiesEqual(this, obj, null);
                }

                public override bool Equals(object obj)
                {
                    return Equals(obj as ApiActivity);
                }
            }

            /// <summary>
            /// The fields after the four at-completion costs that CompareActivities compares, in
            /// declaration order.
            /// </summary>
            internal static int CompareActivitiesRest(ApiActivity activity, ApiActivity other, Unit unitVar)
            {
                // Each field goes through string.CompareOrdinal, and the first non-zero result is
                // returned as is, so callers must test its sign rather than expect -1 or 1.
                // CompareOrdinal puts null below any string and treats two nulls as equal.
                int result;
                result = string.CompareOrdinal(activity.AtCompletionNonLaborUnits, other.AtCompletionNonLaborUnits);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.AtCompletionNonPLaborCost, other.AtCompletionNonPLaborCost);
                if (result != 0)
                    return result;
                // Costs compare as text too: "100.5" sorts before "99" because '1' is below '9'.
                result = string.CompareOrdinal(activity.AtCompletionTotalCost, other.AtCompletionTotalCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CompletedDuration, other.CompletedDuration);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CompletedLaborUnits, other.CompletedLaborUnits);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CompletedNonLaborUnits, other.CompletedNonLaborUnits);
                if (result != 0)
                    return result;
                // Date fields compare as text, so their order follows date order only where the
                // text format puts the larger units first.
                result = string.CompareOrdinal(activity.ConstraintDate, other.ConstraintDate);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.ConstraintType, other.ConstraintType);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentDuration, other.CurrentDuration);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentExpenseCost, other.CurrentExpenseCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentLaborCost, other.CurrentLaborCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentLaborUnits, other.CurrentLaborUnits);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentMaterialCost, other.CurrentMaterialCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentNonLaborUnits, other.CurrentNonLaborUnits);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentNonPLaborCost, other.CurrentNonPLaborCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.CurrentTotalCost, other.CurrentTotalCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.DrivingFloatPath, other.DrivingFloatPath);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.DrivingFloatPathLevel, other.DrivingFloatPathLevel);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.EarlyFinishDate, other.EarlyFinishDate);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.EarlyStartDate, other.EarlyStartDate);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.ExpenseCostVariance, other.ExpenseCostVariance);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.FinishDate, other.FinishDate);
                if (result != 0)
                    return result;
                // The last result is returned even when it is zero, so 0 means every field from
                // AtCompletionNonLaborUnits to FinishVariance matched ordinally.
                return string.CompareOrdinal(activity.FinishVariance, other.FinishVariance);
            }

            /// <summary>
            /// One work period of a day, as start and finish time text.
            /// </summary>
            [Serializable]
            [CompilationMapping(SourceConstructFlags.RecordType)]
            public sealed class ApiWorkTime : IEquatable<ApiWorkTime>, IStructuralEquatable, IComparable<ApiWorkTime>, IComparable, IStructuralComparable
            {
                /// <summary>
                /// With sequence 0, F# reflection lists Start as the record's first field; Finish
                /// carries 1.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 0)]
                public string Start { get; }

                [CompilationMapping(SourceConstructFlags.Field, 1)]
                public string Finish { get; }

                public ApiWorkTime(string start, string finish)
                {
                    Start = start;
                    Finish = finish;
                }

                public override string ToString()
                {
                    return FormatRecord(
                        ("Start", Start),
                        ("Finish", Finish));
                }

                public int CompareTo(ApiWorkTime obj)
                {
                    // Goes through the structural overload, which ignores the comparer, so plain
                    // and structural ordering agree; a null obj gets 1 there.
                    return CompareTo(obj, LanguagePrimitives.GenericComparer);
                }

                public int CompareTo(object obj)
                {
                    return CompareTo((ApiWorkTime)obj);
                }

                public int CompareTo(object obj, IComparer comp)
                {
                    // The cast comes before the null check: a null obj passes it and returns 1,
                    // while an object of another type throws.
                    var other = (ApiWorkTime)obj;
                    if (other == null)
                    {
                        return 1;
                    }

                    // Start decides first and Finish only breaks ties: ("08:00", "17:00") sorts
                    // before ("09:00", "12:00") because '8' is below '9' at the second character.
                    int result = string.CompareOrdinal(Start, other.Start);
                    return result != 0 ? result : string.CompareOrdinal(Finish, other.Finish);
                }

                public int GetHashCode(IEqualityComparer comp)
                {
                    // Starts from 0 and mixes Finish in before Start; comp is never read, so every
                    // comparer gets the same hash.
                    int hash = 0;
                    hash = CombineHash(hash, HashString(Finish));
                    return CombineHash(hash, HashString(Start));
                }

                public override int GetHashCode()
                {
                    // GenericEqualityComparer is passed but not read, so this equals the
                    // structural hash.
                    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    return Equals(obj as ApiWorkTime);
                }

                public bool Equals(ApiWorkTime obj)
                {
                    // string.Equals compares ordinally, so for a non-null obj this is true exactly
                    // when CompareTo returns 0, nulls included.
                    return obj != null && string.Equals(Start, obj.Start) && string.Equals(Finish, obj.Finish);
                }

                public override bool Equals(object obj)
                {
                    return Equals(obj as ApiWorkTime);
                }
            }

            public sealed partial class ApiWbs
            {
                /// <summary>
                /// comp is not consulted: all fields are strings compared ordinally.
                /// </summary>
                public int CompareTo(object obj, IComparer comp)
                {
                    // The cast throws InvalidCastException for an object of another type.
                    return CompareTo((ApiWbs)obj);
                }

                public int GetHashCode(IEqualityComparer comp)
                {
                    // Mixes in the six fields from SequenceNumber to ObjectId, the reverse of the
                    // order in which Equals checks them; comp is not read.
                    int hash = 0;
                    hash = CombineHash(hash, HashString(SequenceNumber));
                    hash = CombineHash(hash, HashString(ProjectObjectId));
                    hash = CombineHash(hash, HashString(ParentObjectId));
                    hash = CombineHash(hash, HashString(Name));
                    hash = CombineHash(hash, HashString(Code));
                    return CombineHash(hash, HashString(ObjectId));
                }

                public override int GetHashCode()
                {
                    // StructuralEqualityComparer is passed, but GetHashCode(comp) does not read
                    // it, so both overloads return the same hash.
                    return GetHashCode(StructuralComparisons.StructuralEqualityComparer);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    // The as cast maps an object of another type to null, which Equals(ApiWbs)
                    // answers with false.
                    return Equals(obj as ApiWbs);
                }

                public bool Equals(ApiWbs obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    // && stops at the first mismatch, starting with ObjectId: two elements with
                    // the same ObjectId but different Names stop at Name and return false, so a
                    // shared ObjectId alone does not make them equal.
                    return string.Equals(ObjectId, obj.ObjectId)
                        && string.Equals(Code, obj.Code)
                        && string.Equals(Name, obj.Name)
                        && string.Equals(ParentObjectId, obj.ParentObjectId)
                        && string.Equals(ProjectObjectId, obj.ProjectObjectId)
                        && string.Equals(SequenceNumber, obj.SequenceNumber);
                }

                public override bool Equals(object obj)
                {
                    return Equals(obj as ApiWbs);
                }
            }
        }
    }
}
