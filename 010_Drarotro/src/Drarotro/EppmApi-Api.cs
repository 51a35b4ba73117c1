/*
 * Holds work-schedule data as four immutable record classes: a day label with optional work times,
 * a week made of those day entries, a dated holiday or exception with optional work times, and a
 * collection of those exceptions. Each class gets F#-style structural equality, ordering, hashing
 * and printing by delegating to FSharp.Core LanguagePrimitives helpers. The two wrapper classes
 * compare and hash their arrays through the same generic helpers. Those helpers reach each
 * element's IStructuralComparable or IStructuralEquatable members, so an outer record's result is
 * built from its inner records'. All values are fixed at construction, and every class mixes its
 * hash with the shared FieldHashSeed value.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Drarotro
{
    /// <summary>
    /// Types and functions for interacting with the generated
    /// Eppm web service.
    /// </summary>
    public static partial class EppmApi
    {
        /// <summary>
        /// The response Api type as represented by the web service.
        /// <para/>
        /// This type is mainly used for generic parameter specification
        /// i.e., The actual data returned will align with other
        /// accessed types.
        /// </summary>
        public static partial class ApiResponse
        {
            /// <summary>
            /// Serializable plus CompilationMapping(RecordType) lets F# reflection and printing
            /// treat this class as a record. The Field indices on the properties give the field
            /// order those tools see, so changing them changes how F# code reads and prints the
            /// value.
            /// </summary>
            [Serializable]
            [CompilationMapping(SourceConstructFlags.RecordType)]
            public sealed class ApiStandardWorkHours : IEquatable<ApiStandardWorkHours>, IStructuralEquatable, IComparable<ApiStandardWorkHours>, IComparable, IStructuralComparable
            {
                /// <summary>
                /// DayOfWeek is compared as raw ordinal text, so case matters: "Monday" sorts
                /// before "Tuesday" because 'M' (77) is below 'T' (84), but "monday" sorts after
                /// "Tuesday" because 'm' is 109.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 0)]
                public string DayOfWeek { get; }

                /// <summary>
                /// F# represents None as null at runtime, so a missing list is null here. Some with
                /// an empty array is a separate value that is not equal to None.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1)]
                public FSharpOption<ApiWorkTime[]> WorkTime { get; }

                /// <summary>
                /// Stores the arguments without validation and keeps the caller's array reference.
                /// Mutating that array later changes this record's equality, hash and ordering.
                /// </summary>
                public ApiStandardWorkHours(string dayOfWeek, FSharpOption<ApiWorkTime[]> workTime)
                {
                    DayOfWeek = dayOfWeek;
                    WorkTime = workTime;
                }

                /// <summary>
                /// Uses F# "%+A" structured formatting, so the text shows the record's fields and
                /// nested values.
                /// </summary>
                public override string ToString()
                {
                    var format = new PrintfFormat<FSharpFunc<ApiStandardWorkHours, string>, Unit, string, string, ApiStandardWorkHours>("%+A");
                    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ApiStandardWorkHours, string>>(format).Invoke(this);
                }

                /// <summary>
                /// Sends the typed call through the IComparer overload with F#'s generic comparer,
                /// so every comparison entry point shares one ordering.
                /// </summary>
                public int CompareTo(ApiStandardWorkHours obj)
                {
                    return CompareTo(obj, LanguagePrimitives.GenericComparer);
                }

                /// <summary>
                /// A null argument passes through the cast as null and ends up returning 1. An
                /// object of another type throws InvalidCastException at the cast.
                /// </summary>
                public int CompareTo(object obj)
                {
                    return CompareTo((ApiStandardWorkHours)obj);
                }

                /// <summary>
                /// Orders fields lexicographically: DayOfWeek by ordinal text first, then WorkTime
                /// through F# generic comparison using the supplied comparer.
                /// </summary>
                public int CompareTo(object obj, IComparer comp)
                {
                    var other = (ApiStandardWorkHours)obj;
                    // Any instance sorts after null, so null entries come first in an ascending
                    // sort.
                    if (other == null)
                    {
                        return 1;
                    }

                    int result = string.CompareOrdinal(DayOfWeek, other.DayOfWeek);
                    if (result != 0)
                    {
                        return result;
                    }

                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, WorkTime, other.WorkTime);
                }

                /// <summary>
                /// Mixes fields from last to first. Starting from 0, the first step gives h =
                /// FieldHashSeed + hash(WorkTime). The second gives FieldHashSeed + dayHash + (h
                /// &lt;&lt; 6) + (h &gt;&gt; 2). The int arithmetic wraps on overflow in the
                /// default unchecked context. Because Equals uses the same two fields, equal
                /// records get equal hashes.
                /// </summary>
                public int GetHashCode(IEqualityComparer comp)
                {
                    int hash = 0;
                    hash = FieldHashSeed + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, WorkTime) + ((hash << 6) + (hash >> 2)));
                    // The day uses string's own hash rather than comp, and a null day contributes
                    // 0.
                    int dayHash = DayOfWeek == null ? 0 : DayOfWeek.GetHashCode();
                    hash = FieldHashSeed + (dayHash + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                public override int GetHashCode()
                {
                    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                }

                /// <summary>
                /// Compares the day with ordinal string equality and the work times through comp.
                /// Floating-point behaviour inside the times, such as NaN handling, therefore
                /// follows whatever comparer is passed.
                /// </summary>
                public bool Equals(ApiStandardWorkHours obj, IEqualityComparer comp)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    return string.Equals(DayOfWeek, obj.DayOfWeek)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, WorkTime, obj.WorkTime);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    // Returns false for null and for objects of other types, rather than throwing.
                    return obj is ApiStandardWorkHours other && Equals(other, comp);
                }

                /// <summary>
                /// Uses the equivalence-relation intrinsic, under which NaN equals itself. This
                /// overload can therefore report equal where a partial-equivalence comparer passed
                /// to the other overload would not.
                /// </summary>
                public bool Equals(ApiStandardWorkHours obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    return string.Equals(DayOfWeek, obj.DayOfWeek)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(WorkTime, obj.WorkTime);
                }

                /// <summary>
                /// Unlike CompareTo, returns false instead of throwing when given null or another
                /// type.
                /// </summary>
                public override bool Equals(object obj)
                {
                    return obj is ApiStandardWorkHours other && Equals(other);
                }
            }

            /// <summary>
            /// Wraps one array of per-day entries and has the same record attributes and member
            /// layout as ApiStandardWorkHours.
            /// </summary>
            [Serializable]
            [CompilationMapping(SourceConstructFlags.RecordType)]
            public sealed class ApiStandardWorkWeek : IEquatable<ApiStandardWorkWeek>, IStructuralEquatable, IComparable<ApiStandardWorkWeek>, IComparable, IStructuralComparable
            {
                [CompilationMapping(SourceConstructFlags.Field, 0)]
                public ApiStandardWorkHours[] StandardWorkHours { get; }

                /// <summary>
                /// Keeps the caller's array without copying. The order of days matters, because
                /// arrays compare and hash position by position.
                /// </summary>
                public ApiStandardWorkWeek(ApiStandardWorkHours[] standardWorkHours)
                {
                    StandardWorkHours = standardWorkHours;
                }

                public override string ToString()
                {
                    var format = new PrintfFormat<FSharpFunc<ApiStandardWorkWeek, string>, Unit, string, string, ApiStandardWorkWeek>("%+A");
                    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ApiStandardWorkWeek, string>>(format).Invoke(this);
                }

                public int CompareTo(ApiStandardWorkWeek obj)
                {
                    return CompareTo(obj, LanguagePrimitives.GenericComparer);
                }

                public int CompareTo(object obj)
                {
                    return CompareTo((ApiStandardWorkWeek)obj);
                }

                /// <summary>
                /// The whole ordering is the generic comparison of the two arrays, which reaches
                /// each day entry's CompareTo(object, IComparer) with the same comp.
                /// </summary>
                public int CompareTo(object obj, IComparer comp)
                {
                    var other = (ApiStandardWorkWeek)obj;
                    if (other == null)
                    {
                        return 1;
                    }

                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, StandardWorkHours, other.StandardWorkHours);
                }

                /// <summary>
                /// This is the single-field form of the mix: with hash at 0 the shift terms add
                /// nothing, so the result is FieldHashSeed + the array's hash.
                /// </summary>
                public int GetHashCode(IEqualityComparer comp)
                {
                    int hash = 0;
                    hash = FieldHashSeed + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, StandardWorkHours) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                public override int GetHashCode()
                {
                    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                }

                public bool Equals(ApiStandardWorkWeek obj, IEqualityComparer comp)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, StandardWorkHours, obj.StandardWorkHours);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    return obj is ApiStandardWorkWeek other && Equals(other, comp);
                }

                /// <summary>
                /// Two weeks are equal only when their arrays hold pairwise equal entries at every
                /// index.
                /// </summary>
                public bool Equals(ApiStandardWorkWeek obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(StandardWorkHours, obj.StandardWorkHours);
                }

                public override bool Equals(object obj)
                {
                    return obj is ApiStandardWorkWeek other && Equals(other);
                }
            }

            /// <summary>
            /// Has the same shape and rules as ApiStandardWorkHours, keyed by a Date string instead
            /// of a day name.
            /// </summary>
            [Serializable]
            [CompilationMapping(SourceConstructFlags.RecordType)]
            public sealed class ApiHolidayOrException : IEquatable<ApiHolidayOrException>, IStructuralEquatable, IComparable<ApiHolidayOrException>, IComparable, IStructuralComparable
            {
                [CompilationMapping(SourceConstructFlags.Field, 0)]
                public string Date { get; }

                [CompilationMapping(SourceConstructFlags.Field, 1)]
                public FSharpOption<ApiWorkTime[]> WorkTime { get; }

                /// <summary>
                /// Stores the arguments as given. The work-times array is shared with the caller,
                /// and the date string is not parsed or checked.
                /// </summary>
                public ApiHolidayOrException(string date, FSharpOption<ApiWorkTime[]> workTime)
                {
                    Date = date;
                    WorkTime = workTime;
                }

                public override string ToString()
                {
                    var format = new PrintfFormat<FSharpFunc<ApiHolidayOrException, string>, Unit, string, string, ApiHolidayOrException>("%+A");
                    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ApiHolidayOrException, string>>(format).Invoke(this);
                }

                public int CompareTo(ApiHolidayOrException obj)
                {
                    return CompareTo(obj, LanguagePrimitives.GenericComparer);
                }

                public int CompareTo(object obj)
                {
                    return CompareTo((ApiHolidayOrException)obj);
                }

                public int CompareTo(object obj, IComparer comp)
                {
                    var other = (ApiHolidayOrException)obj;
                    if (other == null)
                    {
                        return 1;
                    }

                    // Compares dates as text, not as parsed dates. Ordinal order matches
                    // chronological order only when the string puts the most significant part
                    // first and uses fixed-width, zero-padded fields.
                    int result = string.CompareOrdinal(Date, other.Date);
                    if (result != 0)
                    {
                        return result;
                    }

                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, WorkTime, other.WorkTime);
                }

                public int GetHashCode(IEqualityComparer comp)
                {
                    int hash = 0;
                    hash = FieldHashSeed + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, WorkTime) + ((hash << 6) + (hash >> 2)));
                    // A null Date contributes 0. A non-null Date uses string's own hash,
                    // independent of comp.
                    int dateHash = Date == null ? 0 : Date.GetHashCode();
                    hash = FieldHashSeed + (dateHash + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                public override int GetHashCode()
                {
                    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                }

                public bool Equals(ApiHolidayOrException obj, IEqualityComparer comp)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    // Equality needs an exact ordinal match of the date text, so two spellings of
                    // the same day count as different records.
                    return string.Equals(Date, obj.Date)
                        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, WorkTime, obj.WorkTime);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    return obj is ApiHolidayOrException other && Equals(other, comp);
                }

                public bool Equals(ApiHolidayOrException obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    return string.Equals(Date, obj.Date)
                        && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(WorkTime, obj.WorkTime);
                }

                public override bool Equals(object obj)
                {
                    return obj is ApiHolidayOrException other && Equals(other);
                }
            }

            /// <summary>
            /// Mirrors ApiStandardWorkWeek as a wrapper around one array of exception records.
            /// </summary>
            [Serializable]
            [CompilationMapping(SourceConstructFlags.RecordType)]
            public sealed class ApiHolidayOrExceptions : IEquatable<ApiHolidayOrExceptions>, IStructuralEquatable, IComparable<ApiHolidayOrExceptions>, IComparable, IStructuralComparable
            {
                [CompilationMapping(SourceConstructFlags.Field, 0)]
                public ApiHolidayOrException[] HolidayOrException { get; }

                public ApiHolidayOrExceptions(ApiHolidayOrException[] holidayOrException)
                {
                    HolidayOrException = holidayOrException;
                }

                public override string ToString()
                {
                    var format = new PrintfFormat<FSharpFunc<ApiHolidayOrExceptions, string>, Unit, string, string, ApiHolidayOrExceptions>("%+A");
                    return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ApiHolidayOrExceptions, string>>(format).Invoke(this);
                }

                public int CompareTo(ApiHolidayOrExceptions obj)
                {
                    return CompareTo(obj, LanguagePrimitives.GenericComparer);
                }

                public int CompareTo(object obj)
                {
                    return CompareTo((ApiHolidayOrExceptions)obj);
                }

                public int CompareTo(object obj, IComparer comp)
                {
                    var other = (ApiHolidayOrExceptions)obj;
                    if (other == null)
                    {
                        return 1;
                    }

                    // Orders collections by comparing the arrays element by element, and each
                    // element is ordered by Date text and then by work times.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, HolidayOrException, other.HolidayOrException);
                }

                public int GetHashCode(IEqualityComparer comp)
                {
                    int hash = 0;
                    // As in the week wrapper, the result reduces to FieldHashSeed + the array's
                    // hash, which is built from each exception's own hash.
                    hash = FieldHashSeed + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, HolidayOrException) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                public override int GetHashCode()
                {
                    return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
                }

                public bool Equals(ApiHolidayOrExceptions obj, IEqualityComparer comp)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, HolidayOrException, obj.HolidayOrException);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    return obj is ApiHolidayOrExceptions other && Equals(other, comp);
                }

                public bool Equals(ApiHolidayOrExceptions obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }

                    // Equal only when both arrays hold pairwise equal exceptions in the same
                    // order. The same entries in a different order are unequal.
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(HolidayOrException, obj.HolidayOrException);
                }

                public override bool Equals(object obj)
                {
                    return obj is ApiHolidayOrExceptions other && Equals(other);
                }
            }
        }
    }
}
