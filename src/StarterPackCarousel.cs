/*
 * Builds one icon per starter pack into a container and tracks which pack is selected. Initialize
 * resets the selection to index 0 and wires pressed events only for unlocked icons. SelectLeft,
 * SelectRight and Select all go through OnPackSelected, which ignores repeats and locked packs
 * before it updates SelectedPackIndex and raises SelectedPack. _Process enlarges the selected
 * visible icon every frame.
 */
using Godot;
using System;
using System.Linq;

[Tool]
public partial class StarterPackCarousel : Control
{
    [Export]
    private Control _iconContainer;

    public event Action<StarterPackData> SelectedPack;

    public int SelectedPackIndex { get; private set; }

    public int PackCount { get; private set; }

    public void Initialize(StarterPackData[] starterPacks)
    {
        SelectedPackIndex = 0;
        // PackCount counts only unlocked packs, and it bounds the index range that SelectLeft and
        // SelectRight use.
        PackCount = starterPacks.Count(p => p.IsUnlocked());

        for (int i = 0; i < starterPacks.Length; i++)
        {
            StarterPackData iconData = starterPacks[i];

            var scene = GD.Load<PackedScene>(iconData.IconScene);
            var starterPackIcon = scene.Instantiate<StarterPackIcon>();
            starterPackIcon.Initialize(i, iconData);

            if (!starterPackIcon.IsLocked)
                starterPackIcon.Pressed += t => OnPackSelected(t.Item1, t.Item2);

            _iconContainer.AddChild(starterPackIcon);
        }
    }

    public override void _Process(double delta)
    {
        foreach (var child in _iconContainer.GetChildren())
        {
            if (child is StarterPackIcon packIcon and { Visible: true })
            {
                // The selected icon is drawn at 1.2 times its size, and every other visible icon
                // at normal size.
                packIcon.Scale = SelectedPackIndex == packIcon.PackIndex
                    ? Vector2.One * 1.2f
                    : Vector2.One;
            }
        }
    }

    public void SelectRight()
    {
        // For example, with index 2 and PackCount 3, Clamp(3, 0, 2) keeps index 2, and the repeat
        // check in OnPackSelected then returns without raising the event.
        int newIndex = Mathf.Clamp(SelectedPackIndex + 1, 0, PackCount - 1);
        Select(newIndex);
    }

    public void SelectLeft()
    {
        int newIndex = Mathf.Clamp(SelectedPackIndex - 1, 0, PackCount - 1);
        Select(newIndex);
    }

    public void Select(int packIndex)
    {
        foreach (var child in _iconContainer.GetChildren())
        {
            if (child is StarterPackIcon packIcon and { Visible: true })
            {
                if (packIcon.PackIndex == packIndex)
                {
                    if (!packIcon.IsLocked)
                        OnPackSelected(packIcon.PackIndex, packIcon.PackData);
                    return;
                }
            }
        }
    }

    private void OnPackSelected(int packIndex, StarterPackData data)
    {
        if (SelectedPackIndex == packIndex)
            return;

        if (data.IsLocked())
            return;

        SelectedPackIndex = packIndex;
        SelectedPack?.Invoke(data);
    }
}
