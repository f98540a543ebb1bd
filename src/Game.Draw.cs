/*
 * Moves cards out of draw piles and opposing hands into hands, and ends the player's turn, using
 * coroutines that run frame by frame through yields. Count-based entry points first collect cards
 * one by one, calling ResuffleDiscardDeckToDrawDeck when a draw pile is empty. They then pass the
 * list to DrawCardsWithAnimation, which moves the cards, plays draw effects and calls every
 * PlayerDrawedCard or NPCDrawedCard handler in turn. Cards with a sticker whose resource is
 * ITempCard are freed after drawing. The methods share the turn phase, the hands and
 * _playCardsQueue.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Godot;
using System.Collections;
using System.Text.Json;


#nullable enable

public partial class Game : Control, IEvent, IView
{
    /// <summary>
    /// Acts only during the player's turn in the PlayCards phase; otherwise it logs and leaves all
    /// state unchanged. It only records the flag, switches the phase to EndTurn and disables the
    /// button.
    /// </summary>
    public void EndPlayerTurn(bool allowReturnFromEndTurnDiscard = true)
    {
        if (_turn != Turn.Player)
        {
            GD.Print("Player tried to end turn but it's not player turn! (turn: " + _turn.ToString() + ")");
            return;
        }
        if (_playerTurnPhase != PlayerTurnPhase.PlayCards)
        {
            GD.Print($"A player tried to end turn but it's not {nameof(PlayerTurnPhase)}.{nameof(PlayerTurnPhase.PlayCards)}! (phase: {_playerTurnPhase.ToString()})");
            return;
        }
        _allowReturnFromEndTurnDiscard = allowReturnFromEndTurnDiscard;
        _playerTurnPhase = PlayerTurnPhase.EndTurn;
        EndTurnButton.SetDisable(true);
    }
    /// <summary>
    /// The drawn card comes back through a callback, since an iterator cannot have out parameters;
    /// it stays null when both NPC piles are empty, and the overload then exits at once.
    /// </summary>
    public IEnumerator DrawCardNPC()
    {
        Card card = null;
        yield return DrawCard(NPCDraw, NPCDiscard, c => card = c);
        yield return DrawCardNPC(card);
    }

    public IEnumerator DrawCardNPC(Card card)
    {
        if (card == null) yield break;
        if (card.HasDrawEffects())
        {
            // trigger on draw effects.
            yield return PlayCard(card, false, Card.PlayCardMode.DrawEffectsOnly);
        }
        // A temporary card plays its draw effects and is then freed, without going into NPCHand
        // and without NPCDrawedCard being raised.
        bool isSinge = card.GetStickers().Any(s => s.Sticker.Resource is ITempCard);
        if (!isSinge)
        {
            NPCHand.AddCard(card);
            if (NPCDrawedCard != null)
            {
                // Each handler's coroutine is yielded in turn; invoking the multicast delegate
                // directly would return only the last handler's enumerator.
                foreach (Func<Card, IEnumerator> c in NPCDrawedCard.GetInvocationList())
                {
                    yield return c(card);
                }
            }
        }
        else
        {
            // temporary card, discard after use.
            card.GetParent().RemoveChild(card);
            card.QueueFree();
        }
    }
    /// <summary>
    /// Both directions animate into the hand under OpponentDrawCardPoint with insertBack set, so
    /// stolen cards land at the end of the player's hand. Whether draw effects fire depends on
    /// GameDb.Rules.StealTriggersOnDraw.
    /// </summary>
    public IEnumerator StealCards(IEnumerable<Card> cards, bool isPlayer)
    {
        if (isPlayer)
        {
            yield return DrawCardsWithAnimation(cards, true, GameDb.Rules.StealTriggersOnDraw, NPCDraw.GlobalPosition, OpponentDrawCardPoint.GlobalPosition, OpponentDrawCardPoint.GetChild<Hand>(0), true);
        }
        else
        {
            yield return DrawCardsWithAnimation(cards, false, GameDb.Rules.StealTriggersOnDraw, PlayerHand.GlobalPosition, OpponentDrawCardPoint.GlobalPosition, OpponentDrawCardPoint.GetChild<Hand>(0), true);
        }
    }
    public IEnumerator DrawCardsPlayer(IEnumerable<Card> cards)
    {
        yield return DrawCardsWithAnimation(cards, true, true, PlayerDraw.GlobalPosition, PlayerDrawCardPoint.GlobalPosition, PlayerDrawCardPoint.GetChild<Hand>(0));
    }
    /// <summary>
    /// If the staging hand already holds cards, the new cards are only inserted at index 0 and left
    /// there. Otherwise the whole staging hand flies from startPosition to endPosition over 0.8
    /// seconds. Its cards are then handed out one at a time from the end, with a 0.4 second pause
    /// between them.
    /// </summary>
    public IEnumerator DrawCardsWithAnimation(IEnumerable<Card> cards, bool isPlayer, bool triggerOnDraw, Vector2 startPosition, Vector2 endPosition, Hand CardPoint, bool insertBack = false)
    {
        // The total changes are computed once; each curve sample is a multiplier on these deltas,
        // so a curve value of 0.5 places the hand halfway.
        Vector2 scale = CardDrawEndScale - CardDrawStartScale;
        float rotation = Mathf.AngleDifference(Mathf.DegToRad(CardDrawStartRotation), Mathf.DegToRad(CardDrawEndRotation));
        Vector2 translation = endPosition - startPosition;
        var hand = CardPoint;
        hand.EnabledInput = false;
        hand.CardsAreHidden = false;
        var target = hand;
        if (hand.Cards.Any())
        {
            // already has cards draw normally.
            foreach (var c in cards)
            {
                hand.AddCard(c,index: 0);
                c.GlobalPosition = startPosition;
                c.Rotation = Mathf.DegToRad(CardDrawStartRotation);
                hand.SetCardsInput(false);
                c.Play_Default_Animation();
                c.Visible = true;
            }
        }
        else // using special animation.
        {
            MusicManager.PlaySound("Card_Draw");
            target.GlobalPosition = startPosition;
            target.Rotation = CardDrawStartRotation;
            target.Scale = CardDrawStartScale;
            foreach (var c in cards)
            {
                hand.AddCard(c);
                c.Play_Default_Animation();
                c.Visible = true;
            }

            float totalSeconds = 0.8f, secondsRemaining = totalSeconds;
            if (hand.Cards.Count() <= 0)
            {
                GD.Print("No cards were drawn!");
                yield break;
            }
            hand.SetCardsInput(false);
            while (secondsRemaining > 0f)
            {
                secondsRemaining -= (float)GetProcessDeltaTime();
                // t runs from 0 to 1 over the animation; with 0.016 s frames, the first frame
                // gives t = 0.02. On the last frame it can go slightly past 1, because
                // secondsRemaining can drop below zero.
                float t = 1f - secondsRemaining / totalSeconds;
                float x = CardDrawPositionXCurve.SampleBaked(t);
                float y = CardDrawPositionYCurve.SampleBaked(t);
                target.GlobalPosition = startPosition + new Vector2(translation.X * x, translation.Y * y);
                // The first child is reset to the origin on every frame, so it stays fixed inside
                // the moving hand.
                target.GetChild<Control>(0).Position = Vector2.Zero;
                float rot = CardDrawRotationCurve.SampleBaked(t);
                target.Rotation = Mathf.DegToRad(CardDrawStartRotation) + (rotation * rot);
                float scx = CardDrawScaleCurveX.SampleBaked(t);
                float scy = CardDrawScaleCurveY.SampleBaked(t);
                target.Scale = CardDrawStartScale + new Vector2(scale.X * scx, scale.Y * scy);
                yield return null;
            }

            // The first card leaves without a pause; each later card waits 0.4 seconds first.
            bool firstDone = false;
            while (hand.Cards.Any())
            {
                if (firstDone)
                {
                    secondsRemaining = 0.4f;
                    while (secondsRemaining > 0f)
                    {
                        secondsRemaining -= (float)GetProcessDeltaTime();
                        yield return null;
                    }
                }

                // Checked again because the pause yields frames, during which the staging hand can
                // change.
                if (!hand.Cards.Any())
                {
                    GD.Print("WARNING! no cards in draw focus view. should have something.");
                    break;
                }

                firstDone = true;

                // draw cards in order from left to right animation.
                var card = hand.Cards.Last();
                card.Reparent(CardPoint);
                hand.RemoveCard(card);
                // Draw effects run only when the caller allows them and the card has some.
                bool triggeredOnDraw = triggerOnDraw && card.HasDrawEffects();
                if (triggeredOnDraw)
                {
                    // trigger on draw effects.
                    yield return PlayCard(card, isPlayer, Card.PlayCardMode.DrawEffectsOnly);
                }
                bool isSinge = card.GetStickers().Any(s => s.Sticker.Resource is ITempCard);
                if (isPlayer)
                {
                    // The card goes into the hand unless it is a temporary card whose draw effect
                    // fired. The handlers are called in both cases.
                    if (!triggeredOnDraw || !isSinge)
                    {
                        // Without insertBack, the card goes in at the first visible slot so it
                        // shows in the scrolled hand. With more than seven cards, the hand scrolls
                        // one step to the left.
                        int insertIndex = insertBack ? PlayerHand.Cards.Count() : PlayerHand.FirstCardInViewIndex;
                        PlayerHand.AddCard(card, index: insertIndex);
                        MusicManager.PlaySound("Card_Draw_Hand");
                        if (PlayerHand.Cards.Count() > 7)
                        {
                            PlayerHand.ScrollStepLeft();
                        }
                    }
                    if (PlayerDrawedCard != null)
                    {
                        foreach (Func<Card, IEnumerator> c in PlayerDrawedCard.GetInvocationList())
                        {
                            yield return c(card);
                        }
                    }
                }
                else
                {
                    if (!triggeredOnDraw || !isSinge)
                    {
                        NPCHand.AddCard(card);
                    }
                    if (NPCDrawedCard != null)
                    {
                        foreach (Func<Card, IEnumerator> c in NPCDrawedCard.GetInvocationList())
                        {
                            yield return c(card);
                        }
                    }
                }
                // Costs and labels are refreshed after each card, so later draw effects and
                // handlers see current values.
                UpdateAllCardCosts();
                UpdateAllCardLabels();
                card.Play_Default_Animation();
                // Temporary cards are freed whether or not they were put in a hand.
                if (isSinge)
                {
                    card.GetParent().RemoveChild(card);
                    card.QueueFree();
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Cards are taken from the other side's hand. Before the NPC steals, queued player cards go
    /// back into PlayerHand so they can be stolen. Fewer than amount cards are stolen if the hand
    /// runs out; a null result is skipped.
    /// </summary>
    public IEnumerator StealCards(bool isPlayer, int amount)
    {
        if (!isPlayer)
        {
            // unqueue cards in play queue, this isn't really settled yet.
            ClearPlayCardQueue();
        }
        CardPile hand = isPlayer ? NPCHand : PlayerHand;
        List<Card> cards = new();
        for (int i = 0; i < amount; i++)
        {
            Card c = hand.DrawRandomCardIfAny();
            if (c != null)
            {
                cards.Add(c);
                // The cost is recomputed for the new owner before the animation shows it.
                c.UpdateCardCost(this, isPlayer);
            }
        }
        if (isPlayer && cards.Any())
        {
            PlayerStoleCardsDuringThisMatch += cards.Count;
            // The count adds up across steals, so stealing 3 and then 2 reaches 5. Progress is
            // then called again on every later steal as well.
            if (PlayerStoleCardsDuringThisMatch >= 5)
            {
                Achievement.StealFiveOrMoreCardsDuringAMatch.Progress();
            }
        }
        yield return StealCards(cards, isPlayer);
    }
    /// <summary>
    /// Each draw may reshuffle the discard pile on its own. Empty draws are dropped, so the
    /// animation may get fewer than amount cards.
    /// </summary>
    public IEnumerator DrawCardsPlayer(int amount)
    {
        List<Card> cards = new();
        for (int i = 0; i < amount; i++)
        {
            Card card = null;
            yield return DrawCard(PlayerDraw, PlayerDiscard, c => card = c);
            if (card != null)
            {
                cards.Add(card);
            }
        }
        yield return DrawCardsPlayer(cards);
    }
    void SetGameSpeed(float speed)
    {
        GameSettings.Instance.GameSpeed = speed;
    }
    /// <summary>
    /// The callback is not invoked when the pile is empty, so the caller's variable stays null.
    /// </summary>
    public IEnumerator DrawCard(CardPile draw, Action<Card>? onCardDraw = null)
    {
        // no need to reshuffle, we're drawing directly from discard.
        if (draw.Cards.Any())
        {
            Card card = draw.DrawCard();
            onCardDraw?.Invoke(card);
        }
        yield break;
    }
    /// <summary>
    /// If the draw pile is still empty after the reshuffle, nothing is drawn and the callback is
    /// not invoked.
    /// </summary>
    public IEnumerator DrawCard(CardPile draw, CardPile discard, Action<Card>? onCardDraw = null)
    {
        if (!draw.Cards.Any())
        {
            ResuffleDiscardDeckToDrawDeck(draw, discard);
        }
        if (draw.Cards.Any())
        {
            Card card = draw.DrawCard();
            onCardDraw?.Invoke(card);
        }
        yield break;
    }
    /// <summary>
    /// The card is added straight to hand, without animation, draw effects or draw handlers.
    /// </summary>
    public IEnumerator DrawCard(CardPile hand, CardPile draw, CardPile discard, Action<Card>? onCardDraw = null)
    {
        if (!draw.Cards.Any())
        {
            ResuffleDiscardDeckToDrawDeck(draw, discard);
        }
        if (draw.Cards.Any())
        {
            Card card = draw.DrawCard();
            onCardDraw?.Invoke(card);
            hand.AddCard(card);
        }
        yield break;
    }
    IEnumerator WaitForPlayerToChooseCandyOrCard()
    {


        // The tutorial is started as a separate coroutine and not awaited, so the popup appears at
        // the same time.
        CoroutineRunner.Run(TutorialRunner.TryRun("Combat-CardOrCandy", this, null));

        GD.Print("Show turn start");

        // user selects either card or candy
        _playerTurnPhase = PlayerTurnPhase.SelectCardOrCandy;
        _blur.Visible = true;
        _turnStartPopup.Selected = false;
        _turnStartPopup.CandyButton.Disabled = false;
        _turnStartPopup.CardButton.Disabled = false;
        _turnStartPopup.Show();
        _turnStartPopup.AdjustButtonPositionsBasedOnTextLength();
        _turnStartPopup.InitAnimations();
        // The loop waits both for a choice and for the popup's animation to finish, so the popup
        // is not hidden mid-animation.
        while (!_turnStartPopup.Selected || _turnStartPopup.IsPlayingAnimation())
        {
            yield return null;
        }
        _turnStartPopup.Hide();
        _blur.Visible = false;
    }

    void DrawPlayerCard()
    {
        // RandiRange is inclusive, so one to three cards are drawn. The coroutine is started
        // without waiting for it.
        CoroutineRunner.Run(DrawCardsPlayer(RunInfo.RNG.RandiRange(1, 3)));
    }
    public IEnumerator TriggerItem(Item itemInstance, IEnumerator onTrigger)
    {
        yield return itemInstance.PlayTriggerAnimation();
        yield return onTrigger;
    }
    public IEnumerator ResetStreak(Source source)
    {
        // Adding the negative of the current count brings each area's streak to zero; for example,
        // 3 player streak counters get -3 added.
        yield return AddCounters(new StreakCounter(Counter.Area.Global), -GetCounterCountOfType<StreakCounter>(Counter.AreaFlags.Global), source, true);
        yield return AddCounters(new StreakCounter(Counter.Area.Player), -GetCounterCountOfType<StreakCounter>(Counter.AreaFlags.Player), source, true);
        yield return AddCounters(new StreakCounter(Counter.Area.Opponent), -GetCounterCountOfType<StreakCounter>(Counter.AreaFlags.Opponent), source, true);
    }
    public Character GetCharacter(bool isPlayer)
    {
        if (!isPlayer)
        {
            return _opponentCharacter;
        }
        return _playerCharacter;
    }
    /// <summary>
    /// Yields lazily: hand cards first, then queued cards in queue order.
    /// </summary>
    public IEnumerable<Card> GetPlayerHandAndPlayQueueCards()
    {
        foreach (var c in PlayerHand.Cards)
        {
            yield return c;
        }
        foreach (var c in _playCardsQueue)
        {
            yield return c;
        }
    }
    public void ClearPlayCardQueue()
    {
        // Queued cards go back into PlayerHand in dequeue order until the queue is empty.
        while (_playCardsQueue.TryDequeue(out var cardInQueue))
        {
            PlayerHand.AddCard(cardInQueue);
        }
    }
    public bool IsCardInPlayQueue(Card c)
    {
        return _playCardsQueue.Contains(c);
    }
}
