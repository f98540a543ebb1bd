/*
 * A control whose only content is an editor-assigned CardCollection reference.
 */
using Godot;

public partial class Portrait : Control
{
    [Export] public CardCollection CardCollection;
}
