/*
 * Holds one shared empty ImpulseData value, built once when the type initializes, plus an integer
 * state field.
 */
using Microsoft.FSharp.Core;
using System.Collections.Generic;
using UtilFs.Collections;

namespace Zenbera.StartupCode
{
    static class SchedulingEngine
    {
        /// <summary>
        /// The three int fields start at int.MaxValue, and every reader gets this same dictionary
        /// and set instance.
        /// </summary>
        internal static readonly Zenbera.SchedulingEngine.ImpulseData EmptyImpulseData = new Zenbera.SchedulingEngine.ImpulseData(int.MaxValue, int.MaxValue, int.MaxValue, new Dictionary<int, int>(), TypedIndexArray<bool>.Empty,
                TypedIndexArray<bool>.Empty, TypedIndexArray<bool>.Empty, TypedIndexArray<bool>.Empty, new HashSet<int>(), TypedIndexArray<bool>.Empty);
        internal static int InitState;
    }
}
