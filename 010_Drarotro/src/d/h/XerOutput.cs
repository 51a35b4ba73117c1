/*
 * Holds process-wide static values: the CR LF byte pair and a counter.
 */
using System.Buffers; 
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

#nullable disable
namespace d.h
{
internal static class XerOutput
{
    internal static readonly byte[] NewLineBytes = { 13, 10 };
    /// <summary>
    /// Any code in the assembly can change it.
    /// </summary>
    internal static int Counter = 0;
}
}
