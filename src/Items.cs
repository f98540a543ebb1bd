/*
 * Godot control holding a row of Item icons: it creates them from ids, lays them out from the left
 * or right edge of Container, and enables them through a callback supplied at Initialize, in
 * separate passes for IActivateItemEarly items and the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

[Tool]
public partial class Items : Control
{
    public enum Alignment
    {
        Left,
        Right
    }

    [Export]
    public Control Container;

    [Export]
    private float SeparationX = 35f;

    [Export]
    private Alignment _alignment;

    private Func<Item, IEnumerator> _enable;

    public IEnumerable<Item> AllItems => Container.GetChildren().Cast<Item>();

    public void Initialize(IEnumerable<string> itemIds, Func<Item, IEnumerator> enable)
    {
        _enable = enable;
        // Clearing first makes Initialize replace the row instead of appending to it.
        ClearAll();
        foreach (var itemId in itemIds)
        {
            AddItemInternal(itemId);
        }

        UpdateContainer();
    }

    public Item AddItem(string itemId)
    {
        var itemInstance = AddItemInternal(itemId);
        UpdateContainer();
        return itemInstance;
    }

    private Item AddItemInternal(string itemId)
    {
        var itemIconInstance = GameDb.ItemsRepository.CreateIcon(itemId);
        // Stop lets each icon receive mouse events, which drive its hover signals and tooltip.
        itemIconInstance.MouseFilter = MouseFilterEnum.Stop;
        Container.AddChild(itemIconInstance);

        return itemIconInstance;
    }
    public IEnumerator EnableItems()
    {
        foreach (var item in Container.GetChildren().Cast<Item>())
        {
            if (!(item.ItemResource is IActivateItemEarly))
            {
                // With no callback set, null is yielded for each item.
                yield return _enable?.Invoke(item);
            }
        }
    }

    public IEnumerator EarlyEnableItems()
    {
        foreach (var item in Container.GetChildren().Cast<Item>())
        {
            if (item.ItemResource is IActivateItemEarly)
            {
                yield return _enable?.Invoke(item);
            }
        }
    }

    public override void _Process(double delta)
    {
        // Only in the editor is the row re-laid out every frame, so inspector edits show at once;
        // at runtime nothing happens here.
        if (Engine.IsEditorHint())
        {
            UpdateContainer();
            return;
        }
    }
    private void UpdateContainer()
    {
        if (Container.GetChildCount() <= 0)
        {
            return;
        }

        var firstChild = Container.GetChild<Control>(0);

        // Right alignment starts at the container's right edge minus the first child's width and
        // steps leftward.
        var x = _alignment == Alignment.Left ? 0 : Container.Size.X - firstChild.Size.X;

        for (int i = 0; i < Container.GetChildCount(); i++)
        {
            var item = Container.GetChild<Item>(i);

            var minumumSize = item.CustomMinimumSize;

            item.Position = new Vector2(x, 0);

            // Example: width 50, separation 35: left gives 0, 85, 170; right in a 400-wide
            // container gives 350, 265, 180.
            x += _alignment == Alignment.Left ? minumumSize.X + SeparationX : -minumumSize.X - SeparationX;
        }
    }

    private void ClearAll()
    {
        // Walking backward keeps indexes valid during removal; RemoveChild detaches at once, while
        // QueueFree deletes later.
        for (int i = Container.GetChildCount() - 1; i >= 0; --i)
        {
            var child = Container.GetChild(i);
            Container.RemoveChild(child);
            child.QueueFree();
        }
    }
}
