/*
 * Shows an offered item beside the run's current items and reports the player's choice through
 * EventCompleted. Initialize must run first: it stores the offered id, rebuilds the current-item
 * icons and attaches a click proxy to each icon. Clicking a current item may remove it from
 * RunInfo.SelectedItemIds by position and reports a swap; clicking the offered item or skip
 * reports false with empty ids.
 */
using Godot;
using System;

public partial class ItemPopUp : Control
{
	[Export]
	public Control NewItemContainer;
	[Export]
	public Control CurrentItemsContainer;
	[Export]

	public BaseButton SkipButton;

	private string _newItemId;

	private bool _autoRemoveOwnedItem;

	/// <summary>
	/// Arguments are whether a swap happened, the replaced item's id and the offered item's id;
	/// both ids are empty when the flag is false.
	/// </summary>
	public event Action<bool, string, string> EventCompleted;

	public void Initialize(string newItemId, bool autoRemoveOwnedItem = true)
	{
		if(SkipButton != null)
            SkipButton.Pressed += OnSkip;

        _autoRemoveOwnedItem = autoRemoveOwnedItem;
		_newItemId = newItemId;
		UpdateItems();
		var newItem = GameDb.ItemsRepository.CreateIcon(newItemId);
		NewItemContainer.AddChild(newItem);

		// The proxy becomes a child of the icon, so it is freed with it, and it reacts only to
		// left-button presses.
		var proxy = new RewardScreen.ProxyAction(@event =>
			{
				if (@event is InputEventMouseButton emb && emb.Pressed && emb.ButtonIndex == MouseButton.Left)
				{
					OnSelectedNew(newItem);
				}
			}, newItem);
		    newItem.Connect(Item.SignalName.GuiInput, new Callable(proxy, RewardScreen.ProxyAction.MethodName.Invoke));
		    newItem.MouseFilter = MouseFilterEnum.Stop;
		    newItem.AddChild(proxy);
    }

	private void OnSkip()
	{
		EventCompleted?.Invoke(false, string.Empty, string.Empty);
	}

	private void OnSelectedNew(Item item)
	{
		EventCompleted?.Invoke(false, string.Empty, string.Empty);
	}

	private void OnSelectedOld(Item item, int index)
	{
		if (_autoRemoveOwnedItem)
		{
			// index is the icon's position when UpdateItems built the icons, so it matches
			// SelectedItemIds only while that list is unchanged.
			RunInfo.SelectedItemIds.RemoveAt(index);
			GetTree().Root.PropagateNotification(UtuNotifications.ItemsChanged);
		}
		EventCompleted?.Invoke(true, item.ItemId, _newItemId);
	}

	private void UpdateItems()
	{
		// Walks backwards so removing a child does not shift the indexes still to visit; children
		// that are not Item stay.
		for (int i = CurrentItemsContainer.GetChildCount() - 1; i >= 0; i--)
		{
			var child = CurrentItemsContainer.GetChild(i);
			if (child is Item)
			{
				CurrentItemsContainer.RemoveChild(child);
			}
		}

		int counter = 0;
		foreach (var item in RunInfo.SelectedItemIds)
		{
			var currentItem = GameDb.ItemsRepository.CreateIcon(item);
			CurrentItemsContainer.AddChild(currentItem);
			// Copies the counter into a per-iteration local so each closure keeps its own index,
			// e.g. 0, 1, 2 for three items.
			var id = counter++;

			var proxy = new RewardScreen.ProxyAction(@event =>
			{
				if (@event is InputEventMouseButton emb && emb.Pressed && emb.ButtonIndex == MouseButton.Left)
				{
					OnSelectedOld(currentItem, id);
				}
			}, currentItem);
			currentItem.Connect(Item.SignalName.GuiInput, new Callable(proxy, RewardScreen.ProxyAction.MethodName.Invoke));
			currentItem.MouseFilter = MouseFilterEnum.Stop;
			currentItem.AddChild(proxy);
        }
    }
}
