/*
 * Holds a read-only snapshot of one vertex: its centre, shape, colour set id, label, style, weight
 * and added flag. It can be filled from separate values or from a VertexData.
 */
using System.Windows;

namespace Zenbera.Views;

using Zenbera.Shared;

/// <summary>
/// Utility to the local graph canvas for efficiency when processing incremental updates from unstable graph services
/// </summary>
internal struct StableVertexData
{
    public StableVertexData(Point center, VertexShape shape, int colorSetId, string label, VertexStyle style, int weight, bool isAdded)
    {
        this.center = center;
        this.shape = shape;
        this.colorSetId = colorSetId;
        this.label = label;
        this.style = style;
        this.weight = weight;
        this.isAdded = isAdded;
    }

    /// <summary>
    /// Reads each VertexData field once, so later reassignment of that VertexData's fields does not
    /// change this snapshot.
    /// </summary>
    public StableVertexData(VertexData data) {
        this.center = data.center;
        this.shape = data.shape;
        this.colorSetId = data.colorSetId;
        this.label = data.label;
        this.style = data.style;
        this.weight = data.weight;
        this.isAdded = data.isAdded;
    }

    public readonly Point center;
    public readonly VertexShape shape;
    public readonly int colorSetId;
    public readonly string label;
    public readonly VertexStyle style;
    public readonly int weight;
    public readonly bool isAdded;
}
