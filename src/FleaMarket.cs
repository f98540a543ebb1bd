/*
 * Runs a shop screen that offers a parameterised number of random cards, each carrying stickers
 * rolled from a reward pool. InitializeEvent hides every slot, parses the parameters and fills
 * slots in order through CreateCardOffer, which ties each CardOffer's purchase event to its slot
 * index. _Process animates hover scaling and highlighting of the cards in the containers each
 * frame. A purchase clears its slot, counts toward _cardCount and plays a reward overlay
 * coroutine, after which the card is moved into the player's cards. EventCompleted fires either
 * from the Continue button or once every offered card has been bought.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Godot;
using Godot.Collections;

public partial class FleaMarket : Control, IEvent, IView
{
    [Export]
    private float _hoverScale = 1.05f;
    [Export]
    public TextureButton Continue;
    [Export]
    public Label PlayerCoins;
    [Export]
    public TopBar TopBar;
    
    [Export]
    private Array<Control> _costContainers;
    [Export]
    private Array<RichTextLabel> _costLabels;
    [Export]
    private Array<Control> _cardContainers;
    [Export]
    private Array<Control> _cardShadows;
    
    private List<CardOffer> _cardOffers;
    
    /// <summary>
    /// Next free slot; CreateCardOffer reads and advances it, so offers fill slots 0, 1, 2 and so
    /// on.
    /// </summary>
    private int _currentIndex;
    
    private int _cardCount;
    private int _purchaseCount;

    public event Action EventCompleted;

    public override void _Ready()
    {
        Continue.Pressed += OnContinue;
    }

    public override void _Process(double delta)
    {
        foreach (Control container in _cardContainers)
        {
            foreach (Node node in container.GetChildren())
            {
                if (node is Card card)
                {
                    card.SetHighlighted(card.IsHovered);
                    
                    Vector2 targetScale = card.IsHovered ? new Vector2(_hoverScale, _hoverScale) : Vector2.One;
                    // Exponential smoothing that adapts to frame time: at 60 fps, 1 - exp(-20/60)
                    // ≈ 0.28 of the remaining gap is closed per frame.
                    card.Scale = card.Scale.Lerp(targetScale, 1f - Mathf.Exp(-20f * (float)delta));
                }
            }
        }
    }

    private void OnContinue()
    {
        EventCompleted?.Invoke();
    }

    public void InitializeEvent(string poolId, string[] parameters)
    {
        // The four exported arrays are indexed in parallel, so each must have at least as many
        // entries as _cardContainers.
        for (int i = 0; i < _cardContainers.Count; i++)
        {
            _cardContainers[i].Visible = false;
            _costContainers[i].Visible = false;
            _cardShadows[i].Visible = false;
        }
        
        _currentIndex = 0;
        if (_cardOffers == null)
        {
            _cardOffers = new List<CardOffer>();
        }
        _cardOffers.Clear();

        PlayerCoins.Text = RunInfo.Coins.ToString();
        
        var pool = GameDb.RewardPoolRepository.GetRewardPool(poolId);
        
        // Parameters are positional: card count, min and max sticker count, price discount,
        // minimum price. int.Parse throws on non-numeric text, and a card count above the number
        // of containers overruns the slot arrays.
        _cardCount = int.Parse(parameters[0]);
        int minStickerCount = int.Parse(parameters[1]);
        int maxStickerCount = int.Parse(parameters[2]);
        int priceDiscount = int.Parse(parameters[3]);
        int minPrice = int.Parse(parameters[4]);

        for (int i = 0; i < _cardCount; i++)
        {
            string cardId = GameDb.CardBaseRepository.GetRandomCardBaseId();

            // RandiRange includes both bounds, so parameters 1 and 1 always give exactly one
            // sticker.
            int stickerCount = RunInfo.RNG.RandiRange(minStickerCount, maxStickerCount);
            
            (string, Sticker.Effect)[] stickers = new (string, Sticker.Effect)[stickerCount];
            for (int j = 0; j < stickerCount; j++)
            {
                if (!pool.TryGetRandom(null, null, out RewardPoolRepository.RewardPoolRepositoryEntry entry))
                {
                    throw new Exception("Failed to get reward");
                }
                // The pool may only yield stickers here; any other reward type aborts setup.
                if (entry.RewardTypeId != RewardTypes.Sticker)
                {
                    throw new Exception($"Invalid reward type: {entry.RewardTypeId}");
                }
                stickers[j] = (entry.RewardId, entry.RollStickerEffect());
            }
            
            var cardData = new CardData(cardId, stickers);
            CreateCardOffer(cardData, minPrice, priceDiscount);
        }
    }

    private void CreateCardOffer(CardData cardData, int minPrice, int priceDiscount)
    {
        // Copied into a local so the lambda below keeps this slot's index after _currentIndex is
        // incremented.
        int index = _currentIndex;
        
        var offer = new CardOffer(_cardContainers[_currentIndex], _costLabels[_currentIndex]);
        offer.Initialize(cardData, minPrice, priceDiscount);
        offer.CardPurchased += o => OnCardPurchased(o, index);
        
        _cardOffers.Add(offer);

        _cardContainers[_currentIndex].Visible = true;
        _costContainers[_currentIndex].Visible = true;
        _cardShadows[_currentIndex].Visible = true;
        
        _currentIndex++;
    }
    
    private void OnCardPurchased(CardOffer offer, int index)
    {
        _costLabels[index].Text = string.Empty;
        _cardShadows[index].Visible = false;
        PlayerCoins.Text = RunInfo.Coins.ToString();
        
        Card card = offer.Card;
        card.SetHighlighted(false);
        
        _purchaseCount++;
        
        CoroutineRunner.Run(ShowGainedCard(offer.Card, () =>
        {
            card.GetParent()?.RemoveChild(card);
            RunInfo.PlayerCards.Add(card);
            card.SetHighlighted(false);
            card.Visible = false;
    
            // Completion waits until the overlay has finished for the last purchased card.
            if (_purchaseCount >= _cardCount)
            {
                EventCompleted?.Invoke();
            }
        }));
    }
    
    private IEnumerator ShowGainedCard(Card c, Action after)
    {
        var scene = GD.Load<PackedScene>("res://Core/CardRewardOverlay/CardRewardOverlay.tscn");
        var instance = scene.Instantiate<CardRewardOverlay>();

        var parent = GetTree().Root;
        
        parent.AddChild(instance);
            
        // The hover animation may have enlarged the card, so its scale is saved and restored once
        // the overlay releases it.
        var scale = c.Scale;
        yield return instance.ShowReward(c, false, true, TopBar.AnimateCardGained(c, false));
            
        // The overlay may have reparented the card; detaching it lets the purchase callback store
        // it without a parent.
        c.GetParent()?.RemoveChild(c);
        c.Scale = scale;
            
        parent.RemoveChild(instance);
        instance.QueueFree();

        after?.Invoke();
    }
}
