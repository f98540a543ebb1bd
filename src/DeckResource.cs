/*
 * Deck stored as an asset: an array of card scenes editable in the Godot inspector.
 */
using Godot;

public partial class DeckResource : Resource
{
	[Export] public PackedScene[] Cards { get; set; }
	
}
