/*
 * Static helpers for reading optional fields from split rows and for walking the Godot node tree.
 * The tree helpers recurse through parents or children: one multiplies Control scales, one builds
 * a path string, and one counts nodes depth-first to find a node's position.
 */
using Godot;

public static class Extensions
{
    /// <summary>
    /// Returns false both past the end of the row (value null) and for a blank field (value still
    /// holds the blank text).
    /// </summary>
    public static bool TryGetValue(this string[] line, int index, out string value)
    {
        if (line.Length <= index)
        {
            value = null;
            return false;
        }

        value = line[index];
        return !string.IsNullOrEmpty(value) && !string.IsNullOrWhiteSpace(value);
    }
    
    /// <summary>
    /// Multiplies scales up the chain while parents are Controls and stops at the first non-Control
    /// parent. For example, own scale (2,2) under a parent of (0.5,1) gives (1,2).
    /// </summary>
    public static Vector2 GetGlobalScale(this Control control)
    {
        var parentScale = control.Scale;
        var parent = control.GetParent() as Control;
        if (parent == null)
        {
            return parentScale;
        }
        
        var globalParentScale = GetGlobalScale(parent);
        return new Vector2(parentScale.X * globalParentScale.X, parentScale.Y * globalParentScale.Y);
    }

    /// <summary>
    /// Builds the path from the top ancestor down, e.g. "root -&gt; Main -&gt; Button".
    /// </summary>
    public static string GetHierarchy(this Node n)
    {
        var result = string.Empty;
        if (n.GetParent() != null)
        {
            result += GetHierarchy(n.GetParent()) + " -> ";
        }
        
        result += n.Name;
        return result;
    }

    /// <summary>
    /// Gives a 1-based depth-first pre-order position: root is 1, its first child 2, and every node
    /// in earlier sibling subtrees counts too. It returns -1 and logs an error if target is not
    /// under root.
    /// </summary>
    public static int GetNodeHierarchyIndex(this Node target, Node root)
    {
        var index = 0;
        if (MarchNodeHierarchyForIndex(root, target, ref index))
        {
            return index;
        }
        GD.PrintErr($"No node {target.Name} found in hierarchy.");
        return -1;
    }

    /// <summary>
    /// The counter is bumped before the match test, so the found node's own visit is included in
    /// the index.
    /// </summary>
    private static bool MarchNodeHierarchyForIndex(Node current, Node target, ref int index)
    {
        index += 1;
        if (target == current)
        {
            return true;
        }
        
        foreach (var child in current.GetChildren())
        {
            if (MarchNodeHierarchyForIndex(child, target, ref index))
            {
                return true;
            }
        }
        return false;
    }
}
