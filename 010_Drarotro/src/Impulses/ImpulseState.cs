/*
 * Holds shared static state: one impulse value with every time at int.MaxValue and empty
 * collections, a set of activity ids, and a mutable counter.
 */
using UtilFs.Collections;
namespace Impulses {
internal static class ImpulseState {
  internal static readonly Drarotro.Scheduling.Engine.ImpulseData NoImpulse;
  internal static readonly System.Collections.Generic.HashSet<int> ActivityIdSet;
  internal static int ImpulseCount;
  static ImpulseState() {
  // This single instance is shared, so its dictionary, set and list are mutable and seen by every
  // reader of NoImpulse.
  NoImpulse=new( TEarly:int.MaxValue,TLate:int.MaxValue
		,TOrig:int.MaxValue
		,new System.Collections.Generic.Dictionary<int,int>()
		,TypedIndexArray<bool>.Empty
		,TypedIndexArray<bool>.Empty
		,TypedIndexArray<Drarotro.Scheduling.Engine.ActShiftingStatus>.Empty
		,new System.Collections.Generic.HashSet<int>()
		,new System.Collections.Generic.List<Drarotro.Scheduling.StableOnFinishMinuteSwitchback>()
		);
  ActivityIdSet=new();
  }
}
}
