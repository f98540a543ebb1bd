/*
 * Runs the recycling event: random cards from the player's deck are dealt into a hand, and playing
 * one removes it from the deck. InitializeEvent deals the cards and subscribes to each card's
 * RequestPlay. OnRequestPlay removes the card and chains its animations in a coroutine ending in
 * CheckEventComplete, which finishes the event or re-enables the decline button. OnEventCompleted
 * raises EventCompleted once per initialization.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class RecyclingCenter : Control, IEvent, IView
{
	[Export]
	public TopBar TopBar;
	[Export]
	public Hand Hand;
	[Export]
	public Label Label;
	[Export]
	public TextureButton NoThanks;

	/// <summary>
	/// Recycles still allowed; decremented per played card, and the event ends at zero.
	/// </summary>
	private int _quantityToRecycle;
	private bool _retainStickers;
	/// <summary>
	/// Guards OnEventCompleted so cleanup and the event fire once; reset by InitializeEvent.
	/// </summary>
	private bool _eventCompleted;

	public override void _Ready()
	{
		NoThanks.Pressed += OnNoThanksPressed;
	}

	private void OnNoThanksPressed()
	{
		OnEventCompleted();
	}

	public event Action EventCompleted;
	
	public void InitializeEvent(string poolId, string[] parameters)
	{
		_eventCompleted = false;
		var cardsToChooseFrom = new List<Card>();
		cardsToChooseFrom.AddRange(RunInfo.PlayerCards);
		
		// parameters[0] is how many cards are dealt, parameters[1] how many may be recycled,
		// raised to at least 1.
		var amountOfCards = int.Parse(parameters[0]);
		_quantityToRecycle = Mathf.Max(1,int.Parse(parameters[1]));

		Hand.CardsAreHidden = false;
		
		for (int i = 0; i < amountOfCards; i++)
		{
			// Drawing from a shrinking copy of the deck deals distinct cards without touching
			// RunInfo.PlayerCards.
			var randomIndex = RunInfo.RNG.RandiRange(0, cardsToChooseFrom.Count - 1);
			var card = cardsToChooseFrom[randomIndex];
			cardsToChooseFrom.Remove(card);
			Hand.AddCard(card);
			card.SetEditMode(false);
			card.SetInputEnabled(true);
			card.SetSelectable(false);
			card.Play_Default_Animation();
			card.Visible = true;
			card.RequestPlay += OnRequestPlay;
		}
		
		if (!TutorialRunner.HasCompletedCheckpoint("RecycleCenter-1") && TranslationServer.Singleton.GetLocale() == "en")
			TutorialRunner.Running = true;

		CoroutineRunner.Enqueue(TutorialRunner.TryRun("RecycleCenter-1",this));
		CoroutineRunner.Enqueue(TutorialRunner.TryRun("RecycleCenter-2",this,() =>
		{
			TutorialRunner.Running = false;
		}));
	}

	public override void _Process(double delta)
	{
		foreach (var card in Hand.Cards)
		{
			card.SetHighlighted(card.IsOverPlayArea);
		}

		Label.Text = Hand.Cards.Any(c => c.IsOverPlayArea) ? Utu.Tr("RECYCLING_CENTER_TITLE_QUESTION") : Utu.Tr("RECYCLING_CENTER_TITLE2", _quantityToRecycle);
	}

	private void OnRequestPlay(Card c)
	{
		if (_quantityToRecycle <= 0)
		{
			GD.Print("Already recycled everything!");
			return;
		}

		// Declining is hidden while the animation runs; CheckEventComplete restores it if more
		// recycles remain.
		NoThanks.Disabled = true;
		NoThanks.GetParent<Control>().Visible = false;

		_quantityToRecycle--;
		if (_retainStickers)
		{
			foreach (var s in c.GetStickersData().ToList())
			{
				RunInfo.StickerBook.AddSticker(s.sticker, s.data);
			}
		}

		c.SetInputEnabled(false);
		c.SetEditMode(false);
		c.SetInputAreaMode(Card.InputAreaMode.None);
		// Global scale and position are captured before leaving the hand and copied back after
		// reparenting, so the card keeps its size and place while it animates away.
		var scale = c.GetGlobalScale();
		var pos = c.GlobalPosition;
		c.Reparent(Hand.GetParent());
		c.Position = pos;
		c.PivotOffset = Vector2.Zero;
		c.Scale = scale;
		Hand.RemoveCard(c);
		RunInfo.PlayerCards.Remove(c);
		if (c.GetStickerCount() >= 3)
		{
			Achievement.RecycleACardWith3OrMoreStickers.Progress();
		}

		var animations = new List<System.Collections.IEnumerator>();
		var stickers = c.GetAllStickers().ToArray();

		if (_retainStickers)
		{
			foreach (var s in stickers)
			{
				var pos2 = s.GlobalPosition;
				TopBar.PrepareAnimateSticker(s);
				s.GlobalPosition=pos2;
			}

			animations.AddRange(stickers.Select(s => this.TopBar.AnimateStickerGained(s,true)));
		}

		// Stickers fly to the top bar only when retained; then the card's disappearance waits 0.75
		// s so they lift off first.
		var anyStickers = _retainStickers && stickers.Any();

		System.Collections.IEnumerator Disappear(float delaySeconds)
		{
			if (delaySeconds > 0)
				yield return new WaitForSeconds(delaySeconds);
			
			c.AnimationPlayer.Play("Card_AnimationLibrary/Card_Disappear_Animation");
			// Waits until the disappear animation finishes or is replaced, or the card or its
			// player is freed.
			while (IsInstanceValid(c) && IsInstanceValid(c.AnimationPlayer) 
			       && c.AnimationPlayer.IsPlaying() 
			       && c.AnimationPlayer.CurrentAnimation == "Card_AnimationLibrary/Card_Disappear_Animation")
			{
				yield return null;
			}
		}
		
		animations.Add(Disappear(anyStickers ? 0.75f : 0f));

		System.Collections.IEnumerator Run()
		{
			if (animations.Any())
			{
				if (anyStickers)
				{
					yield return new WaitForSeconds(0.25f);

					foreach (var s in stickers)
					{
						s.ShadowDrag();
					}
					MusicManager.PlaySound("RecycleCenter_Sticker");
				
					yield return new WaitForSeconds(0.25f);
				}

				yield return CoroutineRunner.WaitAll(animations.ToArray());
			}

			CheckEventComplete();
		}
		
		CoroutineRunner.Run(Run());
	}

	private void CheckEventComplete()
	{
		// The hand can run out before the quota does, e.g. dealing 2 cards with 3 recycles
		// allowed.
		if (_quantityToRecycle <= 0 || !Hand.Cards.Any())
		{
			OnEventCompleted();
		}
		else
		{
			NoThanks.Disabled = false;
			NoThanks.GetParent<Control>().Visible = true;
		}
		
	}

	private void OnEventCompleted()
	{
		if (_eventCompleted)
			return;
		_eventCompleted = true;
		TutorialRunner.Running = false;
		foreach (var card in Hand.Cards)
		{
			// Unsubscribing before Hand.Clear keeps leftover cards from calling back into this
			// event.
			card.RequestPlay -= OnRequestPlay;
			card.SetHighlighted(false);
		}
		Hand.Clear();
		EventCompleted?.Invoke();
	}
}
