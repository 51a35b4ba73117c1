/*
 * Defines immutable response records for calendars, relationships and WBS entries, each holding
 * string and array fields that its constructor stores exactly as passed in. Their equality,
 * hashing, ordering and text form are written out by hand and lean on the private static helpers
 * at the end of ApiResponse. Ordering walks the fields in declaration order with ordinal string
 * comparison and stops at the first difference. Hashes fold the same fields in reverse order
 * through CombineHash. Array fields go through helpers that take the caller's comparer, so each
 * element type decides its own ordering, equality and hash.
 */
using System;
using System.Collections;
using System.Text;
using Microsoft.FSharp.Core;

namespace Drarotro
{
    public static partial class EppmApi
    {
        public static partial class ApiResponse
        {
            /// <summary>
            /// Calendar record whose two array fields make it the only type here that passes the
            /// supplied comparer through to its elements for ordering, equality and hashing.
            /// </summary>
            [Serializable]
            public sealed class ApiCalendar : IEquatable<ApiCalendar>, IStructuralEquatable, IComparable<ApiCalendar>, IComparable, IStructuralComparable
            {
                public string ObjectId { get; }
                public string Name { get; }
                public string Type { get; }
                /// <summary>
                /// The constructor stores the array reference as given, so changing the caller's
                /// array afterwards also changes this record's equality, hash and order.
                /// </summary>
                public ApiStandardWorkWeek[] StandardWorkWeek { get; }
                public ApiHolidayOrExceptions[] HolidayOrExceptions { get; }
                public string BaseCalendarObjectId { get; }
                /// <summary>
                /// The hour totals are held as text and compared ordinally, so "10" sorts before
                /// "8" because '1' &lt; '8'.
                /// </summary>
                public string HoursPerDay { get; }
                public string HoursPerMonth { get; }
                public string HoursPerWeek { get; }
                public string HoursPerYear { get; }
                public string ProjectId { get; }
                public string ProjectObjectId { get; }

                /// <summary>
                /// Any argument, including an array, may be null; every helper below accepts null
                /// fields.
                /// </summary>
                public ApiCalendar(string objectId, string name, string type, ApiStandardWorkWeek[] standardWorkWeek, ApiHolidayOrExceptions[] holidayOrExceptions, string baseCalendarObjectId, string hoursPerDay, string hoursPerMonth, string hoursPerWeek, string hoursPerYear, string projectId, string projectObjectId)
                {
                    ObjectId = objectId;
                    Name = name;
                    Type = type;
                    StandardWorkWeek = standardWorkWeek;
                    HolidayOrExceptions = holidayOrExceptions;
                    BaseCalendarObjectId = baseCalendarObjectId;
                    HoursPerDay = hoursPerDay;
                    HoursPerMonth = hoursPerMonth;
                    HoursPerWeek = hoursPerWeek;
                    HoursPerYear = hoursPerYear;
                    ProjectId = projectId;
                    ProjectObjectId = projectObjectId;
                }

                /// <summary>
                /// Prints each field by name in declaration order; array fields are listed element
                /// by element through FormatValue.
                /// </summary>
                public override string ToString()
                {
                    return FormatRecord(
                        ("ObjectId", ObjectId),
                        ("Name", Name),
                        ("Type", Type),
                        ("StandardWorkWeek", StandardWorkWeek),
                        ("HolidayOrExceptions", HolidayOrExceptions),
                        ("BaseCalendarObjectId", BaseCalendarObjectId),
                        ("HoursPerDay", HoursPerDay),
                        ("HoursPerMonth", HoursPerMonth),
                        ("HoursPerWeek", HoursPerWeek),
                        ("HoursPerYear", HoursPerYear),
                        ("ProjectId", ProjectId),
                        ("ProjectObjectId", ProjectObjectId));
                }

                /// <summary>
                /// F#'s generic comparer makes array elements compare by content rather than by
                /// reference, and orders nested arrays of different lengths instead of throwing.
                /// </summary>
                public int CompareTo(ApiCalendar obj)
                {
                    return CompareFields(obj, LanguagePrimitives.GenericComparer);
                }

                /// <summary>
                /// A null argument reaches CompareFields and yields 1; a non-null argument of
                /// another type makes the cast throw InvalidCastException.
                /// </summary>
                public int CompareTo(object obj)
                {
                    return CompareTo((ApiCalendar)obj);
                }

                /// <summary>
                /// Unlike the typed overload, this uses the comparer supplied by the caller for the
                /// array elements.
                /// </summary>
                public int CompareTo(object obj, IComparer comp)
                {
                    return CompareFields((ApiCalendar)obj, comp);
                }

                /// <summary>
                /// Shared by every CompareTo overload so that they all compare the fields in the
                /// same order and differ only in the element comparer.
                /// </summary>
                private int CompareFields(ApiCalendar obj, IComparer comp)
                {
                    // A non-null record sorts after null.
                    if (obj == null)
                    {
                        return 1;
                    }
                    // string.CompareOrdinal compares UTF-16 code units and puts a null string
                    // before any non-null one, so "Zeta" sorts before "alpha".
                    int result = string.CompareOrdinal(ObjectId, obj.ObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(Name, obj.Name);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(Type, obj.Type);
                    if (result != 0) return result;
                    // Arrays sit between Type and BaseCalendarObjectId in the order, so two
                    // calendars that differ only in work weeks are ordered by CompareArrays before
                    // any later string field is looked at.
                    result = CompareArrays(StandardWorkWeek, obj.StandardWorkWeek, comp);
                    if (result != 0) return result;
                    result = CompareArrays(HolidayOrExceptions, obj.HolidayOrExceptions, comp);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(BaseCalendarObjectId, obj.BaseCalendarObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(HoursPerDay, obj.HoursPerDay);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(HoursPerMonth, obj.HoursPerMonth);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(HoursPerWeek, obj.HoursPerWeek);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(HoursPerYear, obj.HoursPerYear);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(ProjectId, obj.ProjectId);
                    if (result != 0) return result;
                    return string.CompareOrdinal(ProjectObjectId, obj.ProjectObjectId);
                }

                /// <summary>
                /// Folds the fields in reverse declaration order, so ObjectId goes into the hash
                /// last and is shifted the least.
                /// </summary>
                public int GetHashCode(IEqualityComparer comp)
                {
                    // Starting from zero, the first fold gives the seed constant plus
                    // HashString(ProjectObjectId), since both shifts of zero are zero.
                    int hash = 0;
                    hash = CombineHash(hash, HashString(ProjectObjectId));
                    hash = CombineHash(hash, HashString(ProjectId));
                    hash = CombineHash(hash, HashString(HoursPerYear));
                    hash = CombineHash(hash, HashString(HoursPerWeek));
                    hash = CombineHash(hash, HashString(HoursPerMonth));
                    hash = CombineHash(hash, HashString(HoursPerDay));
                    hash = CombineHash(hash, HashString(BaseCalendarObjectId));
                    hash = CombineHash(hash, HashArray(HolidayOrExceptions, comp));
                    hash = CombineHash(hash, HashArray(StandardWorkWeek, comp));
                    hash = CombineHash(hash, HashString(Type));
                    hash = CombineHash(hash, HashString(Name));
                    return CombineHash(hash, HashString(ObjectId));
                }

                public override int GetHashCode()
                {
                    // Uses the same structural comparer as Equals(ApiCalendar), so two calendars
                    // that compare equal there also get equal hashes here.
                    return GetHashCode(StructuralComparisons.StructuralEqualityComparer);
                }

                /// <summary>
                /// Strings are matched with string.Equals, which is ordinal and case-sensitive and
                /// treats two nulls as equal; only the array elements use comp.
                /// </summary>
                public bool Equals(ApiCalendar obj, IEqualityComparer comp)
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    // && stops at the first field that differs, so arrays are only walked when
                    // ObjectId, Name and Type already match.
                    return string.Equals(ObjectId, obj.ObjectId)
                        && string.Equals(Name, obj.Name)
                        && string.Equals(Type, obj.Type)
                        && ArraysEqual(StandardWorkWeek, obj.StandardWorkWeek, comp)
                        && ArraysEqual(HolidayOrExceptions, obj.HolidayOrExceptions, comp)
                        && string.Equals(BaseCalendarObjectId, obj.BaseCalendarObjectId)
                        && string.Equals(HoursPerDay, obj.HoursPerDay)
                        && string.Equals(HoursPerMonth, obj.HoursPerMonth)
                        && string.Equals(HoursPerWeek, obj.HoursPerWeek)
                        && string.Equals(HoursPerYear, obj.HoursPerYear)
                        && string.Equals(ProjectId, obj.ProjectId)
                        && string.Equals(ProjectObjectId, obj.ProjectObjectId);
                }

                /// <summary>
                /// Anything that is not an ApiCalendar, null included, is unequal instead of
                /// throwing.
                /// </summary>
                public bool Equals(object obj, IEqualityComparer comp)
                {
                    ApiCalendar other = obj as ApiCalendar;
                    if (other != null)
                    {
                        return Equals(other, comp);
                    }
                    return false;
                }

                /// <summary>
                /// A structural comparer lets array elements be compared by content through their
                /// own IStructuralEquatable or Equals.
                /// </summary>
                public bool Equals(ApiCalendar obj)
                {
                    return Equals(obj, StructuralComparisons.StructuralEqualityComparer);
                }

                /// <summary>
                /// Sends the check to Equals(ApiCalendar), so this and IEquatable give the same
                /// answer.
                /// </summary>
                public override bool Equals(object obj)
                {
                    ApiCalendar other = obj as ApiCalendar;
                    if (other != null)
                    {
                        return Equals(other);
                    }
                    return false;
                }
            }

            /// <summary>
            /// Relationship record with string fields only, so none of its members use the array
            /// helpers.
            /// </summary>
            [Serializable]
            public sealed class ApiRelationship : IEquatable<ApiRelationship>, IStructuralEquatable, IComparable<ApiRelationship>, IComparable, IStructuralComparable
            {
                public string ObjectId { get; }
                public string PredecessorActivityObjectId { get; }
                public string SuccessorActivityObjectId { get; }
                public string PredecessorProjectObjectId { get; }
                public string SuccessorProjectObjectId { get; }
                public string Type { get; }
                /// <summary>
                /// Lag is text and is compared ordinally like the rest, so "-1" sorts before "0"
                /// because '-' &lt; '0'.
                /// </summary>
                public string Lag { get; }

                public ApiRelationship(string objectId, string predecessorActivityObjectId, string successorActivityObjectId, string predecessorProjectObjectId, string successorProjectObjectId, string type, string lag)
                {
                    ObjectId = objectId;
                    PredecessorActivityObjectId = predecessorActivityObjectId;
                    SuccessorActivityObjectId = successorActivityObjectId;
                    PredecessorProjectObjectId = predecessorProjectObjectId;
                    SuccessorProjectObjectId = successorProjectObjectId;
                    Type = type;
                    Lag = lag;
                }

                public override string ToString()
                {
                    return FormatRecord(
                        ("ObjectId", ObjectId),
                        ("PredecessorActivityObjectId", PredecessorActivityObjectId),
                        ("SuccessorActivityObjectId", SuccessorActivityObjectId),
                        ("PredecessorProjectObjectId", PredecessorProjectObjectId),
                        ("SuccessorProjectObjectId", SuccessorProjectObjectId),
                        ("Type", Type),
                        ("Lag", Lag));
                }

                /// <summary>
                /// Same order pattern as CompareFields: null argument gives 1, then each field by
                /// ordinal comparison until one differs.
                /// </summary>
                public int CompareTo(ApiRelationship obj)
                {
                    if (obj == null)
                    {
                        return 1;
                    }
                    int result = string.CompareOrdinal(ObjectId, obj.ObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(PredecessorActivityObjectId, obj.PredecessorActivityObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(SuccessorActivityObjectId, obj.SuccessorActivityObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(PredecessorProjectObjectId, obj.PredecessorProjectObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(SuccessorProjectObjectId, obj.SuccessorProjectObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(Type, obj.Type);
                    if (result != 0) return result;
                    return string.CompareOrdinal(Lag, obj.Lag);
                }

                public int CompareTo(object obj)
                {
                    return CompareTo((ApiRelationship)obj);
                }

                public int CompareTo(object obj, IComparer comp)
                {
                    return CompareTo((ApiRelationship)obj);
                }

                /// <summary>
                /// Every field is a string, so the hash is built from HashString alone.
                /// </summary>
                public int GetHashCode(IEqualityComparer comp)
                {
                    int hash = 0;
                    hash = CombineHash(hash, HashString(Lag));
                    hash = CombineHash(hash, HashString(Type));
                    hash = CombineHash(hash, HashString(SuccessorProjectObjectId));
                    hash = CombineHash(hash, HashString(PredecessorProjectObjectId));
                    hash = CombineHash(hash, HashString(SuccessorActivityObjectId));
                    hash = CombineHash(hash, HashString(PredecessorActivityObjectId));
                    return CombineHash(hash, HashString(ObjectId));
                }

                /// <summary>
                /// Gives the same value as GetHashCode(comp), since that method never reads its
                /// argument.
                /// </summary>
                public override int GetHashCode()
                {
                    return GetHashCode(StructuralComparisons.StructuralEqualityComparer);
                }

                /// <summary>
                /// With only string fields, equality is the same whichever comparer is passed.
                /// </summary>
                public bool Equals(ApiRelationship obj, IEqualityComparer comp)
                {
                    return Equals(obj);
                }

                public bool Equals(object obj, IEqualityComparer comp)
                {
                    ApiRelationship other = obj as ApiRelationship;
                    if (other != null)
                    {
                        return Equals(other, comp);
                    }
                    return false;
                }

                /// <summary>
                /// Field by field with ordinal string equality; a null argument is never equal.
                /// </summary>
                public bool Equals(ApiRelationship obj)
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    return string.Equals(ObjectId, obj.ObjectId)
                        && string.Equals(PredecessorActivityObjectId, obj.PredecessorActivityObjectId)
                        && string.Equals(SuccessorActivityObjectId, obj.SuccessorActivityObjectId)
                        && string.Equals(PredecessorProjectObjectId, obj.PredecessorProjectObjectId)
                        && string.Equals(SuccessorProjectObjectId, obj.SuccessorProjectObjectId)
                        && string.Equals(Type, obj.Type)
                        && string.Equals(Lag, obj.Lag);
                }

                /// <summary>
                /// Routes to the typed Equals after a type check, so other types and null give
                /// false.
                /// </summary>
                public override bool Equals(object obj)
                {
                    ApiRelationship other = obj as ApiRelationship;
                    if (other != null)
                    {
                        return Equals(other);
                    }
                    return false;
                }
            }

            [Serializable]
            public sealed partial class ApiWbs : IEquatable<ApiWbs>, IStructuralEquatable, IComparable<ApiWbs>, IComparable, IStructuralComparable
            {
                /// <summary>
                /// WBS record whose comparison runs over plain string fields, with ParentObjectId
                /// pointing at another entry by its ObjectId text.
                /// </summary>
                public string ObjectId { get; }
                public string Code { get; }
                public string Name { get; }
                public string ParentObjectId { get; }
                public string ProjectObjectId { get; }
                /// <summary>
                /// Compared ordinally as text, so sequence "10" sorts before "9".
                /// </summary>
                public string SequenceNumber { get; }

                public ApiWbs(string objectId, string code, string name, string parentObjectId, string projectObjectId, string sequenceNumber)
                {
                    ObjectId = objectId;
                    Code = code;
                    Name = name;
                    ParentObjectId = parentObjectId;
                    ProjectObjectId = projectObjectId;
                    SequenceNumber = sequenceNumber;
                }

                public override string ToString()
                {
                    return FormatRecord(
                        ("ObjectId", ObjectId),
                        ("Code", Code),
                        ("Name", Name),
                        ("ParentObjectId", ParentObjectId),
                        ("ProjectObjectId", ProjectObjectId),
                        ("SequenceNumber", SequenceNumber));
                }

                /// <summary>
                /// ObjectId decides first and Code only breaks ties, so the result is not sorted by
                /// Code or SequenceNumber unless the ObjectIds are equal.
                /// </summary>
                public int CompareTo(ApiWbs obj)
                {
                    if (obj == null)
                    {
                        return 1;
                    }
                    int result = string.CompareOrdinal(ObjectId, obj.ObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(Code, obj.Code);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(Name, obj.Name);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(ParentObjectId, obj.ParentObjectId);
                    if (result != 0) return result;
                    result = string.CompareOrdinal(ProjectObjectId, obj.ProjectObjectId);
                    if (result != 0) return result;
                    return string.CompareOrdinal(SequenceNumber, obj.SequenceNumber);
                }

                /// <summary>
                /// The cast throws InvalidCastException for a non-null object of another type; null
                /// leads to 1.
                /// </summary>
                public int CompareTo(object obj)
                {
                    return CompareTo((ApiWbs)obj);
                }
            }

            /// <summary>
            /// Null sorts first and two nulls are equal; after that a shorter array always sorts
            /// first, and elements are only compared when the lengths match.
            /// </summary>
            private static int CompareArrays<T>(T[] x, T[] y, IComparer comp)
            {
                if (x == null)
                {
                    return y == null ? 0 : -1;
                }
                if (y == null)
                {
                    return 1;
                }
                // Example: [b] against [a, a] gives -1 on length alone, even though b comes after
                // a.
                if (x.Length != y.Length)
                {
                    return x.Length < y.Length ? -1 : 1;
                }
                for (int i = 0; i < x.Length; i++)
                {
                    // The first pair of elements that differ decides the result; the element
                    // type's comparison runs through comp.
                    int result = comp.Compare(x[i], y[i]);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Two nulls are equal but null never equals an empty array; elements are checked in
            /// order with comp.
            /// </summary>
            private static bool ArraysEqual<T>(T[] x, T[] y, IEqualityComparer comp)
            {
                // For one null and one non-null the second test fails and the result is false.
                if (x == null || y == null)
                {
                    return x == null && y == null;
                }
                if (x.Length != y.Length)
                {
                    return false;
                }
                for (int i = 0; i < x.Length; i++)
                {
                    if (!comp.Equals(x[i], y[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Null gives 0; otherwise the hash starts at the length, so arrays whose elements hash
            /// the same but whose lengths differ still tend to hash differently.
            /// </summary>
            private static int HashArray<T>(T[] values, IEqualityComparer comp)
            {
                if (values == null)
                {
                    return 0;
                }
                // An empty array starts and ends at 0, the same hash as null; that is allowed,
                // since equal hashes do not require equal values.
                int hash = values.Length;
                foreach (T value in values)
                {
                    // Null elements add 0 so that comp is never called with null.
                    hash = CombineHash(hash, value == null ? 0 : comp.GetHashCode(value));
                }
                return hash;
            }

            /// <summary>
            /// string.GetHashCode is not guaranteed to stay the same between processes, so these
            /// hashes are only good within one run.
            /// </summary>
            private static int HashString(string value)
            {
                return value == null ? 0 : value.GetHashCode();
            }

            /// <summary>
            /// Each step shifts the hash so far left by 6 and right by 2 and adds the new value and
            /// the seed constant, which makes the result depend on the order of the fields.
            /// </summary>
            private static int CombineHash(int hash, int value)
            {
                // Example: with hash 8 and value 3, (8 << 6) is 512 and (8 >> 2) is 2, giving the
                // seed plus 517; in C#'s default unchecked context the sum wraps on overflow
                // instead of throwing.
                return FieldHashSeed + (value + ((hash << 6) + (hash >> 2)));
            }

            /// <summary>
            /// Produces "{ Name = value" and then one line per further field, ending in " }"; for
            /// example ("A", "x") and ("B", null) give { A = "x", a newline and two spaces, then B
            /// = null }.
            /// </summary>
            private static string FormatRecord(params (string Name, object Value)[] fields)
            {
                StringBuilder builder = new StringBuilder("{ ");
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i > 0)
                    {
                        // The newline and two-space indent come only between fields, so a
                        // single-field record prints on one line.
                        builder.Append("\n  ");
                    }
                    builder.Append(fields[i].Name).Append(" = ").Append(FormatValue(fields[i].Value));
                }
                return builder.Append(" }").ToString();
            }

            /// <summary>
            /// Renders one field value: null as the word null, strings in quotes, arrays
            /// recursively, anything else through its own ToString.
            /// </summary>
            private static string FormatValue(object value)
            {
                if (value == null)
                {
                    return "null";
                }
                // Quote marks inside the text are written as they are, so the output cannot always
                // be parsed back.
                if (value is string text)
                {
                    return "\"" + text + "\"";
                }
                // Arrays print as [|a; b|] and an empty array as [||]; the first flag keeps "; "
                // off the front of the first item.
                if (value is Array array)
                {
                    StringBuilder builder = new StringBuilder("[|");
                    bool first = true;
                    foreach (object item in array)
                    {
                        if (!first)
                        {
                            builder.Append("; ");
                        }
                        // Recursion handles nested arrays and null items, which print as null
                        // inside the brackets.
                        builder.Append(FormatValue(item));
                        first = false;
                    }
                    return builder.Append("|]").ToString();
                }
                // Element records such as work weeks print through their own ToString here.
                return value.ToString();
            }
        }
    }
}
