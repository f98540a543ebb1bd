/*
 * Puts one card up for sale and handles its purchase. Initialize must run first: it builds the
 * card, places it in the container, prices it and subscribes to its selection. Selecting the card
 * then either spends coins and raises CardPurchased, or shows a not-enough-coin message.
 */
using Godot;
using System;
using System.Linq;

public class CardOffer
{
    public event Action<CardOffer> CardPurchased;

    public Card Card { get; private set; }

    private readonly Control _cardContainer;
    private readonly RichTextLabel _priceLabel;
    private int _price;

    public CardOffer(Control cardContainer, RichTextLabel priceLabelLabel)
    {
        _cardContainer = cardContainer;
        _priceLabel = priceLabelLabel;
    }

    public void Initialize(CardData cardData, int minimumPrice, int priceDiscount)
    {
        Card = CardFactory.Create(cardData.CardBaseId, cardData.Stickers, true);
        Card.SetInputEnabled(true);
        Card.SetSelectable(true);
        Card.Selected += OnCardSelected;
        _cardContainer.AddChild(Card);

        // Price is the crafting cost minus the discount, floored at the minimum. For example, with
        // cost 10, discount 4 and minimum 3 the price is 6; with cost 5 it is 3.
        _price = Mathf.Max(minimumPrice, Card.GetCraftingCost() - priceDiscount);
        _priceLabel.Text = _price.ToString() + "[img=90][img=top]res://Art/Textures/Shop/Coin_Sticker_Texture.png[/img]";
    }

    private void OnCardSelected(Card card)
    {
        // The card is deselected whether or not the purchase succeeds.
        card.SetSelected(false);
        if (RunInfo.Coins >= _price)
        {
            RunInfo.Coins -= _price;
            // Unsubscribing means a bought card cannot charge coins a second time.
            card.Selected -= OnCardSelected;
            CardPurchased?.Invoke(this);
        }
        else
        {
            // MESSAGECARD_NOTENOUGHCOIN
            MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_NOTENOUGHCOIN"));
        }
    }
}
