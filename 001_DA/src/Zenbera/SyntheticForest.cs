/*
 * Walks trees of SyntheticEventNode, where a node counts as a leaf when its afl is a Leaf case,
 * and otherwise its children are the entries of afn in order. getFirstLeaf and getLastLeaf descend
 * along one edge of a tree, traverse and traverseLeaves enumerate it lazily, and the forest
 * versions chain those walks over many roots through F# Seq.collect. The nested FSharpFunc classes
 * wrap the static methods so F# library functions can call them.
 */
using System;
using System.Collections.Generic;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Zenbera
{
    public static partial class SyntheticForest
    {
        /* getFirstLeaf : SyntheticEventNode -> struct (SyntheticEvent * SyntheticEventNode) */
        public static ValueTuple<SyntheticEvent, SyntheticEventNode> getFirstLeaf(SyntheticEventNode node)
        {
            // Descends iteratively through the first child until a Leaf is reached, so deep trees
            // use no stack; this assumes every non-leaf node has at least one entry in afn,
            // otherwise afn[0] throws.
            while (true)
            {
                var matchValue = node.afl;
                if (matchValue.IsLeaf)
                {
                    // Returns the leaf's event together with the node holding it, so callers keep
                    // both.
                    return new ValueTuple<SyntheticEvent, SyntheticEventNode>(((SyntheticEventNodeType.Leaf)matchValue).item, node);
                }
                else
                {
                    node = node.afn[0];
                }
            }
        }

        /* getLastLeaf : SyntheticEventNode -> struct (SyntheticEvent * SyntheticEventNode) */
        public static ValueTuple<SyntheticEvent, SyntheticEventNode> getLastLeaf(SyntheticEventNode node)
        {
            while (true)
            {
                var matchValue = node.afl;
                if (matchValue.IsLeaf)
                {
                    return new ValueTuple<SyntheticEvent, SyntheticEventNode>(((SyntheticEventNodeType.Leaf)matchValue).item, node);
                }
                else
                {
                    // Takes the final child, e.g. with three children the index is 3 - 1 = 2,
                    // giving the rightmost leaf.
                    node = node.afn[node.afn.Length - 1];
                }
            }
        }

        /* traverse : SyntheticEventNode -> seq<SyntheticEventNode> */
        public static IEnumerable<SyntheticEventNode> traverse(SyntheticEventNode node)
        {
            // Pre-order: each node is yielded before its descendants, e.g. root R with leaf A and
            // inner B over leaf C yields R, A, B, C.
            if (node.afl.IsLeaf)
            {
                yield return node;
            }
            else
            {
                yield return node;
                foreach (var child in node.afn)
                {
                    // Each level adds a nested iterator, so fetching a deep node passes through
                    // one MoveNext per ancestor.
                    foreach (var descendant in traverse(child))
                    {
                        yield return descendant;
                    }
                }
            }
            yield break;
        }




        /* traverseLeaves : SyntheticEventNode -> seq<struct (SyntheticEvent * SyntheticEventNode)> */
        public static IEnumerable<ValueTuple<SyntheticEvent, SyntheticEventNode>> traverseLeaves(SyntheticEventNode node)
        {
            // Yields only leaves, left to right, each paired with its event, and skips every inner
            // node.
            var matchValue = node.afl;
            if (matchValue.IsLeaf)
            {
                var eventNode = ((SyntheticEventNodeType.Leaf)matchValue).item;
                yield return new ValueTuple<SyntheticEvent, SyntheticEventNode>(eventNode, node);
            }
            else
            {
                foreach (var child in node.afn)
                {
                    foreach (var leaf in traverseLeaves(child))
                    {
                        yield return leaf;
                    }
                }
            }
            yield break;
        }

        /* traverseForest : seq<SyntheticEventNode> -> seq<SyntheticEventNode> */
        public static IEnumerable<SyntheticEventNode> traverseForest(IEnumerable<SyntheticEventNode> forest)
        {
            var mapping = new SyntheticForest.TraverseFunc();
            // Seq.collect applies traverse to each root and joins the results lazily in forest
            // order; nothing is walked until the sequence is enumerated.
            return SeqModule.Collect<SyntheticEventNode, IEnumerable<SyntheticEventNode>, SyntheticEventNode>(mapping, forest);
        }

        /* traverseLeavesInForest : seq<SyntheticEventNode> -> seq<struct (SyntheticEvent * SyntheticEventNode)> */
        public static IEnumerable<ValueTuple<SyntheticEvent, SyntheticEventNode>> traverseLeavesInForest(IEnumerable<SyntheticEventNode> forest)
        {
            var mapping = new SyntheticForest.TraverseLeavesFunc();
            return SeqModule.Collect<SyntheticEventNode, IEnumerable<ValueTuple<SyntheticEvent, SyntheticEventNode>>, ValueTuple<SyntheticEvent, SyntheticEventNode>>(mapping, forest);
        }

        [Serializable]
        internal sealed class GroupNodeCounter : FSharpFunc<SyntheticEventNode, Int32>
        {

            /// <summary>
            /// Passes the node straight to countNumGroupNodes and returns its count, letting F#
            /// sequence functions call it as a function value.
            /// </summary>
            public override int Invoke(SyntheticEventNode node) => countNumGroupNodes(node);
        }

        [Serializable]
        internal sealed class TraverseFunc : FSharpFunc<SyntheticEventNode, IEnumerable<SyntheticEventNode>>
        {
            /// <summary>
            /// Adapts traverse to FSharpFunc, the function type Seq.collect in traverseForest
            /// accepts.
            /// </summary>
            public override IEnumerable<SyntheticEventNode> Invoke(SyntheticEventNode node)
            {
                return SyntheticForest.traverse(node);
            }
        }

        [Serializable]
        internal sealed class TraverseLeavesFunc : FSharpFunc<SyntheticEventNode, IEnumerable<ValueTuple<SyntheticEvent, SyntheticEventNode>>>
        {
            /// <summary>
            /// Adapts traverseLeaves for Seq.collect in traverseLeavesInForest.
            /// </summary>
            public override IEnumerable<ValueTuple<SyntheticEvent, SyntheticEventNode>> Invoke(SyntheticEventNode node) => SyntheticForest.traverseLeaves(node);

        }
        [Serializable]
        internal sealed class GroupNodeCounterAlt : FSharpFunc<SyntheticEventNode, Int32>
        {

            /// <summary>
            /// Like GroupNodeCounter, delegates directly to countNumGroupNodes.
            /// </summary>
            public override int Invoke(SyntheticEventNode node) => countNumGroupNodes(node);
        }
    }
}
