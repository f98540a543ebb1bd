using Godot;

/// <summary>
/// A Node2D's parent, child index and transform, as taken by NodeExtensions.CreateNode2DData.
/// </summary>
public class Node2DData
{
	public Node Parent { get; set; }
	public int Index { get; set; }
	public StringName Name { get; set; }
	public string SceneFilePath { get; set; }
	public Vector2 Position { get; set; }
	public Vector2 Scale { get; set; }
	public float Rotation { get; set; }
}
