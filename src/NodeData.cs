using Godot;

/// <summary>
/// A Control's parent, child index, anchors and transform, as taken by NodeExtensions.CreateNodeData.
/// </summary>
public class NodeData
{
	public Node Parent { get; set; }
	public int Index { get; set; }
	public StringName Name { get; set; }
	public string SceneFilePath { get; set; }
	public Vector2 Position { get; set; }
	public Vector2 Scale { get; set; }
	public Vector2 Size { get; set; }
	public float Rotation { get; set; }
	public int AnchorPreset { get; set; }
	public float AnchorLeft { get; set; }
	public float AnchorTop { get; set; }
	public float AnchorRight { get; set; }
	public float AnchorBottom { get; set; }
}
