/*
 * Renders a hierarchy of WbsNode records as an indented text tree. buildTree runs first, indexing
 * each node's short code and name by id and grouping child ids under their parent id.
 * writeTreeNode then recurses from one node id through those maps, appending one line per node to
 * the shared StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using UtilFs.Collections;

namespace Drarotro;

public static class Debugging
{
    internal static Tuple<Dictionary<int, FSharpList<int>>, Dictionary<int, Tuple<string, string>>> buildTree(TypedIndexArray<WbsNode> nodes)
    {
        var parentToChildren = new Dictionary<int, FSharpList<int>>();
        var idToName = new Dictionary<int, Tuple<string, string>>();
        
        SeqModule.Fold<WbsNode, Unit>(
            FuncConvert.FromFunc<Unit, WbsNode, Unit>((dummy, node) =>
            {
                // Every node gets a name entry, roots included; a repeated id overwrites the
                // earlier entry.
                idToName[node.Id] = new(node.ShortCode, node.Name);

                FSharpValueOption<int> optPar = node.ParentNodeId;
                if (optPar.IsNone)
                {
                    // This is a root, nothing to do
                    return null;
                }
                
                var par = optPar.Item;
                if (parentToChildren.ContainsKey(par))
                {
                    // Prepending leaves each child list in reverse input order, which
                    // writeTreeNode reverses back.
                    parentToChildren[par] = FSharpList<int>.Cons(node.Id, parentToChildren[par]);
                    return null;
                }
                
                parentToChildren[par] = FSharpList<int>.Cons(node.Id, FSharpList<int>.Empty);
                return null;
            }),
            null,
            nodes);

        return Tuple.Create(parentToChildren, idToName);
    }
    
    
    
    internal static void writeTreeNode(Dictionary<int, FSharpList<int>> parentToChildren, Dictionary<int, Tuple<string, string>> idToName,
        StringBuilder sb, int nodeId, string currentPath, string prefix, bool isLast, bool isRoot)
    {
        var tup = idToName[nodeId];
        var myShortCode = tup.Item1;
        var fullName = tup.Item2;
        
        // An empty path marks the first segment: root "A" gives "A", and its child "B" then gives
        // "A.B".
        var nextPath = string.Equals(currentPath, "") ? myShortCode : $"{currentPath}.{myShortCode}";
        
        var line = isRoot ? "" : isLast ? "└── " : "├── ";

        sb
            .Append(prefix)
            .Append(line)
            .Append(nextPath)
            .Append(": ")
            .Append(fullName)
            .Append("\n");
        
        if (parentToChildren.ContainsKey(nodeId))
        {
            var children = ListModule.Reverse(parentToChildren[nodeId]);

            // The root's children start at column zero; deeper down, a last child's subtree is
            // padded with blanks because no sibling line continues below it.
            var nextPrefix = isRoot ? "" : prefix + (isLast ? "    " : "│   ");
            
            for (int child_idx = 0; child_idx < children.Length; child_idx++)
            {
                // Only the final child gets the "└── " connector.
                writeTreeNode(parentToChildren, idToName, sb, children[child_idx], nextPath, nextPrefix, child_idx == children.Length - 1, false);
            }
        }
    }
}
