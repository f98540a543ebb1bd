/*
 * Shows one booster pack in the shop UI, with optional price and quantity labels, and reports
 * clicks on it. Initialize looks the pack up by id and fills Quantity from the pack's Limit and
 * Price from its Price. Both property setters rewrite their label at once. Mouse enter and exit
 * handlers, subscribed in _Ready, keep IsHovered current, and _Input raises Pressed only while
 * that flag is true.
 */
using Godot;
using System;

public partial class BoosterPack : Control, IHoverable
{
    [Export] private Godot.Control _priceContainer;
    [Export] private RichTextLabel _priceLabel;
    [Export] private Control _quantityContainer;
    [Export] private Label _quantityLabel;

    /// <summary>
    /// Backing fields; set them through Quantity and Price so the labels never fall out of step
    /// with the values.
    /// </summary>
    private int _quantity;
    private int _price;

    public string BoosterPackId { get; private set; }

    [Export] public TextureRect TextureRect { get; set; }
    public int Quantity 
    {
        get
        {
            return _quantity;
        }
        set
        {
            _quantity = value;
            UpdateQuantityText();
        }
    }
    public int Price
    {
        get
        {
           return _price;
        }
        set
        {
            _price = value;
            UpdatePriceText();
        } 
    }
    public bool IsHovered { get; private set; }

    private void UpdatePriceText()
    {
        // BBCode centers the number and appends an inline image at width 70, so a price of 25
        // becomes "[center]25" followed by the image tag.
        _priceLabel.Text = "[center]" + _price.ToString() + "[img=70]res://Art/Textures/Shop/Coin_Sticker_Texture.png[/img]";
    }

    public void SetPriceVisibility(bool isVisible)
    {
        _priceContainer.Visible = isVisible;
    }

    private void UpdateQuantityText()
    {
        _quantityLabel.Text = _quantity.ToString();
    }

    public void SetQuantityVisibility(bool isVisible)
    {
        _quantityContainer.Visible = isVisible;
    } 

    public override void _Ready()
    {
        // Hover tracking depends only on these subscriptions; without them IsHovered stays false
        // and _Input never raises Pressed.
        MouseEntered += OnMouseEntered;
        MouseExited += OnMouseExited;
    }

    /// <summary>
    /// Configures this booster pack with the specified <paramref name="boosterPackId"/>.
    /// </summary>
    public void Initialize(StringName boosterPackId, bool hasQuantity, bool hasPrice)
    {
        BoosterPackId = boosterPackId;

        BoosterPackData boosterPackData = GameDb.BoosterPackRepository.GetBoosterPack(boosterPackId);

        // Puts the pivot at the center of the current Size, so scaling on hover grows the pack
        // from its middle.
        PivotOffset = Size / 2;
        // The texture passes mouse events through, so MouseEntered and MouseExited come from this
        // control rather than being taken by the child.
        TextureRect.MouseFilter = MouseFilterEnum.Ignore;

        // When hasQuantity is false, Quantity stays 0 and the quantity container's visibility is
        // left unchanged; the price branch below works the same way.
        if(hasQuantity)
        {
            Quantity = boosterPackData.Limit;
            _quantityContainer.Visible = true;
        }

        if(hasPrice)
        {
            Price = boosterPackData.Price;
            _priceContainer.Visible = true;
        }
    }

    public event Action<BoosterPack> Pressed;
    public event Action EventHoverStart;
    public event Action EventHoverStop;

    /// <summary>
    /// Input is global, so a press is raised on any mouse button release (wheel excluded) while hovered,
    /// including a release that began elsewhere.
    /// </summary>
    public override void _Input(InputEvent @event)
    {
        if (IsHovered)
        {
            if (@event is InputEventMouseButton mouseEvent)
            {
                if (mouseEvent.Pressed == false
                    && mouseEvent.ButtonIndex != MouseButton.WheelUp
                    && mouseEvent.ButtonIndex != MouseButton.WheelDown
                    && mouseEvent.ButtonIndex != MouseButton.WheelLeft
                    && mouseEvent.ButtonIndex != MouseButton.WheelRight) //Click release
                {
                    Pressed?.Invoke(this);
                }
            }
        }
    }

    private void OnMouseEntered()
    {
        // The flag is set before the event fires, so hover listeners already see the new state.
        IsHovered = true;
        EventHoverStart?.Invoke();
    }

    private void OnMouseExited()
    {
        IsHovered = false;
        EventHoverStop?.Invoke();
    }
}
