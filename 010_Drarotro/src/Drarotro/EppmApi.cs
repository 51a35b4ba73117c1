/*
 * Provides ordering, hashing and equality helpers for the activity, calendar, relationship and WBS
 * records of ApiResponse. String fields are compared ordinally, and hashes are built by folding
 * each field's hash into a running value through MixFieldHash, starting from 0. Several compare
 * helpers take an incoming n, the result of comparing earlier fields, and return it unchanged when
 * it is non-zero, so they can be chained. Long equality checks are split across helpers, and each
 * helper hands the remaining fields to the next one. The trailing Unit parameters are never read,
 * and the helpers here pass null for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using static Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers;
using Microsoft.FSharp.Collections;

namespace Drarotro
{
    public static partial class EppmApi
    {
        public static partial class ApiResponse
        {
            /// <summary>
            /// Added on every mix step. Mixing a single null or zero-hash field into a starting
            /// hash of 0 therefore gives exactly this constant, not 0.
            /// </summary>
            private const int FieldHashSeed = -1640531527;

            /// <summary>
            /// Folds one field hash into the running hash as seed + fieldHash + (hash &lt;&lt; 6) +
            /// (hash &gt;&gt; 2). The right shift is arithmetic, so a negative hash stays negative.
            /// The previous hash is shifted at every step, so the order of calls matters: mixing A
            /// then B generally differs from mixing B then A.
            /// </summary>
            private static int MixFieldHash(int hash, int fieldHash)
            {
                // The sum is unchecked and wraps on overflow instead of throwing. Example: with
                // hash = 1 and fieldHash = 5, the shifts give 64 and 0, so the result is
                // -1640531527 + 5 + 64 = -1640531458.
                return unchecked(FieldHashSeed + (fieldHash + ((hash << 6) + (hash >> 2))));
            }

            private static int MixFieldHash(int hash, string value)
            {
                // A null string contributes 0. This matches string.Equals, which treats two nulls
                // as equal, so equal field values always contribute the same number.
                return MixFieldHash(hash, value == null ? 0 : value.GetHashCode());
            }

            /// <summary>
            /// A non-zero incoming n (the comparison of the fields before) is passed through
            /// unchanged; zero falls through to field comparison. unitVar is never read, and
            /// callers here pass null.
            /// </summary>
            internal static int CompareActivities(ApiActivity activity, ApiActivity other, int n, Unit unitVar)
            {
                if (n != 0)
                    return n;
                // CompareOrdinal compares character codes, not culture rules. A null sorts before
                // any non-null string and two nulls tie. The first non-zero field result is
                // returned and later fields are not read.
                int result = string.CompareOrdinal(activity.AtCompletionExpenseCost, other.AtCompletionExpenseCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.AtCompletionLaborCost, other.AtCompletionLaborCost);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.AtCompletionLaborUnits, other.AtCompletionLaborUnits);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(activity.AtCompletionMaterialCost, other.AtCompletionMaterialCost);
                if (result != 0)
                    return result;
                // All four fields here tie, so the rest of the ordering comes entirely from
                // CompareActivitiesRest, called with a null unit.
                return CompareActivitiesRest(activity, other, null);
            }

            /// <summary>
            /// Hashes the same 28 fields that ActivitiesEqual checks, so two activities equal under
            /// ActivitiesEqual always get the same hash. A field added to one of them must be added
            /// to the other to keep this rule.
            /// </summary>
            internal static int HashActivity(ApiActivity activity, Unit unitVar)
            {
                // The fields are listed in reverse alphabetical order. Reordering the array
                // changes every hash value, because MixFieldHash depends on order. A new array is
                // allocated on each call.
                string[] fields =
                {
                    activity.FinishVariance,
                    activity.FinishDate,
                    activity.ExpenseCostVariance,
                    activity.EarlyStartDate,
                    activity.EarlyFinishDate,
                    activity.DrivingFloatPathLevel,
                    activity.DrivingFloatPath,
                    activity.CurrentTotalCost,
                    activity.CurrentNonPLaborCost,
                    activity.CurrentNonLaborUnits,
                    activity.CurrentMaterialCost,
                    activity.CurrentLaborUnits,
                    activity.CurrentLaborCost,
                    activity.CurrentExpenseCost,
                    activity.CurrentDuration,
                    activity.ConstraintType,
                    activity.ConstraintDate,
                    activity.CompletedNonLaborUnits,
                    activity.CompletedLaborUnits,
                    activity.CompletedDuration,
                    activity.AtCompletionTotalCost,
                    activity.AtCompletionNonPLaborCost,
                    activity.AtCompletionNonLaborUnits,
                    activity.AtCompletionMaterialCost,
                    activity.AtCompletionLaborUnits,
                    activity.AtCompletionLaborCost,
                    activity.AtCompletionExpenseCost,
                    activity.AtCompletionDuration
                };
                // Starting from 0, the first field yields the seed plus that field's hash, and
                // each later field is folded on top.
                int hash = 0;
                foreach (string field in fields)
                    hash = MixFieldHash(hash, field);
                return hash;
            }

            /// <summary>
            /// Last link of the chain started by ActivitiesEqualFromAtCompletionExpenseCost. It
            /// checks the nine fields from CurrentNonPLaborCost through FinishVariance in
            /// alphabetical order. Static string.Equals is ordinal, and a null equals only another
            /// null.
            /// </summary>
            internal static bool ActivitiesEqualFromCurrentNonPLaborCost(ApiActivity activity, ApiActivity other, Unit unitVar)
            {
                return string.Equals(activity.CurrentNonPLaborCost, other.CurrentNonPLaborCost)
                    && string.Equals(activity.CurrentTotalCost, other.CurrentTotalCost)
                    && string.Equals(activity.DrivingFloatPath, other.DrivingFloatPath)
                    && string.Equals(activity.DrivingFloatPathLevel, other.DrivingFloatPathLevel)
                    && string.Equals(activity.EarlyFinishDate, other.EarlyFinishDate)
                    && string.Equals(activity.EarlyStartDate, other.EarlyStartDate)
                    && string.Equals(activity.ExpenseCostVariance, other.ExpenseCostVariance)
                    && string.Equals(activity.FinishDate, other.FinishDate)
                    && string.Equals(activity.FinishVariance, other.FinishVariance);
            }

            /// <summary>
            /// Middle link of that chain. It checks nine fields, CompletedNonLaborUnits through
            /// CurrentNonLaborUnits, and then defers to ActivitiesEqualFromCurrentNonPLaborCost
            /// only if all of them match.
            /// </summary>
            internal static bool ActivitiesEqualFromCompletedNonLaborUnits(ApiActivity activity, ApiActivity other, Unit unitVar)
            {
                return string.Equals(activity.CompletedNonLaborUnits, other.CompletedNonLaborUnits)
                    && string.Equals(activity.ConstraintDate, other.ConstraintDate)
                    && string.Equals(activity.ConstraintType, other.ConstraintType)
                    && string.Equals(activity.CurrentDuration, other.CurrentDuration)
                    && string.Equals(activity.CurrentExpenseCost, other.CurrentExpenseCost)
                    && string.Equals(activity.CurrentLaborCost, other.CurrentLaborCost)
                    && string.Equals(activity.CurrentLaborUnits, other.CurrentLaborUnits)
                    && string.Equals(activity.CurrentMaterialCost, other.CurrentMaterialCost)
                    && string.Equals(activity.CurrentNonLaborUnits, other.CurrentNonLaborUnits)
                    && ActivitiesEqualFromCurrentNonPLaborCost(activity, other, null);
            }

            /// <summary>
            /// Head of a three-link chain that covers 27 fields: every field ActivitiesEqual checks
            /// except AtCompletionDuration. The &amp;&amp; operators stop at the first mismatch, so
            /// later links are not called.
            /// </summary>
            internal static bool ActivitiesEqualFromAtCompletionExpenseCost(ApiActivity activity, ApiActivity other, Unit unitVar)
            {
                return string.Equals(activity.AtCompletionExpenseCost, other.AtCompletionExpenseCost)
                    && string.Equals(activity.AtCompletionLaborCost, other.AtCompletionLaborCost)
                    && string.Equals(activity.AtCompletionLaborUnits, other.AtCompletionLaborUnits)
                    && string.Equals(activity.AtCompletionMaterialCost, other.AtCompletionMaterialCost)
                    && string.Equals(activity.AtCompletionNonLaborUnits, other.AtCompletionNonLaborUnits)
                    && string.Equals(activity.AtCompletionNonPLaborCost, other.AtCompletionNonPLaborCost)
                    && string.Equals(activity.AtCompletionTotalCost, other.AtCompletionTotalCost)
                    && string.Equals(activity.CompletedDuration, other.CompletedDuration)
                    && string.Equals(activity.CompletedLaborUnits, other.CompletedLaborUnits)
                    && ActivitiesEqualFromCompletedNonLaborUnits(activity, other, null);
            }

            /// <summary>
            /// Last link of the ActivitiesEqual chain. It checks ten fields, CurrentNonLaborUnits
            /// through FinishVariance. This is the same run as
            /// ActivitiesEqualFromCurrentNonPLaborCost plus one leading field, because the two
            /// chains split their fields at offsets one apart.
            /// </summary>
            internal static bool ActivitiesEqualFromCurrentNonLaborUnits(ApiActivity activity, ApiActivity other, Unit unitVar)
            {
                return string.Equals(activity.CurrentNonLaborUnits, other.CurrentNonLaborUnits)
                    && string.Equals(activity.CurrentNonPLaborCost, other.CurrentNonPLaborCost)
                    && string.Equals(activity.CurrentTotalCost, other.CurrentTotalCost)
                    && string.Equals(activity.DrivingFloatPath, other.DrivingFloatPath)
                    && string.Equals(activity.DrivingFloatPathLevel, other.DrivingFloatPathLevel)
                    && string.Equals(activity.EarlyFinishDate, other.EarlyFinishDate)
                    && string.Equals(activity.EarlyStartDate, other.EarlyStartDate)
                    && string.Equals(activity.ExpenseCostVariance, other.ExpenseCostVariance)
                    && string.Equals(activity.FinishDate, other.FinishDate)
                    && string.Equals(activity.FinishVariance, other.FinishVariance);
            }

            /// <summary>
            /// Middle link of the ActivitiesEqual chain. It checks CompletedLaborUnits through
            /// CurrentMaterialCost, nine fields, before handing off to
            /// ActivitiesEqualFromCurrentNonLaborUnits.
            /// </summary>
            internal static bool ActivitiesEqualFromCompletedLaborUnits(ApiActivity activity, ApiActivity other, Unit unitVar)
            {
                return string.Equals(activity.CompletedLaborUnits, other.CompletedLaborUnits)
                    && string.Equals(activity.CompletedNonLaborUnits, other.CompletedNonLaborUnits)
                    && string.Equals(activity.ConstraintDate, other.ConstraintDate)
                    && string.Equals(activity.ConstraintType, other.ConstraintType)
                    && string.Equals(activity.CurrentDuration, other.CurrentDuration)
                    && string.Equals(activity.CurrentExpenseCost, other.CurrentExpenseCost)
                    && string.Equals(activity.CurrentLaborCost, other.CurrentLaborCost)
                    && string.Equals(activity.CurrentLaborUnits, other.CurrentLaborUnits)
                    && string.Equals(activity.CurrentMaterialCost, other.CurrentMaterialCost)
                    && ActivitiesEqualFromCurrentNonLaborUnits(activity, other, null);
            }

            /// <summary>
            /// Head of the full equality chain. With its two links, it checks 9 + 9 + 10 = 28
            /// fields in alphabetical order, the same set HashActivity mixes. It returns false as
            /// soon as any field differs.
            /// </summary>
            internal static bool ActivitiesEqual(ApiActivity activity, ApiActivity other, Unit unitVar)
            {
                return string.Equals(activity.AtCompletionDuration, other.AtCompletionDuration)
                    && string.Equals(activity.AtCompletionExpenseCost, other.AtCompletionExpenseCost)
                    && string.Equals(activity.AtCompletionLaborCost, other.AtCompletionLaborCost)
                    && string.Equals(activity.AtCompletionLaborUnits, other.AtCompletionLaborUnits)
                    && string.Equals(activity.AtCompletionMaterialCost, other.AtCompletionMaterialCost)
                    && string.Equals(activity.AtCompletionNonLaborUnits, other.AtCompletionNonLaborUnits)
                    && string.Equals(activity.AtCompletionNonPLaborCost, other.AtCompletionNonPLaborCost)
                    && string.Equals(activity.AtCompletionTotalCost, other.AtCompletionTotalCost)
                    && string.Equals(activity.CompletedDuration, other.CompletedDuration)
                    && ActivitiesEqualFromCompletedLaborUnits(activity, other, null);
            }

            /// <summary>
            /// Key order is ObjectId, ProjectId, Type, then Name. Only when all earlier keys tie
            /// does the calendar name decide.
            /// </summary>
            internal static int CompareCalendarKeys(ApiCalendar calendar, ApiCalendar other, Unit unitVar)
            {
                // Has the same body as CompareCalendarKeysOrdinal. CompareCalendars ends with this
                // method, while CompareCalendarsWithComparer ends with the other one, so any
                // change to key order must be made in both.
                int result = string.CompareOrdinal(calendar.ObjectId, other.ObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(calendar.ProjectId, other.ProjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(calendar.Type, other.Type);
                if (result != 0)
                    return result;
                return string.CompareOrdinal(calendar.Name, other.Name);
            }

            /// <summary>
            /// The nested arrays decide before any key field. If the StandardWorkWeek arrays
            /// differ, ObjectId and the later keys are never compared. The element comparer is
            /// fixed to the F# GenericComparer.
            /// </summary>
            internal static int CompareCalendars(ApiCalendar calendar, ApiCalendar other, int n, Unit unitVar)
            {
                if (n != 0)
                    return n;
                // Array elements of type ApiStandardWorkWeek are compared through F# structural
                // comparison, not through string ordering.
                int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<ApiStandardWorkWeek[]>(LanguagePrimitives.GenericComparer, calendar.StandardWorkWeek, other.StandardWorkWeek);
                if (result != 0)
                    return result;
                result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<ApiHolidayOrExceptions[]>(LanguagePrimitives.GenericComparer, calendar.HolidayOrExceptions, other.HolidayOrExceptions);
                if (result != 0)
                    return result;
                // Reached only when both nested arrays compare equal, so the four key strings
                // break the tie.
                return CompareCalendarKeys(calendar, other, null);
            }

            /// <summary>
            /// Same ObjectId, ProjectId, Type, Name order as CompareCalendarKeys, with null sorting
            /// first at each step.
            /// </summary>
            internal static int CompareCalendarKeysOrdinal(ApiCalendar calendar, ApiCalendar other, Unit unitVar)
            {
                int result = string.CompareOrdinal(calendar.ObjectId, other.ObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(calendar.ProjectId, other.ProjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(calendar.Type, other.Type);
                if (result != 0)
                    return result;
                return string.CompareOrdinal(calendar.Name, other.Name);
            }

            /// <summary>
            /// Same steps as CompareCalendars, but the caller's comp is used for the nested arrays,
            /// so an outer structural comparison reaches the elements through that comparer.
            /// </summary>
            internal static int CompareCalendarsWithComparer(IComparer comp, ApiCalendar calendar, ApiCalendar other, int n, Unit unitVar)
            {
                if (n != 0)
                    return n;
                int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<ApiStandardWorkWeek[]>(comp, calendar.StandardWorkWeek, other.StandardWorkWeek);
                if (result != 0)
                    return result;
                result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<ApiHolidayOrExceptions[]>(comp, calendar.HolidayOrExceptions, other.HolidayOrExceptions);
                if (result != 0)
                    return result;
                // Once the arrays tie, comp plays no part; the key strings are compared ordinally.
                return CompareCalendarKeysOrdinal(calendar, other, null);
            }

            /// <summary>
            /// Fields are mixed from Name back to ProjectObjectId. comp is applied only to the two
            /// nested arrays.
            /// </summary>
            internal static int HashCalendar(IEqualityComparer comp, ApiCalendar calendar, Unit unitVar)
            {
                // Starting from 0, the hash depends on the order of the mix calls below. Swapping
                // any two of them changes the value.
                int hash = 0;
                hash = MixFieldHash(hash, calendar.Name);
                hash = MixFieldHash(hash, calendar.Type);
                hash = MixFieldHash(hash, calendar.ProjectId);
                hash = MixFieldHash(hash, calendar.ObjectId);
                // The nested arrays are hashed through comp first, and the resulting int is folded
                // in like any other field hash.
                hash = MixFieldHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiHolidayOrExceptions[]>(comp, calendar.HolidayOrExceptions));
                hash = MixFieldHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiStandardWorkWeek[]>(comp, calendar.StandardWorkWeek));
                hash = MixFieldHash(hash, calendar.ProjectObjectId);
                return hash;
            }

            /// <summary>
            /// Nested arrays are compared first through comp, then the string fields ordinally.
            /// ProjectObjectId is not compared here.
            /// </summary>
            internal static bool CalendarsEqualWithComparer(ApiCalendar calendar, ApiCalendar other, IEqualityComparer comp, Unit unitVar)
            {
                // A mismatch in the nested arrays, judged by comp, returns false before any string
                // is examined. The strings are then checked in the same order CompareCalendarKeys
                // uses.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ApiStandardWorkWeek[]>(comp, calendar.StandardWorkWeek, other.StandardWorkWeek)
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ApiHolidayOrExceptions[]>(comp, calendar.HolidayOrExceptions, other.HolidayOrExceptions)
                    && string.Equals(calendar.ObjectId, other.ObjectId)
                    && string.Equals(calendar.ProjectId, other.ProjectId)
                    && string.Equals(calendar.Type, other.Type)
                    && string.Equals(calendar.Name, other.Name);
            }

            /// <summary>
            /// It uses F# ER equality for the nested arrays, under which NaN equals NaN.
            /// </summary>
            internal static bool CalendarsEqual(ApiCalendar calendar, ApiCalendar other, Unit unitVar)
            {
                // Unlike CalendarsEqualWithComparer, no comparer is passed in, so nested-array
                // equality is fixed regardless of the caller's context.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiStandardWorkWeek[]>(calendar.StandardWorkWeek, other.StandardWorkWeek)
                    && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiHolidayOrExceptions[]>(calendar.HolidayOrExceptions, other.HolidayOrExceptions)
                    && string.Equals(calendar.ObjectId, other.ObjectId)
                    && string.Equals(calendar.ProjectId, other.ProjectId)
                    && string.Equals(calendar.Type, other.Type)
                    && string.Equals(calendar.Name, other.Name);
            }

            /// <summary>
            /// Links sort by predecessor activity, then predecessor project, then successor
            /// activity and project. ObjectId only breaks ties. Type and Lag are not compared, so
            /// links differing only there compare as 0.
            /// </summary>
            internal static int CompareRelationships(ApiRelationship relationship, ApiRelationship other, Unit unitVar)
            {
                // Each step uses ordinal comparison with null first, and the first non-zero result
                // is returned. Example: links with predecessor activities "A" and "B" order by
                // that field alone, whatever their successors are.
                int result = string.CompareOrdinal(relationship.PredecessorActivityObjectId, other.PredecessorActivityObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(relationship.PredecessorProjectObjectId, other.PredecessorProjectObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(relationship.SuccessorActivityObjectId, other.SuccessorActivityObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(relationship.SuccessorProjectObjectId, other.SuccessorProjectObjectId);
                if (result != 0)
                    return result;
                return string.CompareOrdinal(relationship.ObjectId, other.ObjectId);
            }

            /// <summary>
            /// Has the same body as CompareRelationships, so any change to the key order must be
            /// made in both to keep them in step.
            /// </summary>
            internal static int CompareRelationshipsOrdinal(ApiRelationship relationship, ApiRelationship other, Unit unitVar)
            {
                int result = string.CompareOrdinal(relationship.PredecessorActivityObjectId, other.PredecessorActivityObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(relationship.PredecessorProjectObjectId, other.PredecessorProjectObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(relationship.SuccessorActivityObjectId, other.SuccessorActivityObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(relationship.SuccessorProjectObjectId, other.SuccessorProjectObjectId);
                if (result != 0)
                    return result;
                return string.CompareOrdinal(relationship.ObjectId, other.ObjectId);
            }

            /// <summary>
            /// Mixing starts at ObjectId and ends with Lag. The hash includes Type and Lag,
            /// which CompareRelationships ignores.
            /// </summary>
            internal static int HashRelationship(ApiRelationship relationship, Unit unitVar)
            {
                // Starting from 0, fields are mixed in order, and reordering them changes every
                // hash. The overload chosen for Type and Lag follows their declared types.
                int hash = 0;
                hash = MixFieldHash(hash, relationship.ObjectId);
                hash = MixFieldHash(hash, relationship.SuccessorProjectObjectId);
                hash = MixFieldHash(hash, relationship.SuccessorActivityObjectId);
                hash = MixFieldHash(hash, relationship.PredecessorProjectObjectId);
                hash = MixFieldHash(hash, relationship.PredecessorActivityObjectId);
                hash = MixFieldHash(hash, relationship.Type);
                hash = MixFieldHash(hash, relationship.Lag);
                return hash;
            }

            /// <summary>
            /// Elements sort by Name first, so items with the same name from different projects sit
            /// together. ObjectId, ParentObjectId and ProjectObjectId break ties in that order, all
            /// ordinal with null first.
            /// </summary>
            internal static int CompareWbs(ApiWbs wbs, ApiWbs other, Unit unitVar)
            {
                // Name is compared ordinally, so case matters: "a" and "A" do not tie, and
                // uppercase letters sort before lowercase.
                int result = string.CompareOrdinal(wbs.Name, other.Name);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(wbs.ObjectId, other.ObjectId);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(wbs.ParentObjectId, other.ParentObjectId);
                if (result != 0)
                    return result;
                // Returns 0 only when Name, ObjectId, ParentObjectId and ProjectObjectId all tie.
                return string.CompareOrdinal(wbs.ProjectObjectId, other.ProjectObjectId);
            }
        }
    }
}
