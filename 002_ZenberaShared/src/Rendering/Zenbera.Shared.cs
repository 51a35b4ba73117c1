/*
 * Provides lexicographic comparison, equality and hashing routines for several record types
 * (activity view models, period-begin and group details, progress intervals, forecast changes,
 * compression series values and timeline data), plus shared default instances and two disposable
 * scopes. Each comparison walks fields in a fixed order and returns the first nonzero result, and
 * long chains are split into segments where one method calls the next. Some segments take a
 * carried result `n` and return it at once when it is positive. Hash methods fold fields into an
 * int with one shift-and-add step per field, and equality methods test the same fields with
 * short-circuit `&&`. The static constructor builds every shared default once, and the two scope
 * classes release the monitor on a NetworkRenderInputs `syncRoot` when disposed.
 */
namespace Rendering {
    internal static class ViewModelComparers {
        /// <summary>
        /// Shared default summary built once in the static constructor from three zero doubles and
        /// an empty string. The field is readonly, so its reference cannot change after type
        /// initialization.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Zenbera.Shared.PushPullSummary DefaultPushPullSummary;
        /// <summary>
        /// Shared default callout built in the static constructor from two empty Guids, the integer
        /// -1, the double 1.0 and an empty annotation array.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Zenbera.Shared.GeometryCalloutData DefaultGeometryCallout;
        /// <summary>
        /// One NoOpCommand instance created in the static constructor and handed out to every
        /// reader of this field, so all users share the same command object.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly System.Windows.Input.ICommand NoOpCommandInstance;
        /// <summary>
        /// A single F# event object created in the static constructor. Every reader gets the same
        /// instance, so handlers attached through it stay attached until they are removed, whoever
        /// attached them.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Microsoft.FSharp.Control.FSharpEvent<System.EventHandler,System.EventArgs> StateChangedEvent;
        /// <summary>
        /// Shared empty sequence whose two component arrays are both `Array.Empty` results and so
        /// have length zero.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Zenbera.Shared.PushPullSequence EmptyPushPullSequence;
        /// <summary>
        /// Shared empty timeline; the static constructor fills its integer slots and date with
        /// fixed values and its three memory fields with empty memory.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Zenbera.Shared.ActivityTimelineData EmptyActivityTimeline;
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int SequenceCounter;
        /// <summary>
        /// Final segment of the view-model comparison chain: compares `bo`, then `bp`, then `bq`,
        /// then `br`, and returns the first nonzero result. CompareViewModelSchedule calls it once
        /// every earlier field is equal. The trailing unit argument is never read, and callers in
        /// this class pass null for it.
        /// </summary>
        internal static int CompareViewModelFlags(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel obj,Microsoft.FSharp.Core.Unit unitVar) {
            // `(a > b ? 1 : 0) - (a < b ? 1 : 0)` always yields -1, 0 or 1 and cannot overflow,
            // unlike `a - b`. With `bo` = 3 and 7 it gives 0 - 1 = -1.
            int result = (@this.bo > obj.bo ? 1 : 0) - (@this.bo < obj.bo ? 1 : 0);
            // Returning on either sign and falling through on zero is the tie-break rule of every
            // comparison in this class: a later field is looked at only when all earlier fields
            // are equal.
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // `bp` and `bq` are cast to byte, so the order follows their numeric byte value rather
            // than any name the values carry.
            result = ((byte)@this.bp > (byte)obj.bp ? 1 : 0) - ((byte)@this.bp < (byte)obj.bp ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = ((byte)@this.bq > (byte)obj.bq ? 1 : 0) - ((byte)@this.bq < (byte)obj.bq ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Booleans compare as 0 and 1, so false sorts before true. When `@this.br` is true and
            // `obj.br` is false the result is 1 - 0 = 1.
            return (@this.br ? 1 : 0) - (obj.br ? 1 : 0);
        }
        /// <summary>
        /// Middle segment of the view-model chain: compares the date `bk`, the booleans `bl` and
        /// `bm` and the value `bn`, then hands ties to CompareViewModelFlags.
        /// CompareViewModelNameAndStart calls it after its own fields tie.
        /// </summary>
        internal static int CompareViewModelSchedule(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel obj,Microsoft.FSharp.Core.Unit unitVar) {
            // DateTime.Compare orders by Ticks alone and ignores Kind, so a UTC and a local value
            // with the same tick count compare equal here.
            int result = System.DateTime.Compare(@this.bk,obj.bk);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Boolean fields use the same 0/1 subtraction as `br`, so false comes before true.
            result = (@this.bl ? 1 : 0) - (obj.bl ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.bm ? 1 : 0) - (obj.bm ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.bn > obj.bn ? 1 : 0) - (@this.bn < obj.bn ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Everything from `bk` to `bn` is equal at this point, so the flag fields decide.
            return ViewModelComparers.CompareViewModelFlags(@this,obj,null);
        }
        /// <summary>
        /// Compares `bg`, `bh` and `bi` as ordinal strings and `bj` as a date, then defers to
        /// CompareViewModelSchedule. A positive carried `n` is returned unchanged. A zero or
        /// negative `n` is not returned; the field comparisons run as if no earlier result existed.
        /// </summary>
        internal static int CompareViewModelNameAndStart(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel obj,int n,Microsoft.FSharp.Core.Unit unitVar) {
            if(n > 0) {
                return n;
            }
            // CompareOrdinal compares UTF-16 code unit values with no culture rules. Null sorts
            // before any non-null string and two nulls are equal, so "Z" (90) sorts before "a"
            // (97).
            int result = System.String.CompareOrdinal(@this.bg,obj.bg);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.bh,obj.bh);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.bi,obj.bi);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Ties on all three strings fall to the date `bj`, and then to the schedule and flag
            // fields.
            result = System.DateTime.Compare(@this.bj,obj.bj);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Reached only when `bg`, `bh`, `bi` and `bj` all tie.
            return ViewModelComparers.CompareViewModelSchedule(@this,obj,null);
        }
        /// <summary>
        /// Same four fields and order as CompareViewModelFlags (`bo`, `bp`, `bq`, `br`) but with a
        /// carried result. CompareViewModelScheduleWithPrior passes the `bn` comparison here, which
        /// at that point is 0 or 1, so 1 comes straight back and 0 lets the flags decide.
        /// </summary>
        internal static int CompareViewModelFlagsWithPrior(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel objTemp,int n,Microsoft.FSharp.Core.Unit unitVar) {
            if(n > 0) {
                return n;
            }
            int result = (@this.bo > objTemp.bo ? 1 : 0) - (@this.bo < objTemp.bo ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Byte casts give `bp` its numeric order, exactly as in CompareViewModelFlags, so both
            // chains sort flags the same way.
            result = ((byte)@this.bp > (byte)objTemp.bp ? 1 : 0) - ((byte)@this.bp < (byte)objTemp.bp ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = ((byte)@this.bq > (byte)objTemp.bq ? 1 : 0) - ((byte)@this.bq < (byte)objTemp.bq ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.br ? 1 : 0) - (objTemp.br ? 1 : 0);
        }
        /// <summary>
        /// Carried-result form of the schedule segment: returns a positive `n`, else compares `bk`,
        /// `bl`, `bm` and `bn` before the flag segment. CompareViewModelFull passes the `bj`
        /// comparison as `n`, which is 0 or 1 by then.
        /// </summary>
        internal static int CompareViewModelScheduleWithPrior(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel objTemp,int n,Microsoft.FSharp.Core.Unit unitVar) {
            if(n > 0) {
                return n;
            }
            int result = System.DateTime.Compare(@this.bk,objTemp.bk);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.bl ? 1 : 0) - (objTemp.bl ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.bm ? 1 : 0) - (objTemp.bm ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // No early return for a positive result here: a positive `bn` comparison travels as
            // `n` into CompareViewModelFlagsWithPrior, which returns it at its first check, and
            // zero lets the flag fields run.
            result = (@this.bn > objTemp.bn ? 1 : 0) - (@this.bn < objTemp.bn ? 1 : 0);
            if(result < 0) {
                return result;
            }
            return ViewModelComparers.CompareViewModelFlagsWithPrior(@this,objTemp,result,null);
        }
        /// <summary>
        /// Full ordering of two view models across thirteen fields in this order: `bf`, `bg`, `bh`,
        /// `bi` (ordinal strings), `bj` and `bk` (dates), `bl`, `bm` (booleans), `bn`, `bo`, `bp`,
        /// `bq` and `br`. For two models that match everywhere except `br` (true against false),
        /// every step yields 0 and CompareViewModelFlagsWithPrior returns 1.
        /// </summary>
        internal static int CompareViewModelFull(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            // `bf` leads the order, so a model whose `bf` is null sorts before every model with a
            // non-null `bf`, whatever its other fields hold.
            int result = System.String.CompareOrdinal(@this.bf,objTemp.bf);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.bg,objTemp.bg);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.bh,objTemp.bh);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.bi,objTemp.bi);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // A negative `bj` result returns here. Zero or positive is passed as `n`, and the next
            // segment returns a positive `n` before reading any other field.
            result = System.DateTime.Compare(@this.bj,objTemp.bj);
            if(result < 0) {
                return result;
            }
            return ViewModelComparers.CompareViewModelScheduleWithPrior(@this,objTemp,result,null);
        }
        /// <summary>
        /// Equality over `bj` through `br` only; `bf`, `bg`, `bh` and `bi` take no part. The
        /// `&amp;&amp;` chain stops at the first differing field, and DateTime.Equals, like
        /// Compare, looks only at Ticks.
        /// </summary>
        internal static bool EqualsViewModelSchedule(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel obj,Microsoft.FSharp.Core.Unit unitVar) {
            return System.DateTime.Equals(@this.bj,obj.bj)
                && System.DateTime.Equals(@this.bk,obj.bk)
                && @this.bl == obj.bl
                && @this.bm == obj.bm
                && @this.bn == obj.bn
                && @this.bo == obj.bo
                && @this.bp == obj.bp
                && @this.bq == obj.bq
                && @this.br == obj.br;
        }
        /// <summary>
        /// Equality over `bi` plus the same nine fields as EqualsViewModelSchedule. `bf`, `bg` and
        /// `bh` are not compared, so two models that differ only there count as equal. Static
        /// String.Equals is ordinal and case-sensitive, and two nulls are equal.
        /// </summary>
        internal static bool EqualsViewModelFull(Zenbera.Shared.ActivityViewModel @this,Zenbera.Shared.ActivityViewModel obj,Microsoft.FSharp.Core.Unit unitVar) {
            return System.String.Equals(@this.bi,obj.bi)
                && System.DateTime.Equals(@this.bj,obj.bj)
                && System.DateTime.Equals(@this.bk,obj.bk)
                && @this.bl == obj.bl
                && @this.bm == obj.bm
                && @this.bn == obj.bn
                && @this.bo == obj.bo
                && @this.bp == obj.bp
                && @this.bq == obj.bq
                && @this.br == obj.br;
        }
        /// <summary>
        /// Compares `dq` (date), `dr` (ordinal string), `ds` and `dt`, after returning a positive
        /// carried `n` unchanged. `dp` is not among its fields, unlike
        /// ComparePeriodBeginInstantWithPrior.
        /// </summary>
        internal static int ComparePeriodBeginInstant(Zenbera.Shared.PeriodBeginInstantDetails @this,Zenbera.Shared.PeriodBeginInstantDetails obj,int n,Microsoft.FSharp.Core.Unit unitVar) {
            if(n > 0) {
                return n;
            }
            // Dates are compared by ticks first, so details with different `dq` are ordered by
            // time before any label or count is read.
            int result = System.DateTime.Compare(@this.dq,obj.dq);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.dr,obj.dr);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.ds > obj.ds ? 1 : 0) - (@this.ds < obj.ds ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.dt > obj.dt ? 1 : 0) - (@this.dt < obj.dt ? 1 : 0);
        }
        /// <summary>
        /// Complete ordering of period-begin details: `dp` first, then the same `dq`, `dr`, `ds`,
        /// `dt` sequence as ComparePeriodBeginInstant. It takes no carried result and returns the
        /// first nonzero field comparison.
        /// </summary>
        internal static int ComparePeriodBeginInstantWithPrior(Zenbera.Shared.PeriodBeginInstantDetails @this,Zenbera.Shared.PeriodBeginInstantDetails objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.dp > objTemp.dp ? 1 : 0) - (@this.dp < objTemp.dp ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.DateTime.Compare(@this.dq,objTemp.dq);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.dr,objTemp.dr);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.ds > objTemp.ds ? 1 : 0) - (@this.ds < objTemp.ds ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.dt > objTemp.dt ? 1 : 0) - (@this.dt < objTemp.dt ? 1 : 0);
        }
        internal static int CompareImproperProgressActualsGroup(Zenbera.Shared.ImproperProgressActualsGroupDetails @this,Zenbera.Shared.ImproperProgressActualsGroupDetails obj,Microsoft.FSharp.Core.Unit unitVar) {
            if(obj != null) {
                int result = (@this.fb > obj.fb ? 1 : 0) - (@this.fb < obj.fb ? 1 : 0);
                if(result < 0) {
                    return result;
                }
                if(result > 0) {
                    return result;
                }
                // False sorts before true for `fc` and `fd`, the same as every boolean in this
                // class.
                result = (@this.fc ? 1 : 0) - (obj.fc ? 1 : 0);
                if(result < 0) {
                    return result;
                }
                if(result > 0) {
                    return result;
                }
                result = (@this.fd ? 1 : 0) - (obj.fd ? 1 : 0);
                if(result < 0) {
                    return result;
                }
                if(result > 0) {
                    return result;
                }
                return (@this.fe > obj.fe ? 1 : 0) - (@this.fe < obj.fe ? 1 : 0);
            }
            // Only the null-argument case reaches this line; every non-null path returns inside
            // the block above.
            return 1;
        }
        /// <summary>
        /// The null test uses `obj` cast to the details type, and that cast throws
        /// InvalidCastException when `obj` is an instance of another type. All fields are then read
        /// from `objTemp`, not `obj`, so `objTemp` must be non-null whenever `obj` is. The field
        /// order `fb`, `fc`, `fd`, `fe` matches CompareImproperProgressActualsGroup.
        /// </summary>
        internal static int CompareImproperProgressActualsGroupWithObject(Zenbera.Shared.ImproperProgressActualsGroupDetails @this,object obj,Zenbera.Shared.ImproperProgressActualsGroupDetails objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            if((Zenbera.Shared.ImproperProgressActualsGroupDetails)obj != null) {
                int result = (@this.fb > objTemp.fb ? 1 : 0) - (@this.fb < objTemp.fb ? 1 : 0);
                if(result < 0) {
                    return result;
                }
                if(result > 0) {
                    return result;
                }
                result = (@this.fc ? 1 : 0) - (objTemp.fc ? 1 : 0);
                if(result < 0) {
                    return result;
                }
                if(result > 0) {
                    return result;
                }
                result = (@this.fd ? 1 : 0) - (objTemp.fd ? 1 : 0);
                if(result < 0) {
                    return result;
                }
                if(result > 0) {
                    return result;
                }
                return (@this.fe > objTemp.fe ? 1 : 0) - (@this.fe < objTemp.fe ? 1 : 0);
            }
            // A null `obj` ranks below `@this`, matching the typed overload.
            return 1;
        }
        /// <summary>
        /// Compares `gf`, `gg`, `gh`, `gi` in that order with the overflow-free three-way idiom. No
        /// null check is made on either argument.
        /// </summary>
        internal static int CompareNetworkRevisedGroup(Zenbera.Shared.NetworkRevisedGroupDetails @this,Zenbera.Shared.NetworkRevisedGroupDetails obj,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.gf > obj.gf ? 1 : 0) - (@this.gf < obj.gf ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gg > obj.gg ? 1 : 0) - (@this.gg < obj.gg ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gh > obj.gh ? 1 : 0) - (@this.gh < obj.gh ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.gi > obj.gi ? 1 : 0) - (@this.gi < obj.gi ? 1 : 0);
        }
        /// <summary>
        /// Same fields and order as CompareNetworkRevisedGroup, so both give identical results for
        /// identical inputs.
        /// </summary>
        internal static int CompareNetworkRevisedGroupWithPrior(Zenbera.Shared.NetworkRevisedGroupDetails @this,Zenbera.Shared.NetworkRevisedGroupDetails objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.gf > objTemp.gf ? 1 : 0) - (@this.gf < objTemp.gf ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gg > objTemp.gg ? 1 : 0) - (@this.gg < objTemp.gg ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gh > objTemp.gh ? 1 : 0) - (@this.gh < objTemp.gh ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.gi > objTemp.gi ? 1 : 0) - (@this.gi < objTemp.gi ? 1 : 0);
        }
        /// <summary>
        /// Compares `gk`, `gl`, `gm`, `gn` in order, returning the first nonzero result.
        /// </summary>
        internal static int CompareNetworkRevisedWithInversionGroup(Zenbera.Shared.NetworkRevisedWithInversionGroupDetails @this,Zenbera.Shared.NetworkRevisedWithInversionGroupDetails obj,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.gk > obj.gk ? 1 : 0) - (@this.gk < obj.gk ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gl > obj.gl ? 1 : 0) - (@this.gl < obj.gl ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gm > obj.gm ? 1 : 0) - (@this.gm < obj.gm ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.gn > obj.gn ? 1 : 0) - (@this.gn < obj.gn ? 1 : 0);
        }
        /// <summary>
        /// Same four fields and order as CompareNetworkRevisedWithInversionGroup, so both give the
        /// same sign for the same pair.
        /// </summary>
        internal static int CompareNetworkRevisedWithInversionGroupWithPrior(Zenbera.Shared.NetworkRevisedWithInversionGroupDetails @this,Zenbera.Shared.NetworkRevisedWithInversionGroupDetails objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.gk > objTemp.gk ? 1 : 0) - (@this.gk < objTemp.gk ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gl > objTemp.gl ? 1 : 0) - (@this.gl < objTemp.gl ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.gm > objTemp.gm ? 1 : 0) - (@this.gm < objTemp.gm ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.gn > objTemp.gn ? 1 : 0) - (@this.gn < objTemp.gn ? 1 : 0);
        }
        /// <summary>
        /// Folds nine fields into one int, starting at 0 and visiting `gw` down to `go`, each step
        /// computing `n = C + (h + (n &lt;&lt; 6) + (n &gt;&gt; 2))` with the constant C shown. The
        /// list fields are hashed through `comp` by F# generic hashing. Overflow wraps under C#'s
        /// default unchecked arithmetic. `&gt;&gt; 2` is an arithmetic shift that keeps the sign of
        /// a negative `n`.
        /// </summary>
        internal static int HashNetworkRevisedDetails(System.Collections.IEqualityComparer comp,Zenbera.Shared.NetworkRevisedDetails @this,Microsoft.FSharp.Core.Unit unitVar) {
            int n = 0;
            // With `n` at 0 both shifts contribute 0, so after this first step `n` is simply C
            // plus the hash of `gw`.
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gw) + ((n << 6) + (n >> 2)));
            // Integer fields are added directly as their own hash.
            n = -1640531527 + (@this.gv + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gu) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.gt + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gs) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.gr + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gq) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.gp + ((n << 6) + (n >> 2)));
            // The boolean `go` adds 1 or 0, so two details that differ only in `go` hash one step
            // apart before the final mixing.
            n = -1640531527 + ((@this.go ? 1 : 0) + ((n << 6) + (n >> 2)));
            return n;
        }
        /// <summary>
        /// Tests the same nine fields that HashNetworkRevisedDetails folds, integers with `==` and
        /// lists through `comp` with F# generic equality. Unlike the loose form it has no null
        /// test, so `obj` must be non-null.
        /// </summary>
        internal static bool EqualsNetworkRevisedDetails(Zenbera.Shared.NetworkRevisedDetails @this,Zenbera.Shared.NetworkRevisedDetails obj,System.Collections.IEqualityComparer comp,Microsoft.FSharp.Core.Unit unitVar) {
            return @this.go == obj.go
                && @this.gp == obj.gp
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gq,obj.gq)
                && @this.gr == obj.gr
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gs,obj.gs)
                && @this.gt == obj.gt
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gu,obj.gu)
                && @this.gv == obj.gv
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.gw,obj.gw);
        }
        /// <summary>
        /// Null `obj` gives false before any field is read. The list fields use F# generic equality
        /// without an external comparer; the other fields use `==`.
        /// </summary>
        internal static bool EqualsNetworkRevisedDetailsLoose(Zenbera.Shared.NetworkRevisedDetails @this,Zenbera.Shared.NetworkRevisedDetails obj,Microsoft.FSharp.Core.Unit unitVar) {
            if(obj == null) {
                return false;
            }
            return @this.go == obj.go
                && @this.gp == obj.gp
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(@this.gq,obj.gq)
                && @this.gr == obj.gr
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(@this.gs,obj.gs)
                && @this.gt == obj.gt
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(@this.gu,obj.gu)
                && @this.gv == obj.gv
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(@this.gw,obj.gw);
        }
        /// <summary>
        /// Hashes `hj` down to `hb`, then the string `ha` last, using the same fold as the other
        /// hash methods. A null `ha` contributes 0 instead of throwing. string.GetHashCode is not
        /// guaranteed to be stable across processes, so this value is suited to in-memory tables
        /// only.
        /// </summary>
        internal static int HashCalendarDefinitionRevised(System.Collections.IEqualityComparer comp,Zenbera.Shared.CalendarDefinitionRevisedDetails @this,Microsoft.FSharp.Core.Unit unitVar) {
            int n = 0;
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.hj) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.hi + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.hh) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.hg + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.hf + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.he + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.hd + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.hc + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.hb + ((n << 6) + (n >> 2)));
            string text = @this.ha;
            int textHash;
            if(text == null) {
                textHash = 0;
            } else {
                textHash = text.GetHashCode();
            }
            // `ha` is the last field mixed in, so it shifts less into the result than the fields
            // before it.
            n = -1640531527 + (textHash + ((n << 6) + (n >> 2)));
            return n;
        }
        /// <summary>
        /// Compares `hb` through `hj`, lists through `comp`. The string `ha` takes no part here,
        /// although EqualsCalendarDefinitionRevisedLoose and the hash both include it.
        /// </summary>
        internal static bool EqualsCalendarDefinitionRevised(Zenbera.Shared.CalendarDefinitionRevisedDetails @this,Zenbera.Shared.CalendarDefinitionRevisedDetails obj,System.Collections.IEqualityComparer comp,Microsoft.FSharp.Core.Unit unitVar) {
            return @this.hb == obj.hb
                && @this.hc == obj.hc
                && @this.hd == obj.hd
                && @this.he == obj.he
                && @this.hf == obj.hf
                && @this.hg == obj.hg
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.hh,obj.hh)
                && @this.hi == obj.hi
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(comp,@this.hj,obj.hj);
        }
        /// <summary>
        /// Compares `ha` with ordinal String.Equals before `hb` through `hj`, using F# generic
        /// equality without a comparer for the two list fields.
        /// </summary>
        internal static bool EqualsCalendarDefinitionRevisedLoose(Zenbera.Shared.CalendarDefinitionRevisedDetails @this,Zenbera.Shared.CalendarDefinitionRevisedDetails obj,Microsoft.FSharp.Core.Unit unitVar) {
            return System.String.Equals(@this.ha,obj.ha)
                && @this.hb == obj.hb
                && @this.hc == obj.hc
                && @this.hd == obj.hd
                && @this.he == obj.he
                && @this.hf == obj.hf
                && @this.hg == obj.hg
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(@this.hh,obj.hh)
                && @this.hi == obj.hi
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Collections.Generic.IEnumerable<Controls.SuperListBoxItem>>(@this.hj,obj.hj);
        }
        /// <summary>
        /// Orders timeline periods by `mw` then `mx` (dates), then `my` (ordinal string), then
        /// `mz`, with `na` as the final ordinal tie-break. Two periods equal in all five fields
        /// compare as 0.
        /// </summary>
        internal static int CompareTimelinePeriodDescription(Zenbera.Shared.TimelinePeriodDescription @this,Zenbera.Shared.TimelinePeriodDescription obj,Microsoft.FSharp.Core.Unit unitVar) {
            int result = System.DateTime.Compare(@this.mw,obj.mw);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.DateTime.Compare(@this.mx,obj.mx);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Both string fields use CompareOrdinal, so null labels sort first and letter case
            // affects order.
            result = System.String.CompareOrdinal(@this.my,obj.my);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.mz > obj.mz ? 1 : 0) - (@this.mz < obj.mz ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return System.String.CompareOrdinal(@this.na,obj.na);
        }
        /// <summary>
        /// Same five fields in the same order as CompareTimelinePeriodDescription, so its result
        /// always matches that method's for the same pair.
        /// </summary>
        internal static int CompareTimelinePeriodDescriptionWithPrior(Zenbera.Shared.TimelinePeriodDescription @this,Zenbera.Shared.TimelinePeriodDescription objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = System.DateTime.Compare(@this.mw,objTemp.mw);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.DateTime.Compare(@this.mx,objTemp.mx);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.my,objTemp.my);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.mz > objTemp.mz ? 1 : 0) - (@this.mz < objTemp.mz ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return System.String.CompareOrdinal(@this.na,objTemp.na);
        }
        /// <summary>
        /// Tail of the progress-interval chain: returns a positive carried `n`, else compares `nh`,
        /// `ni` (ordinal string), `nj` and `nk` (ordinal string). CompareProgressInterval passes it
        /// a 0 or 1 `ng` result.
        /// </summary>
        internal static int CompareProgressIntervalRest(Zenbera.Shared.ProgressIntervalDescription @this,Zenbera.Shared.ProgressIntervalDescription obj,int n,Microsoft.FSharp.Core.Unit unitVar) {
            if(n > 0) {
                return n;
            }
            int result = (@this.nh > obj.nh ? 1 : 0) - (@this.nh < obj.nh ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.ni,obj.ni);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.nj > obj.nj ? 1 : 0) - (@this.nj < obj.nj ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return System.String.CompareOrdinal(@this.nk,obj.nk);
        }
        /// <summary>
        /// Compares `nd`, `ne`, `nf` and `ng`, then the tail fields `nh` to `nk`. Neither `nb` nor
        /// `nc` is compared, so intervals differing only there compare as 0 here but not in
        /// CompareProgressIntervalFull, which includes `nc`.
        /// </summary>
        internal static int CompareProgressInterval(Zenbera.Shared.ProgressIntervalDescription @this,Zenbera.Shared.ProgressIntervalDescription obj,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.nd > obj.nd ? 1 : 0) - (@this.nd < obj.nd ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.ne > obj.ne ? 1 : 0) - (@this.ne < obj.ne ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.nf > obj.nf ? 1 : 0) - (@this.nf < obj.nf ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // A negative `ng` result returns here; zero or positive travels on as `n` and
            // CompareProgressIntervalRest returns a positive value at once.
            result = (@this.ng > obj.ng ? 1 : 0) - (@this.ng < obj.ng ? 1 : 0);
            if(result < 0) {
                return result;
            }
            return ViewModelComparers.CompareProgressIntervalRest(@this,obj,result,null);
        }
        /// <summary>
        /// Compares `ng`, `nh`, `ni`, `nj` and `nk`. It serves as the second half of
        /// CompareProgressIntervalFull, which has already tied on `nc` through `nf`.
        /// </summary>
        internal static int CompareProgressIntervalWithPrior(Zenbera.Shared.ProgressIntervalDescription @this,Zenbera.Shared.ProgressIntervalDescription objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.ng > objTemp.ng ? 1 : 0) - (@this.ng < objTemp.ng ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.nh > objTemp.nh ? 1 : 0) - (@this.nh < objTemp.nh ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.ni,objTemp.ni);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.nj > objTemp.nj ? 1 : 0) - (@this.nj < objTemp.nj ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return System.String.CompareOrdinal(@this.nk,objTemp.nk);
        }
        /// <summary>
        /// Full progress-interval order: `nc`, `nd`, `ne`, `nf`, then `ng` through `nk` via
        /// CompareProgressIntervalWithPrior. `nb` is still not compared. For two intervals equal
        /// except `nc` = 2 against 5, the first step returns -1 and no other field is read.
        /// </summary>
        internal static int CompareProgressIntervalFull(Zenbera.Shared.ProgressIntervalDescription @this,Zenbera.Shared.ProgressIntervalDescription objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.nc > objTemp.nc ? 1 : 0) - (@this.nc < objTemp.nc ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.nd > objTemp.nd ? 1 : 0) - (@this.nd < objTemp.nd ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.ne > objTemp.ne ? 1 : 0) - (@this.ne < objTemp.ne ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.nf > objTemp.nf ? 1 : 0) - (@this.nf < objTemp.nf ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return ViewModelComparers.CompareProgressIntervalWithPrior(@this,objTemp,null);
        }
        /// <summary>
        /// Folds fields from `nk` down to `nb`, with the usual shift-and-add step and 0 for a null
        /// string. When both `ni` and `nk` are null, those two steps add only the constant and the
        /// shifted running value.
        /// </summary>
        internal static int HashProgressInterval(Zenbera.Shared.ProgressIntervalDescription @this,Microsoft.FSharp.Core.Unit unitVar) {
            int n = 0;
            string text = @this.nk;
            int textHash;
            if(text == null) {
                textHash = 0;
            } else {
                textHash = text.GetHashCode();
            }
            n = -1640531527 + (textHash + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.nj + ((n << 6) + (n >> 2)));
            text = @this.ni;
            if(text == null) {
                textHash = 0;
            } else {
                textHash = text.GetHashCode();
            }
            n = -1640531527 + (textHash + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.nh + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.ng + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.nf + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.ne + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.nd + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.nc + ((n << 6) + (n >> 2)));
            // `nb` is cast to int before mixing, so its numeric value is what is hashed.
            n = -1640531527 + ((int)@this.nb + ((n << 6) + (n >> 2)));
            return n;
        }
        /// <summary>
        /// Equality over `nc` through `nk`, strings by ordinal String.Equals. `nb` is not compared;
        /// EqualsProgressIntervalFull adds it.
        /// </summary>
        internal static bool EqualsProgressInterval(Zenbera.Shared.ProgressIntervalDescription @this,Zenbera.Shared.ProgressIntervalDescription obj,Microsoft.FSharp.Core.Unit unitVar) {
            return @this.nc == obj.nc
                && @this.nd == obj.nd
                && @this.ne == obj.ne
                && @this.nf == obj.nf
                && @this.ng == obj.ng
                && @this.nh == obj.nh
                && System.String.Equals(@this.ni,obj.ni)
                && @this.nj == obj.nj
                && System.String.Equals(@this.nk,obj.nk);
        }
        /// <summary>
        /// Same as EqualsProgressInterval with `nb` tested first, so intervals that differ only in
        /// `nb` are unequal here but equal there.
        /// </summary>
        internal static bool EqualsProgressIntervalFull(Zenbera.Shared.ProgressIntervalDescription @this,Zenbera.Shared.ProgressIntervalDescription obj,Microsoft.FSharp.Core.Unit unitVar) {
            return @this.nb == obj.nb
                && @this.nc == obj.nc
                && @this.nd == obj.nd
                && @this.ne == obj.ne
                && @this.nf == obj.nf
                && @this.ng == obj.ng
                && @this.nh == obj.nh
                && System.String.Equals(@this.ni,obj.ni)
                && @this.nj == obj.nj
                && System.String.Equals(@this.nk,obj.nk);
        }
        /// <summary>
        /// Orders forecast changes by four ordinal strings, `op`, `oq`, `os`, `ot`, then by `ou`.
        /// The fields `or` and `oo` take no part in the order.
        /// </summary>
        internal static int CompareForecastDurationChanged(Zenbera.Shared.ForecastDurationChangedDescription @this,Zenbera.Shared.ForecastDurationChangedDescription obj,Microsoft.FSharp.Core.Unit unitVar) {
            int result = System.String.CompareOrdinal(@this.op,obj.op);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.oq,obj.oq);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.os,obj.os);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.ot,obj.ot);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.ou > obj.ou ? 1 : 0) - (@this.ou < obj.ou ? 1 : 0);
        }
        /// <summary>
        /// Same fields and order as CompareForecastDurationChanged, giving the same result for the
        /// same pair.
        /// </summary>
        internal static int CompareForecastDurationChangedWithPrior(Zenbera.Shared.ForecastDurationChangedDescription @this,Zenbera.Shared.ForecastDurationChangedDescription objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = System.String.CompareOrdinal(@this.op,objTemp.op);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.oq,objTemp.oq);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.os,objTemp.os);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = System.String.CompareOrdinal(@this.ot,objTemp.ot);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return (@this.ou > objTemp.ou ? 1 : 0) - (@this.ou < objTemp.ou ? 1 : 0);
        }
        /// <summary>
        /// Hashes `ou`, then the strings `ot`, `os`, `oq`, `op` (null contributes 0), then the
        /// boolean `oo` as 1 or 0. `or` is not mixed in.
        /// </summary>
        internal static int HashForecastDurationChanged(Zenbera.Shared.ForecastDurationChangedDescription @this,Microsoft.FSharp.Core.Unit unitVar) {
            int n = 0;
            n = -1640531527 + (@this.ou + ((n << 6) + (n >> 2)));
            string text = @this.ot;
            int textHash;
            if(text == null) {
                textHash = 0;
            } else {
                textHash = text.GetHashCode();
            }
            n = -1640531527 + (textHash + ((n << 6) + (n >> 2)));
            text = @this.os;
            if(text == null) {
                textHash = 0;
            } else {
                textHash = text.GetHashCode();
            }
            n = -1640531527 + (textHash + ((n << 6) + (n >> 2)));
            text = @this.oq;
            if(text == null) {
                textHash = 0;
            } else {
                textHash = text.GetHashCode();
            }
            n = -1640531527 + (textHash + ((n << 6) + (n >> 2)));
            text = @this.op;
            if(text == null) {
                textHash = 0;
            } else {
                textHash = text.GetHashCode();
            }
            n = -1640531527 + (textHash + ((n << 6) + (n >> 2)));
            n = -1640531527 + ((@this.oo ? 1 : 0) + ((n << 6) + (n >> 2)));
            return n;
        }
        /// <summary>
        /// Last segment of the compression comparison: `ry` (double), `rz`, then `sa` (double). The
        /// F# generic comparer is used only to settle a NaN on either side.
        /// </summary>
        internal static int CompareCompressionSeriesValuesTail(Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues obj,Microsoft.FSharp.Core.Unit unitVar) {
            System.Collections.IComparer genericComparer = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            double left = @this.ry;
            double right = obj.ry;
            // For ordinary doubles one of the three tests holds, for example 1.5 against 2.0 gives
            // -1. All three fail only when at least one operand is NaN, and only then does the
            // generic comparer decide.
            int result = left < right ? -1 : left > right ? 1 : left == right ? 0 : Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(genericComparer,left,right);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rz > obj.rz ? 1 : 0) - (@this.rz < obj.rz ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            left = @this.sa;
            right = obj.sa;
            return left < right ? -1 : left > right ? 1 : left == right ? 0 : Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(genericComparer,left,right);
        }
        /// <summary>
        /// Middle segment: `rv`, then the double `rw`, then `rx`, deferring ties to
        /// CompareCompressionSeriesValuesTail.
        /// </summary>
        internal static int CompareCompressionSeriesValuesMid(Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues obj,Microsoft.FSharp.Core.Unit unitVar) {
            System.Collections.IComparer genericComparer = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
            int result = (@this.rv > obj.rv ? 1 : 0) - (@this.rv < obj.rv ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            // Same NaN-aware three-way test as in the tail segment, applied to `rw`.
            double left = @this.rw;
            double right = obj.rw;
            result = left < right ? -1 : left > right ? 1 : left == right ? 0 : Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(genericComparer,left,right);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rx > obj.rx ? 1 : 0) - (@this.rx < obj.rx ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return ViewModelComparers.CompareCompressionSeriesValuesTail(@this,obj,null);
        }
        /// <summary>
        /// Start of the compression comparison: boolean `rr`, `rs`, boolean `rt`, `ru`, then the
        /// middle and tail segments. The order covers `rr` through `sa`; `rq` is never compared, so
        /// two values that differ only in `rq` compare as 0.
        /// </summary>
        internal static int CompareCompressionSeriesValues(Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues obj,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.rr ? 1 : 0) - (obj.rr ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rs > obj.rs ? 1 : 0) - (@this.rs < obj.rs ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rt ? 1 : 0) - (obj.rt ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.ru > obj.ru ? 1 : 0) - (@this.ru < obj.ru ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return ViewModelComparers.CompareCompressionSeriesValuesMid(@this,obj,null);
        }
        /// <summary>
        /// Tail segment for the comparer-taking chain: same `ry`, `rz`, `sa` order as
        /// CompareCompressionSeriesValuesTail, but a NaN is settled by the caller's `comp` rather
        /// than the default generic comparer.
        /// </summary>
        internal static int CompareCompressionSeriesValuesWithComparer(System.Collections.IComparer comp,Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            double left = @this.ry;
            double right = objTemp.ry;
            int result = left < right ? -1 : left > right ? 1 : left == right ? 0 : Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp,left,right);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rz > objTemp.rz ? 1 : 0) - (@this.rz < objTemp.rz ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            left = @this.sa;
            right = objTemp.sa;
            return left < right ? -1 : left > right ? 1 : left == right ? 0 : Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp,left,right);
        }
        /// <summary>
        /// Middle segment taking a comparer: `rv`, `rw`, `rx`, then
        /// CompareCompressionSeriesValuesWithComparer for the tail.
        /// </summary>
        internal static int CompareCompressionSeriesValuesWithComparerMid(System.Collections.IComparer comp,Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.rv > objTemp.rv ? 1 : 0) - (@this.rv < objTemp.rv ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            double left = @this.rw;
            double right = objTemp.rw;
            // `comp` is consulted only when `rw` is NaN on at least one side; ordinary values are
            // decided by the direct tests.
            result = left < right ? -1 : left > right ? 1 : left == right ? 0 : Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp,left,right);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rx > objTemp.rx ? 1 : 0) - (@this.rx < objTemp.rx ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return ViewModelComparers.CompareCompressionSeriesValuesWithComparer(comp,@this,objTemp,null);
        }
        /// <summary>
        /// Entry point of the comparer-taking chain, with the same `rr`, `rs`, `rt`, `ru` start as
        /// CompareCompressionSeriesValues. The two chains differ only in which comparer settles NaN
        /// doubles.
        /// </summary>
        internal static int CompareCompressionSeriesValuesWithComparerFull(System.Collections.IComparer comp,Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues objTemp,Microsoft.FSharp.Core.Unit unitVar) {
            int result = (@this.rr ? 1 : 0) - (objTemp.rr ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rs > objTemp.rs ? 1 : 0) - (@this.rs < objTemp.rs ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.rt ? 1 : 0) - (objTemp.rt ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            result = (@this.ru > objTemp.ru ? 1 : 0) - (@this.ru < objTemp.ru ? 1 : 0);
            if(result < 0) {
                return result;
            }
            if(result > 0) {
                return result;
            }
            return ViewModelComparers.CompareCompressionSeriesValuesWithComparerMid(comp,@this,objTemp,null);
        }
        /// <summary>
        /// Folds thirteen fields from `sa` down to `rq`. The doubles go through `comp` with F#
        /// generic hashing, the fields `rz`, `rx` and `rv` pass through a 64-bit fold, and booleans
        /// count as 1 or 0.
        /// </summary>
        internal static int HashCompressionSeriesValues(System.Collections.IEqualityComparer comp,Zenbera.Shared.CompressionSeriesValues @this,Microsoft.FSharp.Core.Unit unitVar) {
            int n = 0;
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,@this.sa) + ((n << 6) + (n >> 2)));
            long wide = @this.rz;
            // The value is widened to 64 bits and its low and high 32-bit halves are XORed, so
            // every bit affects the hash. When the upper 32 bits are all zero the result is just
            // the low half.
            n = -1640531527 + (((int)wide ^ (int)(wide >> 32)) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,@this.ry) + ((n << 6) + (n >> 2)));
            wide = @this.rx;
            n = -1640531527 + (((int)wide ^ (int)(wide >> 32)) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,@this.rw) + ((n << 6) + (n >> 2)));
            wide = @this.rv;
            n = -1640531527 + (((int)wide ^ (int)(wide >> 32)) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.ru + ((n << 6) + (n >> 2)));
            n = -1640531527 + ((@this.rt ? 1 : 0) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.rs + ((n << 6) + (n >> 2)));
            n = -1640531527 + ((@this.rr ? 1 : 0) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.rq + ((n << 6) + (n >> 2)));
            return n;
        }
        /// <summary>
        /// Equality over `rs` through `sa` with plain `==`. Under `==` a NaN never equals anything,
        /// itself included, so a NaN in `rw`, `ry` or `sa` makes the result false. `rq` and `rr`
        /// are not compared.
        /// </summary>
        internal static bool EqualsCompressionSeriesValues(Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues obj,Microsoft.FSharp.Core.Unit unitVar) {
            return @this.rs == obj.rs
                && @this.rt == obj.rt
                && @this.ru == obj.ru
                && @this.rv == obj.rv
                && @this.rw == obj.rw
                && @this.rx == obj.rx
                && @this.ry == obj.ry
                && @this.rz == obj.rz
                && @this.sa == obj.sa;
        }
        /// <summary>
        /// Compares only `rw`, `rx`, `ry`, `rz` and `sa`, treating two NaN doubles as equal. `rq`
        /// through `rv` take no part in this test.
        /// </summary>
        internal static bool EqualsCompressionSeriesValuesLoose(Zenbera.Shared.CompressionSeriesValues @this,Zenbera.Shared.CompressionSeriesValues obj,Microsoft.FSharp.Core.Unit unitVar) {
            double left = @this.rw;
            double right = obj.rw;
            bool result;
            if(left == right) {
                result = true;
            } else if(left != left) {
                result = !(right == right);
            } else {
                result = false;
            }
            // Each later field is tested only while `result` is still true, so the first mismatch
            // fixes the outcome.
            if(result) {
                result = @this.rx == obj.rx;
            }
            if(result) {
                left = @this.ry;
                right = obj.ry;
                if(left == right) {
                    result = true;
                } else if(left != left) {
                    result = !(right == right);
                } else {
                    result = false;
                }
            }
            if(result) {
                result = @this.rz == obj.rz;
            }
            if(result) {
                left = @this.sa;
                right = obj.sa;
                if(left == right) {
                    result = true;
                } else if(left != left) {
                    result = !(right == right);
                } else {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Folds `ta` down to `ss` with the same shift-and-add step. The three ReadOnlyMemory
        /// fields and the date `st` are hashed through `comp`.
        /// </summary>
        internal static int HashActivityTimelineData(System.Collections.IEqualityComparer comp,Zenbera.Shared.ActivityTimelineData @this,Microsoft.FSharp.Core.Unit unitVar) {
            int n = 0;
            n = -1640531527 + (@this.ta + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.sz + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInstant>>(comp,@this.sy) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInterval>>(comp,@this.sx) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.CalendarWorkingInterval>>(comp,@this.sw) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.sv + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.su + ((n << 6) + (n >> 2)));
            n = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.DateTime>(comp,@this.st) + ((n << 6) + (n >> 2)));
            n = -1640531527 + (@this.ss + ((n << 6) + (n >> 2)));
            return n;
        }
        /// <summary>
        /// Compares all nine timeline fields, memory fields through `comp`. F# generic equality on
        /// a ReadOnlyMemory calls its Equals, which checks the backing object, start and length,
        /// not the elements. Two timelines holding equal elements in separate arrays are therefore
        /// unequal. `obj` is not tested for null.
        /// </summary>
        internal static bool EqualsActivityTimelineData(Zenbera.Shared.ActivityTimelineData @this,Zenbera.Shared.ActivityTimelineData obj,System.Collections.IEqualityComparer comp,Microsoft.FSharp.Core.Unit unitVar) {
            return @this.ss == obj.ss
                && System.DateTime.Equals(@this.st,obj.st)
                && @this.su == obj.su
                && @this.sv == obj.sv
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.CalendarWorkingInterval>>(comp,@this.sw,obj.sw)
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInterval>>(comp,@this.sx,obj.sx)
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInstant>>(comp,@this.sy,obj.sy)
                && @this.sz == obj.sz
                && @this.ta == obj.ta;
        }
        /// <summary>
        /// Null `obj` gives false before any field is read. Otherwise it tests the same nine fields
        /// as EqualsActivityTimelineData, without an external comparer, so the ReadOnlyMemory
        /// fields again match on backing storage, start and length rather than contents.
        /// </summary>
        internal static bool EqualsActivityTimelineDataLoose(Zenbera.Shared.ActivityTimelineData @this,Zenbera.Shared.ActivityTimelineData obj,Microsoft.FSharp.Core.Unit unitVar) {
            if(obj == null) {
                return false;
            }
            return @this.ss == obj.ss
                && System.DateTime.Equals(@this.st,obj.st)
                && @this.su == obj.su
                && @this.sv == obj.sv
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.CalendarWorkingInterval>>(@this.sw,obj.sw)
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInterval>>(@this.sx,obj.sx)
                && Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInstant>>(@this.sy,obj.sy)
                && @this.sz == obj.sz
                && @this.ta == obj.ta;
        }
        /// <summary>
        /// The CLR runs this type initializer once, before the first access to any static member of
        /// ViewModelComparers. It also assigns static fields of NetworkRenderInputs, so those
        /// assignments happen only when this class is first used.
        /// </summary>
        static ViewModelComparers() {
            // The empty render input uses Guid.Empty, a zero-size rectangle at the origin, the
            // origin point and three empty arrays.
            Zenbera.Shared.NetworkRenderInputs.empty = new Zenbera.Shared.NetworkRenderInputs(System.Guid.Empty, new System.Windows.Rect(0.0, 0.0, 0.0, 0.0), System.Array.Empty<Zenbera.Shared.VertexData>(), new System.Windows.Point(0.0, 0.0), System.Array.Empty<Zenbera.Shared.EdgeStaticData>(), System.Array.Empty<Zenbera.Shared.EdgeStaticData>());
            Zenbera.Shared.NetworkRenderInputs.ba = 19;
            ViewModelComparers.DefaultPushPullSummary = new Zenbera.Shared.PushPullSummary(0.0,0.0,0.0,"");
            // `new Guid()` is the all-zero Guid, the same value as Guid.Empty.
            ViewModelComparers.DefaultGeometryCallout = new Zenbera.Shared.GeometryCalloutData(new System.Guid(), new System.Guid(), -1, 1.0, System.Array.Empty<Zenbera.Shared.GeometryAnnotation>());
            ViewModelComparers.StateChangedEvent = new Microsoft.FSharp.Control.FSharpEvent<System.EventHandler, System.EventArgs>();
            ViewModelComparers.NoOpCommandInstance = new Zenbera.Shared.Commands.NoOpCommand();
            ViewModelComparers.EmptyPushPullSequence = new Zenbera.Shared.PushPullSequence(System.Array.Empty<System.ValueTuple<Zenbera.Shared.CoordinateInterval,Zenbera.Shared.PushPullType>>(), System.Array.Empty<System.ValueTuple<double,Zenbera.Shared.PushPullType>>());
            // The first integer slot and the last two slots get int.MaxValue (0x7FFFFFFF), the
            // date is DateTime.MinValue, the next two integers are 0 and all three memories are
            // empty.
            ViewModelComparers.EmptyActivityTimeline = new Zenbera.Shared.ActivityTimelineData(0x7FFFFFFF, System.DateTime.MinValue, 0, 0, System.ReadOnlyMemory<Zenbera.Shared.CalendarWorkingInterval>.Empty, System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInterval>.Empty, System.ReadOnlyMemory<Zenbera.Shared.ActivityTimelineInstant>.Empty, 0x7FFFFFFF, 0x7FFFFFFF);
        }

        [System.Serializable,
         System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto),
         System.Runtime.CompilerServices.SpecialName,
         Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class SubmitScope
            : System.IDisposable {
            /// <summary>
            /// Must be set before Dispose runs; while it is null, Dispose throws
            /// NullReferenceException.
            /// </summary>
            public Zenbera.Shared.NetworkRenderInputs @this;

            void System.IDisposable.Dispose() {
                // The lock is released before the event fires, so handlers do not run under this
                // scope's hold on `syncRoot`. If the thread entered the monitor more than once, it
                // still holds it while the handlers run.
                System.Threading.Monitor.Exit(this.@this.syncRoot);
                // Handlers receive the scope object itself as sender, not the NetworkRenderInputs
                // it refers to.
                this.@this.submittedEvent.Trigger(this, System.EventArgs.Empty);
            }

        }
        [System.Serializable,
         System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,CharSet=System.Runtime.InteropServices.CharSet.Auto),
         System.Runtime.CompilerServices.SpecialName,
         Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class LockScope
            : System.IDisposable {
            public Zenbera.Shared.NetworkRenderInputs @this;

            void System.IDisposable.Dispose() {
                // One Exit call per disposal, matching one prior Enter on the same `syncRoot`.
                System.Threading.Monitor.Exit(this.@this.syncRoot);
            }
        }

    }
}
