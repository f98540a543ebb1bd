/*
 * Holds a set of Sticker nodes under StickerContainer and lets them be copied, counted, placed at
 * random, reordered and cleared. Mouse enter/exit signals keep IsHovered current, and _Input uses
 * it to toggle selection and raise Clicked. The signal hookups in _Ready run only outside the
 * editor, so hover, click and child-entry handling work only at runtime.
 */
using System;
using System.Linq;
using Godot;

[Tool]
public partial class StickerBook : Control
{
    [Export] public Control StickerContainer;
    [Export] public Control SelectedVisual;
    
    public StickerBook CreateCopy()
    {
        // Builds a fresh book from its scene and rebuilds each sticker from its id and effect
        // rather than duplicating the node.
        var sceneTres = GD.Load<PackedScene>("res://Core/StickerBook/StickerBook.tscn");
        var sceneTresSticker = GD.Load<PackedScene>("res://Core/Sticker/Sticker.tscn");
        var newBook = sceneTres.Instantiate<StickerBook>();
        
        foreach (Node child in StickerContainer.GetChildren())
        {
            if (child is Sticker originalSticker) 
            {
                // Actually duplicate the sticker node itself.
                var newSticker = sceneTresSticker.Instantiate<Sticker>();
                newSticker.Initialize(originalSticker.StickerId, originalSticker.StickerEffect);

                // The sticker is added before its layout is copied, and Position is assigned last
                // so it keeps the original's value after the anchor and size changes.
                newBook.StickerContainer.AddChild(newSticker);

                // Manually copy anchor and transform.
                newSticker.AnchorBottom = originalSticker.AnchorBottom;
                newSticker.AnchorTop = originalSticker.AnchorTop;
                newSticker.AnchorLeft = originalSticker.AnchorLeft;
                newSticker.AnchorRight = originalSticker.AnchorRight;
                newSticker.Size = originalSticker.Size;
                newSticker.Scale = originalSticker.Scale;
                newSticker.Rotation = originalSticker.Rotation;
                newSticker.Position = originalSticker.Position;
            }
        }
        
        return newBook;
    }

    public event Action<StickerBook> Clicked;
    public event Action<StickerBook> Selected;
    
    public bool IsHovered { get; private set; }
    public bool IsSelected { get; private set; }
    
    public override void _Ready()
    {
        if (Engine.IsEditorHint())
            return;

        StickerContainer.Connect("child_entered_tree", new Callable(this, nameof(OnChildEntered)));
        Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
        Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));
    }

    private void OnMouseEntered()
    {
        IsHovered = true;
    }

    private void OnMouseExited()
    {
        IsHovered = false;
    }
    
    /// <summary>
    /// Gates the toggle branch in _Input; false until SetSelectable(true) is called.
    /// </summary>
    private bool _isSelectable;
    
    public void SetSelectable(bool enabled)
    {
        _isSelectable = enabled;
    }
    
    public void SetSelected(bool selected)
    {
        // Selected fires only when becoming selected; deselecting raises nothing.
        IsSelected = selected;
        SelectedVisual.Visible = IsSelected;
        if (IsSelected)
            Selected?.Invoke(this);
    }
    
    public override void _Input(InputEvent @event)
    {
        if (_isSelectable && IsHovered)
        {
            // Toggles on left-button release over the book and marks the input handled.
            if (@event is InputEventMouseButton { Pressed: false } mouseEventSelect && mouseEventSelect.ButtonIndex == MouseButton.Left)
            {
                GetViewport()?.SetInputAsHandled();
                SetSelected(!IsSelected);
            }
        }
        
        // There is no early return, so a release that toggled selection still raises Clicked
        // below.
        if (IsHovered)
        {
            // On release of lmb
            if (@event is InputEventMouseButton { Pressed: false } mouseEvent && mouseEvent.ButtonIndex == MouseButton.Left)
            {
                Clicked?.Invoke(this);
            }
        }
    }

    
    
    public void Initialize()
    {
        // Turns on edit mode with hover and marks every current sticker as owned.
        SetEditMode(true, true);
        SetStickerOwnedState();
    }

    public int GetStickerCount()
    {
        // Counts only Sticker children, so other nodes in the container are ignored.
        return StickerContainer.GetChildren().Count(c => c is Sticker);
    }

    public System.Collections.Generic.IEnumerable<Sticker> GetStickers()
    {
        return StickerContainer.GetChildren().Where(c => c is Sticker).Cast<Sticker>();
    }

    public void AddSticker(string stickerId, Sticker.Effect stickerEffect)
    {   
        PackedScene stickerScene = GD.Load<PackedScene>("res://Core/Sticker/Sticker.tscn");
        Sticker instance = stickerScene.Instantiate<Sticker>();
        instance.Initialize(stickerId, stickerEffect);
        // Pass lets mouse events over the sticker texture still reach the controls behind it.
        instance.Texture.MouseFilter = MouseFilterEnum.Pass;
        instance.IsOwnedByPlayer = true;
        StickerContainer.AddChild(instance);
        
        float stickerContainerW = StickerContainer.GetParent<Control>().Size.X;
        float stickerContainerH = StickerContainer.GetParent<Control>().Size.Y;
        
        Vector2 stickerSize = instance.DesiredSize;
        // Both rects start at half the full size from the position and are then scaled by the
        // multiplier. This shrinks the collision area as tries grow.
        bool Overlaps(Vector2 pos, Vector2 size, Sticker b, float multiplier01)
        {
            var toUse = size;
            size *= multiplier01;
            var a = new Rect2(pos + toUse / 2, size);
            
            var bSize = b.DesiredSize;
            var bSize2 = bSize * multiplier01;
            var bVis = new Rect2(b.Position + bSize / 2, bSize2);
            return a.Intersects(bVis);
        }

        bool IsFarEnough(Vector2 p, float multiplier01)
        {
            foreach (Node c in StickerContainer.GetChildren())
            {
                // Skips non-stickers and the new sticker itself, so it never collides with itself.
                if (c is not Sticker s) continue;
                if (s == instance) continue;
                if (Overlaps(p, stickerSize, s, multiplier01)) return false;
            }
            return true;
        }

        int tries = 0;
        const int maxTries = 1000;

        Vector2 pos;

        Vector2 center = new Vector2(stickerContainerW, stickerContainerH) / 2f;

        do
        {
            // When the new sticker is the container's only child, IsFarEnough has nothing to test
            // and the loop stops on the first try. There tries is 0, so the multiplier is max(0.3,
            // 0) = 0.3. In a 400x300 parent, x = 200 + [-200,200]*0.3 - width/2, which keeps it
            // near the centre. With other children, the spread is 1.
            float?multiplier01 = instance.GetParent().GetChildCount() <=1 ? Mathf.Max(0.3f, 1 * (float)tries / maxTries) : 1;
            tries++;
            
            float x = center.X + (float)GD.RandRange(-center.X, center.X) * multiplier01.Value - stickerSize.X / 2;
            float y = center.Y + (float)GD.RandRange(-center.Y, center.Y) * multiplier01.Value - stickerSize.Y / 2;
            // Clamped against this book's own size, so the sticker is kept inside the book's
            // bounds.
            pos = new Vector2(
                Mathf.Clamp(x, 0, Mathf.Max(0, this.Size.X - stickerSize.X)),
                Mathf.Clamp(y, 0, Mathf.Max(0, this.Size.Y - stickerSize.Y)));
        } while (!IsFarEnough(pos, 1-(float)tries / maxTries) && tries < maxTries);

        instance.Position = pos;
    }
    
    public void ReorderStickersForVisibility()
    {
        foreach (var s in StickerContainer
                     .GetChildren()
                     .Where(n => n is Sticker)
                     .Cast<Sticker>()
                     .ToArray().OrderByDescending(s => s.Texture.Texture.GetWidth() * s.Texture.Texture.GetHeight()))
        {
            s.MoveToFront();
        }
    }

    private void OnChildEntered(Node child)
    {
        if (child is Sticker sticker)
        {
            // Every sticker entering the container is made owned, put in edit mode without hover
            // and taken out of duplicate mode.
            sticker.IsOwnedByPlayer = true;
            sticker.SetEditMode(true, false);
            sticker.SetDuplicateMode(false);
        }
    }

    public void SetEditMode(bool enabled, bool allowHover = true)
    {
        for (int i = 0; i < StickerContainer.GetChildCount(includeInternal: false); i++)
        {
            if (StickerContainer.GetChild(i, includeInternal: false) is not Sticker sticker)
                continue;
            sticker.SetEditMode(enabled, allowHover);
        }
    }

    public void SetStickerOwnedState()
    {
        for (int i = 0; i < StickerContainer.GetChildCount(includeInternal: false); i++)
        {
            if (StickerContainer.GetChild(i, includeInternal: false) is not Sticker sticker)
                continue;
            sticker.IsOwnedByPlayer = true;
        }
    }
    
    public void ClearAllStickers()
    {
        // Walks backwards so removing a child does not shift the indices still to be visited.
        for (int i = StickerContainer.GetChildCount(includeInternal: false) -1; i >=0 ; i--)
        {
            if (StickerContainer.GetChild(i, includeInternal: false) is not Sticker sticker)
                continue;
            // RemoveChild detaches the sticker at once, so GetStickerCount drops immediately.
            // QueueFree then frees the node later.
            StickerContainer.RemoveChild(sticker);
            sticker.QueueFree();
        }
    }
}
