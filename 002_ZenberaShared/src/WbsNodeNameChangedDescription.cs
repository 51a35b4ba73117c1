/*
 * Holds four strings for a timeline event and gives the record value semantics: a wbs code, a name
 * before and after, and a target-date term. Ordering compares code, previous name, next name and
 * term ordinally, and each stage returns at the first difference. Equality checks the same four
 * strings, and the hash folds them from the term back to the code. The typed and structural
 * CompareTo each spell out this chain separately, so changing the field order means editing both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Zenbera.Shared
{
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed class WbsNodeNameChangedDescription : global::System.IEquatable<WbsNodeNameChangedDescription>, global::System.Collections.IStructuralEquatable, global::System.IComparable<WbsNodeNameChangedDescription>, global::System.IComparable, global::System.Collections.IStructuralComparable, ITimelineEventDescription
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _wbsCode;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _prevName;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _nextName;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string _targetDateTerm;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
        public string wbsCode => _wbsCode;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
        public string prevName => _prevName;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
        public string nextName => _nextName;

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
        public string targetDateTerm => _targetDateTerm;

        /// <summary>
        /// Stores the four strings without checks. A null value is kept, sorts before any non-null
        /// string and hashes as 0.
        /// </summary>
        public WbsNodeNameChangedDescription(string wbsCode, string prevName, string nextName, string targetDateTerm)
        {
            _wbsCode = wbsCode;
            _prevName = prevName;
            _nextName = nextName;
            _targetDateTerm = targetDateTerm;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<WbsNodeNameChangedDescription, string>, Unit, string, string, WbsNodeNameChangedDescription>("%+A")).Invoke(this);
        }

        /// <summary>
        /// A null argument returns 1, placing null before every instance. CompareOrdinal can return
        /// any negative or positive number, not only -1 and 1, so callers should test only the
        /// sign. Example: with equal codes, previous names "A" against "B" give a negative value
        /// from the second stage.
        /// </summary>
        public int CompareTo(WbsNodeNameChangedDescription obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // The separate < 0 and > 0 tests both return the value unchanged; only a tie
                    // of 0 falls through to the next field.
                    int codeOrder = string.CompareOrdinal(_wbsCode, obj._wbsCode);
                    if (codeOrder < 0)
                    {
                        return codeOrder;
                    }
                    if (codeOrder > 0)
                    {
                        return codeOrder;
                    }
                    int prevNameOrder = string.CompareOrdinal(_prevName, obj._prevName);
                    if (prevNameOrder < 0)
                    {
                        return prevNameOrder;
                    }
                    if (prevNameOrder > 0)
                    {
                        return prevNameOrder;
                    }
                    int nextNameOrder = string.CompareOrdinal(_nextName, obj._nextName);
                    if (nextNameOrder < 0)
                    {
                        return nextNameOrder;
                    }
                    if (nextNameOrder > 0)
                    {
                        return nextNameOrder;
                    }
                    // The term decides only when the code and both names tie, so 0 here means all
                    // four strings match, nulls included.
                    return string.CompareOrdinal(_targetDateTerm, obj._targetDateTerm);
                }
                // Any instance sorts after a null argument.
                return 1;
            }
            return (obj != null) ? (-1) : 0;
        }

        /// <summary>
        /// Casts without a type test, so an object of another type throws InvalidCastException,
        /// while null returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((WbsNodeNameChangedDescription)obj);
        }

        /// <summary>
        /// Repeats the chain of the typed CompareTo and gives the same result; the comparer
        /// argument is not used.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            WbsNodeNameChangedDescription other = (WbsNodeNameChangedDescription)obj;
            if (this != null)
            {
                if (other != null)
                {
                    int codeOrder = string.CompareOrdinal(_wbsCode, other._wbsCode);
                    if (codeOrder < 0)
                    {
                        return codeOrder;
                    }
                    if (codeOrder > 0)
                    {
                        return codeOrder;
                    }
                    int prevNameOrder = string.CompareOrdinal(_prevName, other._prevName);
                    if (prevNameOrder < 0)
                    {
                        return prevNameOrder;
                    }
                    if (prevNameOrder > 0)
                    {
                        return prevNameOrder;
                    }
                    int nextNameOrder = string.CompareOrdinal(_nextName, other._nextName);
                    if (nextNameOrder < 0)
                    {
                        return nextNameOrder;
                    }
                    // Merges the last two stages: a nonzero next-name result is returned, and a
                    // tie passes to the term.
                    return (nextNameOrder > 0) ? nextNameOrder : string.CompareOrdinal(_targetDateTerm, other._targetDateTerm);
                }
                return 1;
            }
            return (other != null) ? (-1) : 0;
        }

        /// <summary>
        /// Starts from the term and ends with the code. Each step adds the fixed constant, the
        /// string's hash (0 for null) and the running hash shifted left 6 plus right 2, and the
        /// comparer is not used. With a null term, the first step yields just the constant, which
        /// later steps mix further.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                hash = -1640531527 + (_targetDateTerm?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + (_nextName?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + (_prevName?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + (_wbsCode?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2));
                return hash;
            }
            return 0;
        }

        /// <summary>
        /// Gives the same number as the structural overload, which ignores its comparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Ordinal string.Equals agrees with CompareOrdinal, so this is true exactly when CompareTo
        /// returns 0; null or another type gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                WbsNodeNameChangedDescription wbsNodeNameChangedDescription = obj as WbsNodeNameChangedDescription;
                return wbsNodeNameChangedDescription != null && string.Equals(_wbsCode, wbsNodeNameChangedDescription._wbsCode) && string.Equals(_prevName, wbsNodeNameChangedDescription._prevName) && string.Equals(_nextName, wbsNodeNameChangedDescription._nextName) && string.Equals(_targetDateTerm, wbsNodeNameChangedDescription._targetDateTerm);
            }
            return obj == null;
        }

        /// <summary>
        /// A null argument gives false; two null strings in the same field count as equal.
        /// </summary>
        public bool Equals(WbsNodeNameChangedDescription obj)
        {
            if (this != null)
            {
                return obj != null && string.Equals(_wbsCode, obj._wbsCode) && string.Equals(_prevName, obj._prevName) && string.Equals(_nextName, obj._nextName) && string.Equals(_targetDateTerm, obj._targetDateTerm);
            }
            return obj == null;
        }

        /// <summary>
        /// Routes through the typed Equals, so every equality overload compares the same four
        /// strings.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            WbsNodeNameChangedDescription wbsNodeNameChangedDescription = obj as WbsNodeNameChangedDescription;
            return (wbsNodeNameChangedDescription != null && Equals(wbsNodeNameChangedDescription)) ? true : false;
        }
    }
}
