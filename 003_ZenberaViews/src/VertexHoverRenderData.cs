/*
 * Holds what is needed to draw a hover overlay for one vertex: the vertex and its glow, its
 * predecessor and successor vertices and edges each paired with a style, a transform, and
 * selection and highlight state.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Zenbera.Shared;

namespace Zenbera.Views;

public class VertexHoverRenderData
{
    public ActivityViewModel ActivityViewModel { get; set; }
    public ActivityChainViewModel ActivityChainViewModel { get; set; }
    public Matrix Transform { get; set; }
    public VertexData HoverVertex { get; set; }

    public OverlayNodeGlowStyle HoverVertexGlowStyle { get; set; }

    /// <summary>
    /// These lists start empty and cannot be replaced, so callers add items to the existing
    /// instances.
    /// </summary>
    public List<(VertexData v, OverlayNodeGlowStyle glow)> PredecessorVertices { get; } = new();
    public List<(VertexData v, OverlayNodeGlowStyle glow)> SuccessorVertices { get; } = new();
    public List<(EdgeStaticData e, OverlayEdgeStyle style)> PredecessorEdges { get; } = new();
    public List<(EdgeStaticData e, OverlayEdgeStyle style)> SuccessorEdges { get; } = new();
    public List<int> ColorIndex { get; } = new();
    public double MaxRelatedVertexDistanceSquared { get; set; }
    public int? SelectedVertexId { get; set; }
    public int? HighlightedVertexId { get; set; }
    public bool IsSelected { get; set; }
    public bool IsHighlighted { get; set; }
}
