using Godot;

public partial class StickerDropArea : Control 
{
    
}
