/*
 * Godot control for one item icon: it builds its ItemResource from the repository by id, packs the
 * resource's tooltip fields as JSON into TooltipText for the custom tooltip, raises hover events
 * from mouse signals, and plays the activation animation as a coroutine. Initialize must run
 * before ItemResource or the tooltip is used.
 */
using System;
using Godot;
using System.Text.Json;
using System.Collections;

[Tool]
public partial class Item : Control, IHoverable
{
    [Export] public AnimationPlayer AnimationPlayer;

    [Export] public float TriggerAnimationDelaySeconds;

    [Export] public TextureRect Texture;

    [Export] public TextureRect Texture2;

    [Export] public TextureRect Shadow;

    public event Action EventHoverStart;
    public event Action EventHoverStop;

    private static readonly StringName _triggerAnimation = "Item_Activation_Animation";

    public bool IsHovered { get; private set; }
    public string ItemId { get; private set; }

    public ItemResource ItemResource { get; private set; }

    public override void _Ready()
    {
        // nameof keeps these signal connections tied to the handler methods if they are renamed.
        Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
        Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));
    }

    public void OnMouseEntered()
    {
        IsHovered = true;
        EventHoverStart?.Invoke();
    }

    public void OnMouseExited()
    {
        IsHovered = false;
        EventHoverStop?.Invoke();
    }

    public void Initialize(string itemId)
    {
        ItemId = itemId;
        this.ItemResource = GameDb.ItemsRepository.CreateResource(itemId);

        // Binds the resource back to this node so its Trigger can hand the item to
        // Game.TriggerItem.
        this.ItemResource.Initialize(this);

        // Holo, gold and free flags are fixed false for items; only the sticker flags come from
        // the resource's counts.
        var data = new StickerTooltip.DataObject
        {
            Label = ItemResource.GetDescription(),
            TypeLabel = ItemResource.GetTypeLabel(),
            StickerIcon = ItemResource.GetStickerIconLabel(),
            IsHolo = false,
            IsGold = false,
            SubLabel = ItemResource.GetSubLabel(),
            SubLabelType = ItemResource.GetSubLabelType(),
            StickerLabel = ItemResource.GetStickerLabel(),
            StickerTypeLabel = ItemResource.GetStickerTypeLabel(),
            IsStickerHolo = ItemResource.GetStickerHoloCount() > 0,
            IsStickerGold = ItemResource.GetStickerGoldCount() > 0,
            StickerSubLabel = ItemResource.GetStickerSubLabel(),
            StickerSubLabelType = ItemResource.GetStickerSubLabelType(),
            Keywords = ItemResource.GetKeywords(),
            IsFree = false,
        };

        // Godot passes TooltipText to _MakeCustomTooltip as forText, so the JSON reaches
        // StickerTooltip there.
        TooltipText = JsonSerializer.Serialize(data);
    }

    public override GodotObject _MakeCustomTooltip(string forText)
    {
        return StickerTooltip.MakeCustomTooltip(forText, false, true);
    }

    public IEnumerator PlayTriggerAnimation()
    {
        MusicManager.PlaySound("Item_Activate");
        // Matching SpeedScale to the game speed shortens the animation, and so the wait below, at
        // higher speeds.
        AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
        AnimationPlayer.Play(_triggerAnimation);
        // Yields null once per check until the animation stops, so a caller iterating this
        // coroutine waits for it to finish.
        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }
}
