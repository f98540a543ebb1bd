/*
 * Snapshots a node's transform, parent, sibling index, name and scene path into Node2DData or
 * NodeData, and later restores them. The Set methods reparent the node, or add it to the saved
 * parent if it has none. They then write the saved values and move it back to its saved index. The
 * WithoutParenting variant only writes the properties.
 */
using Godot;
using System.Text.Json.Serialization;

public static class NodeExtensions
{
	public static Node2DData CreateNode2DData<T>(this T node) where T : Node2D
	{
		return new Node2DData
		{
			Position = node.Position,
			Scale = node.Scale,
			Rotation = node.Rotation,
			Parent = node.GetParent(),
			Index = node.GetIndex(),
			Name = node.Name,
			SceneFilePath = node.SceneFilePath
		};
	}

	public static void SetNode2DData<T>(this T node, Node2DData data) where T : Node2D
	{
		// Reparent with true keeps the global transform, but the saved local values written below
		// overwrite it.
		if (node.GetParent() is not null)
			node.Reparent(data.Parent, true);
		else data.Parent.AddChild(node);
		node.Position = data.Position;
		node.Name = data.Name;
		node.SceneFilePath = data.SceneFilePath;
		node.Scale = data.Scale;
		node.Rotation = data.Rotation;
		// MoveChild runs last because reparenting or AddChild appends the node as the last child.
		data.Parent.MoveChild(node, data.Index);
	}

	public static NodeData CreateNodeData<T>(this T node) where T : Control
	{
		return new NodeData
		{
			Position = node.Position,
			AnchorPreset = node.AnchorsPreset,
			AnchorBottom = node.AnchorBottom,
			AnchorTop = node.AnchorTop,
			AnchorLeft = node.AnchorLeft,
			AnchorRight = node.AnchorRight,
			Size = node.Size,
			Scale = node.Scale,
			Rotation = node.Rotation,
			Parent = node.GetParent(),
			Index = node.GetIndex(),
			Name = node.Name,
			SceneFilePath = node.SceneFilePath
		};
	}

	public static void SetNodeData<T>(this T node, NodeData data, bool useZeroAnchors = false) where T : Control
	{
		if (node.GetParent() is not null)
			node.Reparent(data.Parent, true);
		else data.Parent.AddChild(node);
		// The preset is written first so that the anchors and position set after it win. With
		// useZeroAnchors set, all four anchors become 0 instead of the saved values.
		node.AnchorsPreset = data.AnchorPreset;
		node.AnchorBottom = useZeroAnchors ? 0 : data.AnchorBottom;
		node.AnchorTop = useZeroAnchors ? 0 : data.AnchorTop;
		node.AnchorLeft = useZeroAnchors ? 0 : data.AnchorLeft;
		node.AnchorRight = useZeroAnchors ? 0 : data.AnchorRight;
		node.Position = data.Position;
		node.Name = data.Name;
		node.SceneFilePath = data.SceneFilePath;
		node.Size = data.Size;
		node.Scale = data.Scale;
		node.Rotation = data.Rotation;
		data.Parent.MoveChild(node, data.Index);
	}
	public static void SetNodeDataWithoutParenting<T>(this T node, NodeData data, bool useZeroAnchors = false) where T : Control
	{
		node.AnchorsPreset = data.AnchorPreset;
		node.AnchorBottom = useZeroAnchors ? 0 : data.AnchorBottom;
		node.AnchorTop = useZeroAnchors ? 0 : data.AnchorTop;
		node.AnchorLeft = useZeroAnchors ? 0 : data.AnchorLeft;
		node.AnchorRight = useZeroAnchors ? 0 : data.AnchorRight;
		node.Position = data.Position;
		node.Name = data.Name;
		node.SceneFilePath = data.SceneFilePath;
		node.Size = data.Size;
		node.Scale = data.Scale;
		node.Rotation = data.Rotation;
	}

}
