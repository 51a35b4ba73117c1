namespace Zenbera.Shared;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Rendering;

/// <summary>
/// One vertex of the network drawing. The fields are mutable; readers that keep a vertex take a
/// copy while the inputs are locked.
/// </summary>
[AllowNullLiteral]
public sealed class VertexData {
  public Point center;
  public VertexShape shape;
  /// <summary>
  /// Index of the vertex's colour set in the list that NetworkRenderInputs.CopyColorSetsTo gives.
  /// </summary>
  public int colorSetId;
  public string label;
  public bool showLabel;
  public VertexStyle style;
  public int weight;
  public bool isAdded;
}

/// <summary>
/// Where an edge is drawn: from center1 to center2, through midpoint when useMidpoint is set.
/// </summary>
public readonly record struct EdgeStaticData(Point center1, Point center2, Point midpoint, bool useMidpoint, bool isTreeEdge);

/// <summary>
/// An extra edge from the sink edge of node predNodeId, drawn by its own weight and dotted flag.
/// </summary>
public readonly record struct AuxEdgeData(int predNodeId, int weight, bool isDotted);

/// <summary>
/// Everything the network renderer draws. The static geometry is given at construction; the
/// per-edge visibility, weights and styles, the colour sets, the aux edges and the selection
/// change in place. Readers hold LockInputs while they read; a host changes them inside Submit.
/// </summary>
[AllowNullLiteral]
public sealed class NetworkRenderInputs {
  internal static NetworkRenderInputs empty;
  internal static int ba;

  internal object syncRoot = new object();
  internal FSharpEvent<EventHandler, EventArgs> submittedEvent = new FSharpEvent<EventHandler, EventArgs>();
  internal readonly Guid id;
  internal readonly Rect bounds;
  internal readonly Point origin;
  internal readonly List<int> colorSets = new List<int>();
  internal readonly List<AuxEdgeData> auxEdges = new List<AuxEdgeData>();

  public NetworkRenderInputs(Guid id, Rect bounds, VertexData[] vertexData, Point origin, EdgeStaticData[] edges, EdgeStaticData[] sinkEdges) {
    this.id = id;
    this.bounds = bounds;
    this.origin = origin;
    VertexData = vertexData;
    EdgeStaticData = edges;
    SinkEdges = sinkEdges;
    EdgeVisibility = new bool[edges.Length];
    EdgeWeights = new int[edges.Length];
    EdgeStyles = new EdgeStyle[edges.Length];
  }

  public VertexData[] VertexData { get; }
  public EdgeStaticData[] EdgeStaticData { get; }
  /// <summary>
  /// Indexed by node id.
  /// </summary>
  public EdgeStaticData[] SinkEdges { get; }
  public bool[] EdgeVisibility { get; }
  public int[] EdgeWeights { get; }
  public EdgeStyle[] EdgeStyles { get; }
  public IEnumerable<AuxEdgeData> AuxEdges => auxEdges;
  public FSharpValueOption<int> SelectedVertexId { get; set; }
  public FSharpValueOption<int> HighlightedVertexId { get; set; }

  /// <summary>
  /// Holds the inputs' lock until the returned scope is disposed, on the same thread.
  /// </summary>
  public IDisposable LockInputs() {
    Monitor.Enter(syncRoot);
    return new ViewModelComparers.LockScope { @this = this };
  }

  /// <summary>
  /// Holds the inputs' lock until the returned scope is disposed, on the same thread; disposing
  /// releases it and then raises Submitted.
  /// </summary>
  public IDisposable Submit() {
    Monitor.Enter(syncRoot);
    return new ViewModelComparers.SubmitScope { @this = this };
  }

  /// <summary>
  /// Raised when a scope from Submit is disposed, after the lock is released.
  /// </summary>
  public event EventHandler Submitted {
    add => submittedEvent.Publish.AddHandler(value);
    remove => submittedEvent.Publish.RemoveHandler(value);
  }

  public void CopyColorSetsTo(List<int> target) => target.AddRange(colorSets);

  public void SetColorSets(IEnumerable<int> values) {
    colorSets.Clear();
    colorSets.AddRange(values);
  }

  public void SetAuxEdges(IEnumerable<AuxEdgeData> values) {
    auxEdges.Clear();
    auxEdges.AddRange(values);
  }
}
