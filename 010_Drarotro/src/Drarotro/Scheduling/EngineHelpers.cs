/*
 * Finds one dependency cycle among a schedule's activities, if any, by a depth-first walk over
 * each activity's predecessor links that uses an explicit stack instead of recursion. Each
 * activity carries a three-case VisitState: not visited, in progress (on the current path) or
 * finished. Reaching a predecessor that is still in progress means the path loops back on itself.
 * The activities on that loop travel out of the nested loops inside a thrown CycleDetectedExn,
 * which DetectCycle catches itself and returns as a value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Drarotro.Cs;
using UtilFs.Collections;
namespace Drarotro.Scheduling
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class EngineHelpers
  {
    /// <summary>
    /// Carries the activities of a detected cycle in Data0. Equality and hashing look only at
    /// Data0, compared element by element through F# generic equality, so two instances holding
    /// equal arrays are equal whatever their message or stack trace.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.Exception)]
    public class CycleDetectedExn : Exception, IStructuralEquatable
    {
      internal Activity[] _data0;

      public CycleDetectedExn(Activity[] data0)
      {
        _data0 = data0;
      }

      public CycleDetectedExn() {}

      protected CycleDetectedExn(SerializationInfo info, StreamingContext context) :
        base(info, context) {}

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Activity[] Data0 => _data0;

      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          var hash = 0;

          // Since hash starts at 0 the shift term adds nothing, so the result is just the constant
          // plus the array's structural hash, wrapping on overflow.
          hash = 
            -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Activity[]>(comp, Data0) + ((hash << 6) + (hash >> 2));

          return hash;
        }

        return 0;
      }

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          // Anything that is not a CycleDetectedExn, including other exception types, compares
          // unequal.
          if (obj is Exception)
          {
            var obj2 = obj as Exception;
            return obj2 is EngineHelpers.CycleDetectedExn ? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Activity[]>(comp, Data0, (obj2 as EngineHelpers.CycleDetectedExn).Data0) : false;
          }

          return false;
        }

        return obj == null;
      }

      public bool Equals(Exception obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            return obj is EngineHelpers.CycleDetectedExn ? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Activity[]>(Data0, (obj as EngineHelpers.CycleDetectedExn).Data0) : false;
          }

          return false;
        }

        return obj == null;
      }

      public override bool Equals(object obj)
      {
        var obj2 = obj as Exception;
        return obj2 != null ? Equals(obj2) : false;
      }
    }

    /// <summary>
    /// A three-case union stored only as an integer tag: 0 is NotVisited, 1 is Visiting, 2 is
    /// Visited. Equality, hashing and ordering all use the tag alone, so the cases order NotVisited
    /// &lt; Visiting &lt; Visited.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public struct VisitState : IEquatable<VisitState>, IStructuralEquatable, IComparable<VisitState>,
                               IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _tag;

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static VisitState NotVisited
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get => new VisitState(0, false);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsNotVisited => Tag == 0;

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static VisitState Visiting
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get => new VisitState(1, (byte)0);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsVisiting => Tag == 1;

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static VisitState Visited
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        get => new VisitState(2, (sbyte)0);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsVisited => Tag == 2;

      /// <summary>
      /// The three constructors differ only in the type of their unused second parameter, which
      /// keeps their signatures distinct; only _tag is stored.
      /// </summary>
      [DebuggerNonUserCode]
      internal VisitState(int _tag, bool NotVisited)
      {
        this._tag = _tag;
      }

      [DebuggerNonUserCode]
      internal VisitState(int _tag, byte NotVisited)
      {
        this._tag = _tag;
      }

      [DebuggerNonUserCode]
      internal VisitState(int _tag, sbyte NotVisited)
      {
        this._tag = _tag;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag => _tag;

      [SpecialName, DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<VisitState, string>>(new
          PrintfFormat<FSharpFunc<VisitState, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators
          .PrintFormatToString<FSharpFunc<VisitState, string>>(new PrintfFormat<FSharpFunc<VisitState, string>, Unit,
            string, string, VisitState>("%+A")).Invoke(this);
      }

      public int CompareTo(VisitState obj)
      {
        // Returns the tag difference, not just its sign: Visited compared with NotVisited gives 2
        // - 0 = 2.
        return _tag != obj._tag ? _tag - obj._tag : 0;
      }

      public int CompareTo(object obj)
      {
        // A null or non-VisitState argument makes the unboxing cast throw instead of returning a
        // value.
        return CompareTo((VisitState)obj);
      }

      public int CompareTo(object obj, IComparer comp)
      {
        var other = ((VisitState)obj)._tag;
        return _tag != other ? _tag - other : 0;
      }

      public int GetHashCode(IEqualityComparer comp)
      {
        return _tag;
      }

      public override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (!(obj is VisitState)) return false;
        return _tag == ((VisitState)obj)._tag;
      }

      public bool Equals(VisitState obj)
      {
        return _tag == obj._tag;
      }

      public override bool Equals(object obj)
      {
        return !(obj is VisitState) ? false : Equals((VisitState)obj);
      }
    }

    [CompilationSourceName("detectCycle")]
    public static FSharpValueOption<Activity[]> DetectCycle(Schedule schedule)
    {
      // relationships uses the same indices as Activities; the entry for an activity lists the
      // relationships whose PredecessorIndex names the activities it depends on.
      var relationships = schedule.ActivityRelationships;
      var stack = new Stack<int>();
      var count = schedule.Activities.rawArrayUnsafe.Length;
      var states = new TypedIndexArray<VisitState>(ArrayModule.ZeroCreate<VisitState>(count));
      stack.Clear();
      ArrayModule.Fill(states.rawArrayUnsafe, 0, states.rawArrayUnsafe.Length, VisitState.NotVisited);
      try
      {
        // Seeding from every activity that is still unvisited reaches parts of the schedule that
        // are not linked to one another.
        for (var i = 0; i <= schedule.Activities.rawArrayUnsafe.Length - 1; i++)
        {
          var index = i;
          // Level-of-effort and WBS summary activities are never used as a seed, and the push
          // below also skips them, so the walk never enters them.
          if (states.rawArrayUnsafe[index].IsNotVisited &&
              schedule.Activities.rawArrayUnsafe[index].Type != ActivityType.LevelOfEffort &&
              schedule.Activities.rawArrayUnsafe[index].Type != ActivityType.WBSSummary)
          {
            stack.Push(index);
            while (stack.Count > 0)
            {
              // Peek rather than Pop: an activity stays on the stack beneath the predecessors it
              // pushed. On its first visit it is marked Visiting and all its predecessors are
              // pushed. When it surfaces again after they have finished, the branch below pops it
              // and marks it Visited.
              var current = stack.Peek();
              if (states.rawArrayUnsafe[current].IsNotVisited)
              {
                states.rawArrayUnsafe[current] = VisitState.Visiting;
                var currentRelationships = relationships.rawArrayUnsafe[current];
                var j = 0;
                while (j < currentRelationships.Length)
                {
                  var relationship = currentRelationships[j];
                  var predecessor = relationship.PredecessorIndex;
                  // A Visited predecessor is skipped because its own predecessors were already
                  // checked with no cycle found.
                  if (!states.rawArrayUnsafe[predecessor].IsNotVisited)
                  {
                    if (states.rawArrayUnsafe[predecessor].IsVisiting)
                    {
                      // Rebuilds the cycle by popping until the repeated predecessor is reached.
                      // Entries that are not Visiting are pending siblings, not part of the path,
                      // and are dropped. Example: A depends on B, B on C, C on A. Expanding C
                      // finds A Visiting, so the list starts [A]; popping then yields C, B and A,
                      // giving [A, C, B, A], with the repeated activity first and last.
                      var list = new List<Activity>();
                      list.Add(schedule.Activities.rawArrayUnsafe[relationship.PredecessorIndex]);
                      var flag = true;
                      while (stack.Count > 0 && flag)
                      {
                        predecessor = stack.Pop();
                        if (states.rawArrayUnsafe[predecessor].IsVisiting)
                        {
                          list.Add(schedule.Activities.rawArrayUnsafe[predecessor]);
                          states.rawArrayUnsafe[predecessor] = VisitState.Visited;
                        }

                        flag = predecessor != relationship.PredecessorIndex;
                      }

                      // Throwing leaves the for loop and both while loops at once; the catch below
                      // turns it into the return value.
                      throw new CycleDetectedExn(list.ToArray());
                    }
                  }
                  else if (schedule.Activities.rawArrayUnsafe[predecessor].Type !=
                           ActivityType.LevelOfEffort && schedule.Activities.rawArrayUnsafe[predecessor].Type !=
                           ActivityType.WBSSummary)
                  {
                    // An activity can be pushed more than once if several successors reach it
                    // before it is expanded. The extra copies are popped unexpanded by the Visited
                    // branch below.
                    stack.Push(relationship.PredecessorIndex);
                  }

                  j++;
                }
              }
              else
              {
                // A Visiting entry surfacing again means every predecessor pushed above it has
                // finished, so it is finished too.
                if (states.rawArrayUnsafe[current].IsVisiting)
                {
                  stack.Pop();
                  states.rawArrayUnsafe[current] = VisitState.Visited;
                }
                else
                {
                  if (states.rawArrayUnsafe[current].IsVisited)
                  {
                    stack.Pop();
                  }
                }
              }
            }
          }
        }

        // Every reachable activity finished with no loop back to an in-progress one, so there is
        // no cycle.
        return FSharpValueOption<Activity[]>.ValueNone;
      }
      catch (Exception ex)
      {
        CycleDetectedExn cycleException;
        // Only the cycle signal becomes a result. Any other exception, such as an out-of-range
        // PredecessorIndex failing on array access, is rethrown unchanged.
        if ((cycleException = (ex as CycleDetectedExn)) != null)
        {
          return FSharpValueOption<Activity[]>.NewValueSome(cycleException.Data0);
        }

        throw;
      }
    }
  }
}
