/*
 * Runs a time capsule event in which the player can store hand cards and owned items between runs,
 * or take stored ones back out. Capsule contents live in _savedObjects. That list is read from a
 * JSON save file in InitializeEvent, placed into capsule slots after the first click-through
 * animation, changed by every move, and written back when NoThanks completes the event. Card moves
 * go through Hand and RunInfo.PlayerCards, and item moves go through RunInfo.SelectedItemIds and
 * the ItemContainers slots. Each object's click handler is switched by rewiring Card.Pressed or by
 * replacing the action on the ProxyAction child of an item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Godot;
using FileAccess = Godot.FileAccess;

public partial class TimeCapsule : Control, IEvent, IView
{
	[Export] public Hand Hand;
	/// <summary>
	/// Capsule slots for both cards and items; a slot counts as empty when it has no children, and
	/// each slot holds at most one object.
	/// </summary>
	[Export] public Godot.Collections.Array<Control> CapsuleCardContainers;
	/// <summary>
	/// Slots for the player's owned items, one item per slot, filled in order of the first empty
	/// one.
	/// </summary>
	[Export] public Godot.Collections.Array<Control> ItemContainers;
	[Export] public TextureButton NoThanks;
	[Export] public AnimationPlayer AnimationPlayer;
	[Export] public TopBar TopBar;

	public event Action EventCompleted;

	private readonly StringName _boxIdleAnimation = "TimeCapsule_Box_Idle_Animation";
	private readonly StringName _boxPressAnimation = "TimeCapsule_Box_Press_Animation";
	private readonly StringName _idleAnimation = "TimeCapsule_Idle_Animation";
	private readonly StringName _pressAnimation = "TimeCapsule_Press_Animation";

	/// <summary>
	/// Capsule contents in storage order. It stays null when no save file exists until
	/// InitializeCapsuleContainers creates it.
	/// </summary>
	private List<SavedObject> _savedObjects;
	/// <summary>
	/// Capacity taken from the event parameter; only the two hand/owned press handlers check it, so
	/// the slot count itself may differ.
	/// </summary>
	private int _howManySlotsInCapsule;
	/// <summary>
	/// Set by any left click and cleared by WaitForInput and PlayAnimation, which use it both to
	/// advance and to speed up animations.
	/// </summary>
	private bool _hasInput;

	private static string SaveGameDirectoryPath => StartScene.SaveGameDirectoryPath;
	private static string SaveFilePath => Path.Combine(SaveGameDirectoryPath, "timecapsule.save");

	public override void _Ready()
	{
		Hand.Visible = false;
	}

	public void InitializeEvent(string poolId, string[] parameters)
	{
		TopBar.DisableItemsButton();
		// parameters[0] must be an integer string or Int32.Parse throws. Load runs before the
		// coroutine so saved objects exist when the containers are filled.
		_howManySlotsInCapsule = Int32.Parse(parameters[0]);
		Load();
		CoroutineRunner.Run(Run());
	}

	private void Initialize()
	{
		foreach (string item in RunInfo.SelectedItemIds)
		{
			InitializePlayerItem(item);
		}

		Hand.CardsAreHidden = false;
		Hand.AddCards(RunInfo.PlayerCards);
		foreach (Card card in Hand.Cards)
		{
			card.SetEditMode(false);
			card.SetInputEnabled(true);
			card.SetSelectable(false);
			card.Play_Default_Animation();
			card.Visible = true;
			card.Pressed += OnHandCardPressed;
		}

		NoThanks.Pressed += NoThanksOnPressed;
		Hand.Visible = true;
	}

	public override void _Input(InputEvent @event)
	{
		// Only a left-button press counts, and not while the pause menu is open, so clicks on the
		// menu do not advance or skip animations.
		if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left } && !PauseMenu.IsPauseMenuOpen)
		{
			_hasInput = true;
		}
	}

	private IEnumerator Run()
	{
		AnimationPlayer.Play(_idleAnimation);
		
		yield return WaitForInput(() => PlayAnimation(_pressAnimation));
		// Containers are filled only after the first press animation has finished.
		InitializeCapsuleContainers();

		yield return WaitForInput(() => PlayAnimation(_boxPressAnimation, _boxIdleAnimation));
		
		// The three tutorial steps are queued only until the first checkpoint is completed;
		// Initialize is called right after the queueing.
		if (!TutorialRunner.HasCompletedCheckpoint("TimeCapsule-1"))
		{
			TutorialRunner.Running = true;
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("TimeCapsule-1", this));
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("TimeCapsule-2", this));
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("TimeCapsule-3", this));
		}
		
		Initialize();
	}

	private IEnumerator PlayAnimation(string name, string queueName = null, bool enableSkips = true)
	{
		// Reset to normal speed because a skip in the previous animation leaves SpeedScale at 4.
		AnimationPlayer.SpeedScale = 1;
		AnimationPlayer.Play(name);
		_hasInput = false;

		while (AnimationPlayer.IsPlaying())
		{
			// A click during playback runs the rest of the animation at four times speed instead
			// of stopping it.
			if (enableSkips && _hasInput)
			{
				AnimationPlayer.SpeedScale = 4;
				_hasInput = false;
			}

			yield return null;
		}

		_hasInput = false;

		// Lets a looping animation follow a one-shot one, such as the box idle after the box
		// press.
		if (!String.IsNullOrEmpty(queueName))
		{
			AnimationPlayer.Play(queueName);
		}
	}

	/// <summary>
	/// Waits frame by frame for a click. func is only invoked after that click, so the animation it
	/// returns starts then and not earlier.
	/// </summary>
	private IEnumerator WaitForInput(Func<IEnumerator> func)
	{
		_hasInput = false;
		while (!_hasInput)
		{
			yield return null;
		}

		_hasInput = false;
		yield return func();
	}

	private void NoThanksOnPressed()
	{
		CompleteEvent();
	}

	private void InitializeCapsuleContainers()
	{
		// Load leaves the list null when there is no save file.
		_savedObjects ??= new List<SavedObject>();

		ClearCapsuleContainers();

		// Saved object i goes into slot i, so the number of saved objects must not exceed the
		// number of capsule slots.
		for (int i = 0; i < _savedObjects.Count; i++)
		{
			Control container = CapsuleCardContainers[i];
			SavedObject savedObject = _savedObjects[i];
			PutObjectIntoContainer(savedObject, container);
		}
	}

	private void InitializePlayerItem(string itemId)
	{
		Item item = GameDb.ItemsRepository.CreateItem(itemId);

		// The ProxyAction forwards the item's GuiInput to a swappable action. It is added as the
		// item's last child, and later code finds it through GetChild(count - 1) and relies on
		// that position.
		var proxyAction = new RewardScreen.ProxyAction(evt => OwnedItemInputAction(evt, item), item);
		item.Connect(Item.SignalName.GuiInput, new Callable(proxyAction, RewardScreen.ProxyAction.MethodName.Invoke));
		item.MouseFilter = MouseFilterEnum.Pass;
		item.AddChild(proxyAction);

		// If every item slot is taken, the created item is not placed anywhere.
		Control container = ItemContainers.FirstOrDefault(c => c.GetChildCount() <= 0);
		if (container is null)
		{
			GD.PrintErr("Failed to find an empty container for player item");
			return;
		}

		container.AddChild(item);
	}

	private bool PutObjectIntoContainer(SavedObject obj, Control container = null)
	{
		// Rebuilds a card with its saved stickers, or an item, from save data. A null container
		// means the first empty capsule slot.
		container ??= CapsuleCardContainers.FirstOrDefault(c => c.GetChildCount() <= 0);

		if (container is null)
		{
			MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_TIMECAPSULEISFULL"));
			return false;
		}

		Control instance;
		if (obj.ObjectType is SavedObject.Type.Card)
		{
			instance = CardFactory.Create(obj.Id, obj.Stickers.Select(e => (e.Id, StickerEffect: e.StickerEffect)), false);
		}
		else
		{
			instance = GameDb.ItemsRepository.CreateItem(obj.Id);
		}

		return PutObjectIntoContainer(instance, container);
	}

	private bool PutObjectIntoContainer(Control instance, Control container = null)
	{
		container ??= CapsuleCardContainers.FirstOrDefault(c => c.GetChildCount() <= 0);

		if (container is null)
		{
			MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_TIMECAPSULEISFULL"));
			return false;
		}

		container.AddChild(instance);
		// Resets any position or rotation the node had, such as a card's hand layout, so it sits
		// at the slot origin.
		instance.Position = Vector2.Zero;
		instance.Rotation = 0;

		if (instance is Card card)
		{
			card.Pressed += CapsuleCardPressed;
		}
		else if (instance is Item item)
		{
			var proxyAction = new RewardScreen.ProxyAction(evt => CapsuleItemInputAction(evt, item), instance);
			instance.Connect(Item.SignalName.GuiInput, new Callable(proxyAction, RewardScreen.ProxyAction.MethodName.Invoke));
			instance.MouseFilter = MouseFilterEnum.Pass;
			instance.AddChild(proxyAction);
		}

		return true;
	}

	private void CapsuleItemPressed(Item item)
	{
		// Items are matched by id only, so when duplicates exist the first saved entry with that
		// id is the one removed.
		SavedObject matchingSavedObject = null;
		foreach (SavedObject savedObject in _savedObjects)
		{
			if (savedObject.Id != item.ItemId)
			{
				continue;
			}

			matchingSavedObject = savedObject;
			break;
		}

		if (matchingSavedObject is null)
		{
			GD.PrintErr($"Failed to find matching saved item '{item.ItemId}'");
			return;
		}

		// Pick up item
		// Replace exsisting owned item with current item.
		if (RunInfo.SelectedItemIds.Count >= 4)
		{
			// With four owned items a popup asks which owned item to swap. If it is confirmed, the
			// old item leaves its slot and RunInfo, the capsule item moves to the player, and the
			// old item goes into the first empty capsule slot and the save list. For example,
			// owning A, B, C and D and taking E in place of B gives A, C, D, E and a capsule
			// holding B.
			var itemPopup = GD.Load<PackedScene>("res://Core/ItemPopUp/ItemPopUp.tscn");
			var instance = itemPopup.Instantiate<ItemPopUp>();
			instance.Initialize(item.ItemId, false);
			instance.EventCompleted += (pickedNew, oldItemId, newItemId) =>
			{
				if (!pickedNew)
				{
					return;
				}

				RunInfo.SelectedItemIds.Remove(oldItemId);

				bool foundExistingItem = false;
				foreach (Control container in ItemContainers)
				{
					if (container.GetChildCount() <= 0)
					{
						continue;
					}

					var existingItem = container.GetChild<Item>(0);
					if (existingItem.ItemId != oldItemId)
					{
						continue;
					}

					container.RemoveChild(existingItem);
					foundExistingItem = true;
					break;
				}

				if (!foundExistingItem)
				{
					GD.PrintErr("Failed to remove old owned item from its container");
				}

				// Place current on the player. This will replace the item on the player
				PickItemFromContainer(item, matchingSavedObject);

				// Place replaced item into the container.
				var itemInstance = GameDb.ItemsRepository.CreateItem(oldItemId);
				if (!PutObjectIntoContainer(itemInstance))
				{
					GD.PrintErr("Failed to put item into container");
				}

				_savedObjects.Add(new SavedObject { ObjectType = SavedObject.Type.Item, Id = oldItemId });
			};
			AddChild(instance);
			// Registered after the swap handler, so the swap runs first and the popup is freed on
			// every result, including a decline.
			instance.EventCompleted += (_, _, _) =>
			{
				instance.GetParent().RemoveChild(instance);
				instance.QueueFree();
			};

			// Logs and returns at once; any pickup happens later in the popup callback.
			GD.PrintErr("Player already has maximum amount (4) items");
			return;
		}

		PickItemFromContainer(item, matchingSavedObject);
	}

	private void PickItemFromContainer(Item item, SavedObject matchingSavedObject)
	{
		// The save entry is removed first; if it is missing, the item stays in the capsule
		// unchanged.
		if (!_savedObjects.Remove(matchingSavedObject))
		{
			GD.PrintErr("Failed to remove matching saved object");
			return;
		}

		// The proxy is fetched before reparenting so its action can be switched to the owned-item
		// handler.
		var proxyAction = item.GetChild<RewardScreen.ProxyAction>(item.GetChildCount() - 1);
		item.GetParent().RemoveChild(item);

		foreach (Control container in ItemContainers)
		{
			if (container.GetChildCount() > 0)
			{
				continue;
			}

			RunInfo.SelectedItemIds.Add(item.ItemId);
			// Propagated from the root so every node in the tree is told the owned items changed.
			GetTree().Root.PropagateNotification(UtuNotifications.ItemsChanged);
			container.AddChild(item);
			proxyAction.ReplaceAction(evt => OwnedItemInputAction(evt, item));
			break;
		}
	}

	private void CapsuleItemInputAction(InputEvent @event, Item item)
	{
		if (@event is not InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
		{
			return;
		}

		CapsuleItemPressed(item);
	}

	private void OwnedItemInputAction(InputEvent @event, Item item)
	{
		if (@event is not InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
		{
			return;
		}

		OnOwnedItemPressed(item);
	}

	private void OnOwnedItemPressed(Item item)
	{
		if (_savedObjects.Count >= _howManySlotsInCapsule)
		{
			MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_TIMECAPSULEISFULL"));
			return;
		}

		Control emptyContainer = null;
		// The loop does not break, so it picks the last empty slot, unlike PutObjectIntoContainer,
		// which takes the first.
		foreach (Control container in CapsuleCardContainers)
		{
			if (container.GetChildCount() <= 0)
			{
				emptyContainer = container;
			}
		}

		if (emptyContainer is null)
		{
			GD.PrintErr("Could not find an empty container!");
			MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_TIMECAPSULEISFULL"));
			return;
		}

		if (!RunInfo.SelectedItemIds.Remove(item.ItemId))
		{
			GD.PrintErr($"Failed to remove matching owned item ('{item.ItemId}')");
			return;
		}

		var proxyAction = item.GetChild<RewardScreen.ProxyAction>(item.GetChildCount() - 1);
		item.GetParent().RemoveChild(item);
		emptyContainer.AddChild(item);
		proxyAction.ReplaceAction(evt => CapsuleItemInputAction(evt, item));
		_savedObjects.Add(new SavedObject { ObjectType = SavedObject.Type.Item, Id = item.ItemId });
	}

	private void CapsuleCardPressed(Card card)
	{
		SavedObject matchingSavedObject = null;
		foreach (SavedObject savedObject in _savedObjects)
		{
			// A card matches when its base id and its stickers are equal. Both sticker lists are
			// sorted by id before a pairwise compare, so stickers b, a on the card match saved a,
			// b.
			string id = GameDb.CardBaseRepository.GetCardBaseId(card.SceneFilePath);
			if (savedObject.Id != id)
			{
				continue;
			}

			var cardStickers = card.GetAllStickers().OrderBy(s => s.StickerId).ToArray();
			var savedStickers = savedObject.Stickers.OrderBy(s => s.Id).ToArray();
			if (savedStickers.Length != cardStickers.Length)
			{
				continue;
			}

			bool failed = false;
			for (int i = 0; i < savedStickers.Length; i++)
			{
				var savedSticker = savedStickers[i];
				var sticker = cardStickers[i];
				if (savedSticker.Id != sticker.StickerId || savedSticker.StickerEffect != sticker.StickerEffect)
				{
					failed = true;
					break;
				}
			}

			if (failed)
			{
				continue;
			}

			matchingSavedObject = savedObject;
			break;
		}

		if (matchingSavedObject is null)
		{
			GD.PrintErr("Did not find a matching object in save data");
			return;
		}

		// Only after the entry is removed does the card go back to the hand with its handler
		// switched back.
		if (_savedObjects.Remove(matchingSavedObject))
		{
			card.Pressed -= CapsuleCardPressed;
			card.GetParent().RemoveChild(card);
			Hand.AddCard(card);
			card.Pressed += OnHandCardPressed;
			return;
		}

		GD.PrintErr("Failed to remove matching card from save data");
	}

	private void OnHandCardPressed(Card card)
	{
		// The capacity check is the only guard before First below, which throws if no capsule slot
		// is empty.
		if (_savedObjects.Count >= _howManySlotsInCapsule)
		{
			MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_TIMECAPSULEISFULL"));
			return;
		}

		card.Pressed -= OnHandCardPressed;

		Hand.RemoveCard(card);
		// Records the card's base id and every sticker with its effect, so CardFactory can rebuild
		// the same card later.
		_savedObjects.Add(new SavedObject
		{
			ObjectType = SavedObject.Type.Card,
			Id = GameDb.CardBaseRepository.GetCardBaseId(card.SceneFilePath),
			Stickers = card.GetAllStickers().Select(s => new SavedObject.StickerData() { Id = s.StickerId, StickerEffect = s.StickerEffect }).ToList()
		});

		CapsuleCardContainers.First(c => c.GetChildCount() <= 0).AddChild(card);
		card.Position = Vector2.Zero;
		card.Rotation = 0;
		card.Pressed += CapsuleCardPressed;
	}

	private void ClearCapsuleContainers()
	{
		foreach (Control container in CapsuleCardContainers)
		{
			// Iterates backwards so removals do not shift the indices still to visit; children are
			// detached, not freed.
			for (var i = container.GetChildCount() - 1; i >= 0; i--)
			{
				Node child = container.GetChild(i);
				container.RemoveChild(child);
			}
		}
	}

	private void CompleteEvent()
	{
		TutorialRunner.Running = false;

		// PlayerCards is rebuilt from the hand, so cards left in the capsule leave the deck and
		// retrieved cards join it. ToArray is needed because RemoveCard changes Hand.Cards during
		// the loop.
		RunInfo.PlayerCards.Clear();
		foreach (Card card in Hand.Cards.ToArray())
		{
			card.Pressed -= OnHandCardPressed;
			Hand.RemoveCard(card);
			RunInfo.PlayerCards.Add(card);
		}
		
		// Saved only on completion, so the capsule's final contents are written once.
		Save();
		EventCompleted?.Invoke();
	}

	private void Save()
	{
		if (!Directory.Exists(SaveGameDirectoryPath))
		{
			Directory.CreateDirectory(SaveGameDirectoryPath);
		}

		var json = JsonSerializer.Serialize(_savedObjects);

		using FileAccess file = FileAccess.Open(SaveFilePath, FileAccess.ModeFlags.Write);
		file.StoreString(json);
	}

	private void Load()
	{
		// Without a file, _savedObjects stays null and the capsule starts empty.
		if (!File.Exists(SaveFilePath))
		{
			return;
		}

		try
		{
			using FileAccess file = FileAccess.Open(SaveFilePath, FileAccess.ModeFlags.Read);
			string json = file.GetAsText();
			_savedObjects = JsonSerializer.Deserialize<List<SavedObject>>(json);

			// Clean up invalid items
			for (int i = _savedObjects.Count - 1; i >= 0; i--)
			{
				SavedObject savedObject = _savedObjects[i];
				if (savedObject.ObjectType != SavedObject.Type.Item)
				{
					continue;
				}
				
				// Only item entries are checked against the repository; card entries are kept as
				// stored. The loop runs backwards so RemoveAt does not skip entries.
				if (GameDb.ItemsRepository.IsValidId(savedObject.Id))
				{
					continue;
				}

				_savedObjects.RemoveAt(i);
			}
		}
		catch (Exception e)
		{
			// Any read or parse failure is logged and leaves the capsule empty instead of stopping
			// the event.
			GD.PrintErr(e);
			_savedObjects = new List<SavedObject>();
		}
	}

	/// <summary>
	/// The JSON shape of one capsule entry; Stickers is only filled for cards. System.Text.Json
	/// writes the Type enum as a number by default.
	/// </summary>
	private class SavedObject
	{
		public Type ObjectType { get; set; }
		public string Id { get; set; }
		public List<StickerData> Stickers { get; set; }
		
		public class StickerData
		{
			public string Id { get; set; }
			public Sticker.Effect StickerEffect { get; set; }
		}
		
		public enum Type
		{
			Card,
			Item
		}
	}
}
