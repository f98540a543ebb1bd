/*
 * Runs a two-step card trade. The player first picks one of their own cards, then picks a card
 * from CardTradeOpponents. Picking a different card replaces the first in RunInfo.PlayerCards,
 * frees the old card and shows a reward overlay before raising EventCompleted. Cancelling, or
 * picking the card that was offered, ends the event with no change. _selectedPlayerCard carries
 * the first choice into the second step.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections;

public partial class CardTrade : Control, IEvent, IView
{
    [Export]
    public TopBar TopBar;
    [Export]
    public ChooseCardToTrade ChooseCardToTrade;
    [Export]
    public CardTradeOpponents CardTradeOpponents;
    /// <summary>
    /// Set in the first step and read when the second choice arrives.
    /// </summary>
    private Card _selectedPlayerCard;

    public void InitializeEvent(string poolId, string[] parameters)
    {
        CardTradeOpponents.Visible = false;
        ChooseCardToTrade.Visible = true;
        ChooseCardToTrade.CardSelected += OnCardSelectedToTrade;
        ChooseCardToTrade.CancelPressed += OnCancelPressed;
        CardTradeOpponents.CancelPressed += OnCancelPressed;
        ChooseCardToTrade.Initialize();
    }

    private void OnCancelPressed()
    {
        EventCompleted?.Invoke();
    }

    private void OnCardSelectedToTrade(Card card)
    {
        _selectedPlayerCard = card;
        ChooseCardToTrade.Hand.Clear();
        // Stops per-frame processing of the hidden first view.
        ChooseCardToTrade.SetProcess(false);
        CardTradeOpponents.Initialize(card);
        CardTradeOpponents.Visible = true;
        ChooseCardToTrade.Visible = false;
        CardTradeOpponents.CardSelected += OnTradeSelected;
    }

    private void OnTradeSelected(Card card)
    {
        if (card != _selectedPlayerCard)
        {
            // The sticker count is read before the card is freed below.
            if (_selectedPlayerCard.GetStickerCount() >= 5)
            {
                Achievement.TradeACardWith5OrMoreStickers.Progress();
            }
            RunInfo.PlayerCards.Remove(_selectedPlayerCard);
            // Detaching takes the card out of the tree right away, since QueueFree only deletes it
            // at the end of the frame.
            _selectedPlayerCard.GetParent()?.RemoveChild(_selectedPlayerCard);
            _selectedPlayerCard.QueueFree();
            RunInfo.PlayerCards.Add(card);
            CoroutineRunner.Run(ShowGainedCard(card));
        }
        else
        {
            EventCompleted?.Invoke();
        }
    }

    private IEnumerator ShowGainedCard(Card c)
    {
        var scene = GD.Load<PackedScene>("res://Core/CardRewardOverlay/CardRewardOverlay.tscn");
        var instance = scene.Instantiate<CardRewardOverlay>();
        var parent = GetTree().Root;
        parent.AddChild(instance);

        // Saved so the gained card gets its scale back after the overlay animation.
        var scale = c.Scale;
        yield return instance.ShowReward(c, false, true, TopBar.AnimateCardGained(c, false));
        c.GetParent()?.RemoveChild(c);
        c.Scale = scale;

        parent.RemoveChild(instance);
        instance.QueueFree();
        // Raised only after the overlay is removed and freed.
        EventCompleted?.Invoke();
    }

    public event Action EventCompleted;
}
