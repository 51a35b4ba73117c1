/*
 * Holds the data for one finish chart as two immutable F# record types. ProjectFinishChartData
 * carries a base date, a flag, a target activity id, an offset and an array of
 * CurCumIntervalValues, one entry per interval. Each constructor stores its arguments as given,
 * and the getters hand back those same field values. Both types compare and hash by value, field
 * by field, with nested arrays and delta breakdowns compared and hashed by their contents. Each
 * type's Equals overloads and hash overloads must stay in step.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Zenbera.Shared
{
    /// <summary>
    /// One interval's record. All state is set once by the constructor. The getters return the
    /// stored references, so anyone who changes a returned array changes this record and its hash.
    /// </summary>
    [Serializable] [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CurCumIntervalValues : IEquatable<CurCumIntervalValues>, IStructuralEquatable	{
      /// <summary>
      /// Array equality and hashing go through F# generic equality, which compares arrays element
      /// by element rather than by reference.
      /// </summary>
      internal TextFragment[] _periodFragments;
      internal int _periodId;
      internal int _tStart;
      internal int _tFinish;
      internal int _cumStart;
      internal int _cumFinish;
      /// <summary>
      /// Nullable pair: two nulls compare equal, and a null never equals a value.
      /// </summary>
      internal int? _xerCumStart;
      internal int? _xerCumFinish;
      internal CurDeltaBreakdown _curPositiveDelta;
      internal CurDeltaBreakdown _curNegativeDelta;
      internal int _curNetDelta;
      /// <summary>
      /// A null message hashes as 0 and equals another null message.
      /// </summary>
      internal string _errorMsgOrNull;
      internal bool _errorAppliesToInterval;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public TextFragment[] periodFragments { get {
        return this._periodFragments;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int periodId { get {
        return this._periodId;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int tStart { get {
        return this._tStart;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int tFinish { get {
        return this._tFinish;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public int cumStart { get {
        return this._cumStart;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public int cumFinish { get {
        return this._cumFinish;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public int? xerCumStart { get {
        return this._xerCumStart;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public int? xerCumFinish { get {
        return this._xerCumFinish;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 8)]
      public CurDeltaBreakdown curPositiveDelta { get {
        return this._curPositiveDelta;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 9)]
      public CurDeltaBreakdown curNegativeDelta { get {
        return this._curNegativeDelta;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 10)]
      public int curNetDelta { get {
        return this._curNetDelta;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 11)]
      public string errorMsgOrNull { get {
        return this._errorMsgOrNull;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 12)]
      public bool errorAppliesToInterval { get {
        return this._errorAppliesToInterval;
      }}

      /// <summary>
      /// Tells the trimmer to keep every field and property of this type, because reflection-based
      /// code such as the %+A printer in ToString reads them.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CurCumIntervalValues))]
      public CurCumIntervalValues(TextFragment[] periodFragments, int periodId, int tStart, int tFinish, int cumStart, int cumFinish, int? xerCumStart, int? xerCumFinish, CurDeltaBreakdown curPositiveDelta, CurDeltaBreakdown curNegativeDelta, int curNetDelta, string errorMsgOrNull, bool errorAppliesToInterval) {
        this._periodFragments = periodFragments;
        this._periodId = periodId;
        this._tStart = tStart;
        this._tFinish = tFinish;
        this._cumStart = cumStart;
        this._cumFinish = cumFinish;
        this._xerCumStart = xerCumStart;
        this._xerCumFinish = xerCumFinish;
        this._curPositiveDelta = curPositiveDelta;
        this._curNegativeDelta = curNegativeDelta;
        this._curNetDelta = curNetDelta;
        this._errorMsgOrNull = errorMsgOrNull;
        this._errorAppliesToInterval = errorAppliesToInterval;
      }

      /// <summary>
      /// Uses F#'s structured %+A formatting, so the text lists the record's fields and their
      /// nested values rather than only the type name.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CurCumIntervalValues, string>>(new PrintfFormat<FSharpFunc<CurCumIntervalValues, string>, Unit, string, string, CurCumIntervalValues>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Folds each field into a running int, last declared field first, with hash = seed +
      /// (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)). The arithmetic wraps on overflow in
      /// the default unchecked context, and &gt;&gt; is an arithmetic shift on int.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          int hash = 0;
          // Worked start: hash is 0, so with the flag true this gives -1640531527 + (1 + 0 + 0) =
          // -1640531526, and with the flag false it gives -1640531527.
          hash = -1640531527 + ((_errorAppliesToInterval? 1 : 0) + ((hash << 6) + (hash >> 2)));
          int errorSeed = -1640531527;
          string errorMsg = _errorMsgOrNull;
          int errorHash;
          // A null message contributes 0, which matches Equals, where two null messages are equal.
          if (errorMsg == null) {
            errorHash = 0;
          } else {
            errorHash = errorMsg.GetHashCode();
          }
          hash = errorSeed + (errorHash + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (_curNetDelta + ((hash << 6) + (hash >> 2)));
          int negativeSeed = -1640531527;
          CurDeltaBreakdown delta = _curNegativeDelta;
          // Each delta breakdown hashes with the same comparer that Equals(object, comp) passes to
          // its Equals, so the two stay consistent.
          hash = negativeSeed + (delta.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          int positiveSeed = -1640531527;
          delta = _curPositiveDelta;
          hash = positiveSeed + (delta.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Nullable<int>>(comp, _xerCumFinish) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Nullable<int>>(comp, _xerCumStart) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (_cumFinish + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (_cumStart + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (_tFinish + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (_tStart + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (_periodId + ((hash << 6) + (hash >> 2)));
          // The fragments array is folded in last and hashed through comp, by its elements.
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TextFragment[]>(comp, _periodFragments) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        return 0;
      }

      /// <summary>
      /// Uses F#'s generic equality comparer, so records that Equals reports as equal get equal
      /// hashes, as dictionaries and sets require.
      /// </summary>
      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Structural equality with a caller-supplied comparer. Fields are checked in declaration
      /// order and the first mismatch returns false. An obj that is null or of another type also
      /// returns false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        if (this != null) {
          CurCumIntervalValues other = obj as CurCumIntervalValues;
          if (other != null) {
            // The fragments arrays are compared element by element through comp, not by reference.
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TextFragment[]>(comp, this._periodFragments, other._periodFragments)) {
              if (this._periodId == other._periodId) {
                if (this._tStart == other._tStart) {
                  if (this._tFinish == other._tFinish) {
                    if (this._cumStart == other._cumStart) {
                      if (this._cumFinish == other._cumFinish) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Nullable<int>>(comp, this._xerCumStart, other._xerCumStart)) {
                          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Nullable<int>>(comp, this._xerCumFinish, other._xerCumFinish)) {
                            // The delta breakdowns compare through their own comparer-aware
                            // Equals, so nested equality follows the same comparer.
                            CurDeltaBreakdown left = this._curPositiveDelta;
                            CurDeltaBreakdown right = other._curPositiveDelta;
                            if (left.Equals(right, comp)) {
                              left = this._curNegativeDelta;
                              right = other._curNegativeDelta;
                              if (left.Equals(right, comp)) {
                                if (this._curNetDelta == other._curNetDelta) {
                                  // The static string.Equals is null-safe and ordinal.
                                  if (string.Equals(this._errorMsgOrNull, other._errorMsgOrNull)) {
                                    return this._errorAppliesToInterval == other._errorAppliesToInterval;
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// Typed equality that needs no comparer. It uses F# equivalence-relation semantics and
      /// checks the same fields in the same order as the overload above.
      /// </summary>
      public bool Equals(CurCumIntervalValues obj) {
        if (this != null) {
          if (obj != null) {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TextFragment[]>(this._periodFragments, obj._periodFragments)) {
              if (this._periodId == obj._periodId) {
                if (this._tStart == obj._tStart) {
                  if (this._tFinish == obj._tFinish) {
                    if (this._cumStart == obj._cumStart) {
                      if (this._cumFinish == obj._cumFinish) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Nullable<int>>(this._xerCumStart, obj._xerCumStart)) {
                          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Nullable<int>>(this._xerCumFinish, obj._xerCumFinish)) {
                            CurDeltaBreakdown delta = this._curPositiveDelta;
                            if (delta.Equals(obj._curPositiveDelta)) {
                              delta = this._curNegativeDelta;
                              if (delta.Equals(obj._curNegativeDelta)) {
                                if (this._curNetDelta == obj._curNetDelta) {
                                  if (string.Equals(this._errorMsgOrNull, obj._errorMsgOrNull)) {
                                    return this._errorAppliesToInterval == obj._errorAppliesToInterval;
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// Any obj that is not a CurCumIntervalValues, null included, returns false. Otherwise the
      /// typed overload decides.
      /// </summary>
      public sealed override bool Equals(object obj) {
        CurCumIntervalValues other = obj as CurCumIntervalValues;
        if (other != null) {
          return this.Equals(other);
        }
        return false;
      }
    }

    /// <summary>
    /// Chart-level record wrapping the interval array. Equality is deep: two charts are equal only
    /// if every interval record is equal, position by position.
    /// </summary>
    [Serializable] [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ProjectFinishChartData : IEquatable<ProjectFinishChartData>, IStructuralEquatable	{
      internal DateTime _baseDate;
      internal bool _isProjectFinish;
      internal string _targetActivityId;
      internal int _cumValueOffset;
      /// <summary>
      /// The getter returns this same array instance. Changing its elements or its order changes
      /// both equality and the hash.
      /// </summary>
      internal CurCumIntervalValues[] _intervalValues;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public DateTime baseDate { get {
        return this._baseDate;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public bool isProjectFinish { get {
        return this._isProjectFinish;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string targetActivityId { get {
        return this._targetActivityId;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int cumValueOffset { get {
        return this._cumValueOffset;
      }}

      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public CurCumIntervalValues[] intervalValues { get {
        return this._intervalValues;
      }}

      /// <summary>
      /// Keeps all fields and properties from being trimmed, since reflection-based printing and
      /// serialization read them.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ProjectFinishChartData))]
      public ProjectFinishChartData(DateTime baseDate, bool isProjectFinish, string targetActivityId, int cumValueOffset, CurCumIntervalValues[] intervalValues) {
        this._baseDate = baseDate;
        this._isProjectFinish = isProjectFinish;
        this._targetActivityId = targetActivityId;
        this._cumValueOffset = cumValueOffset;
        this._intervalValues = intervalValues;
      }

      /// <summary>
      /// The %+A output includes the nested interval records, so a chart with many intervals prints
      /// long text.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProjectFinishChartData, string>>(new PrintfFormat<FSharpFunc<ProjectFinishChartData, string>, Unit, string, string, ProjectFinishChartData>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Same fold as in CurCumIntervalValues, in reverse field order: intervalValues goes in first
      /// and baseDate last. Adding a field means updating this fold and both Equals overloads.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          int hash = 0;
          // The interval array is hashed by content through comp, and each element through its own
          // GetHashCode(comp).
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<CurCumIntervalValues[]>(comp, _intervalValues) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (_cumValueOffset + ((hash << 6) + (hash >> 2)));
          int activitySeed = -1640531527;
          string activityId = _targetActivityId;
          int activityHash;
          // A null id contributes 0, so null ids stay consistent with string.Equals, which treats
          // two nulls as equal.
          if (activityId == null) {
            activityHash = 0;
          } else {
            activityHash = activityId.GetHashCode();
          }
          hash = activitySeed + (activityHash + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((_isProjectFinish? 1 : 0) + ((hash << 6) + (hash >> 2)));
          // The date hash comes from the date's own value hash, so dates that DateTime.Equals
          // reports as equal hash alike.
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, _baseDate) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        return 0;
      }

      public sealed override int GetHashCode() {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Cheap scalar fields are compared first, and the interval array, the most costly check,
      /// runs only when they all match.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        if (this != null) {
          ProjectFinishChartData other = obj as ProjectFinishChartData;
          if (other != null) {
            // DateTime.Equals compares ticks only and ignores Kind, so a local date and a UTC date
            // with the same ticks are equal here.
            if (DateTime.Equals(this._baseDate, other._baseDate)) {
              if (this._isProjectFinish == other._isProjectFinish) {
                if (string.Equals(this._targetActivityId, other._targetActivityId)) {
                  if (this._cumValueOffset == other._cumValueOffset) {
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<CurCumIntervalValues[]>(comp, this._intervalValues, other._intervalValues);
                  }
                }
              }
            }
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// Typed overload with equivalence-relation semantics. It checks the same fields in the same
      /// order, and its array check recurses into CurCumIntervalValues equality.
      /// </summary>
      public bool Equals(ProjectFinishChartData obj) {
        if (this != null) {
          if (obj != null) {
            if (DateTime.Equals(this._baseDate, obj._baseDate)) {
              if (this._isProjectFinish == obj._isProjectFinish) {
                if (string.Equals(this._targetActivityId, obj._targetActivityId)) {
                  if (this._cumValueOffset == obj._cumValueOffset) {
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<CurCumIntervalValues[]>(this._intervalValues, obj._intervalValues);
                  }
                }
              }
            }
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// A null obj or one of another type returns false. Otherwise the typed overload decides.
      /// </summary>
      public sealed override bool Equals(object obj) {
        ProjectFinishChartData other = obj as ProjectFinishChartData;
        if (other != null) {
          return this.Equals(other);
        }
        return false;
      }
    }
}
