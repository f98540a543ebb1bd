using Godot;
using System;

/// <summary>
/// A starter pack's icon in the carousel; its scene is the pack's IconScene.
/// </summary>
public partial class StarterPackIcon : Control
{
    [Export]
    private Control _lockedRoot;

    public event Action<(int, StarterPackData)> Pressed;

    public int PackIndex { get; private set; }

    public StarterPackData PackData { get; private set; }

    public bool IsLocked { get; private set; }

    public void Initialize(int packIndex, StarterPackData packData)
    {
        PackIndex = packIndex;
        PackData = packData;
        // Read once here; call Initialize again to refresh the lock.
        IsLocked = packData.IsLocked();
        _lockedRoot.Visible = IsLocked;
    }

    public override void _GuiInput(InputEvent @event)
    {
        // Raised for locked packs too; listeners must check IsLocked.
        if (@event is InputEventMouseButton { Pressed: false, ButtonIndex: MouseButton.Left })
        {
            Pressed?.Invoke((PackIndex, PackData));
        }
    }
}
