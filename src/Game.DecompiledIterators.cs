/*
 * Runs several Game coroutines as explicit IEnumerator state machines: adding counters, discarding
 * a whole hand, and letting the player choose cards to discard. Each MoveNext resumes from the
 * integer state and runs until it must wait. It stores what to wait on in current (an inner
 * IEnumerator, a WaitForSeconds, or null) and returns true, so the caller must keep driving it
 * until it returns false. Non-negative states are resume points, -1 means running, -2 means
 * disposed, and lower negatives mark an open inner enumerator that Dispose closes. Multicast
 * events on Game are walked handler by handler through their invocation lists, so each handler's
 * coroutine is yielded in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Godot;

public partial class Game : Control, IEvent, IView
{
	private sealed partial class AddCountersIterator<T> : IEnumerator<object>, IEnumerator, IDisposable where T : CounterResource
	{
		/// <summary>
		/// Lets every InterceptAddCounters handler yield and adjust the amount, updates the
		/// player's per-turn tally, creates the counter's visual if its type has none yet, yields
		/// AddQuantity, then checks achievements. It ends early, adding nothing, once the amount is
		/// zero.
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			// Any exception disposes the iterator before it is rethrown.
			try
			{
				Game game = thisGame;
				bool counterReady = false;
				switch (state)
				{
				case 0:
					state = -1;
					locals = new AddCountersLocals<T>();
					locals.game = thisGame;
					locals.counter = counter;
					// State -3 marks the intercept enumerator as open while the handlers are
					// walked.
					if (game.InterceptAddCounters != null)
					{
						// Splitting the delegate lets each handler's coroutine be yielded on its
						// own, and each handler sees the amount left by the one before.
						intercepts = game.InterceptAddCounters.GetInvocationList().Cast<Func<CounterResource, int, Source, (IEnumerator, InterceptAddCountersResult)>>().GetEnumerator();
						state = -3;
					}
					break;
				case 1:
					state = -3;
					// Resumed after an intercept's coroutine. If 3 were requested and the handler
					// returns 0, the next pass stops before anything is added.
					amount = interceptResult.Value.Item2.AdjustedCountersCount;
					interceptResult = null;
					break;
				case 2:
					state = -1;
					// Resumed after the new counter's setup coroutine. Only now is it subscribed,
					// registered under its type and parented to the effect bar.
					locals.existingCounter.QuantityDecremented += locals.onQuantityDecremented;
					locals.counters.Add(locals.counterType, locals.existingCounter);
					effectBar.Container.AddChild(locals.existingCounter);
					// Chicken egg, chicken and hen counters are pinned to container slots 0, 1 and
					// 2. Other types stay where AddChild placed them.
					switch (locals.counter)
					{
					case ChickenEggCounter _:
						locals.existingCounter.GetParent().MoveChild(locals.existingCounter, 0);
						break;
					case ChickenCounter _:
						locals.existingCounter.GetParent().MoveChild(locals.existingCounter, 1);
						break;
					case HenCounter _:
						locals.existingCounter.GetParent().MoveChild(locals.existingCounter, 2);
						break;
					}
					// Skips the intercept and creation steps, so the code after the switch goes
					// straight to AddQuantity.
					counterReady = true;
					break;
				case 3:
					state = -1;
					// Resumed after AddQuantity, so cost updates and achievement thresholds read
					// the new totals.
					game.CheckUpdateCardCosts(locals.counter);
					if (game.PlayerItems.AllItems.Any((Item x) => x.ItemId == Utils.ItemId.JackOLantern.ToString()) && game.GetCounterCountOfType<SpiderWebCounter>(Counter.AreaFlags.Player) >= 5)
					{
						Achievement.HaveJackOLanternAndFiveSpiders.Progress();
					}
					if (game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.Player) >= 50)
					{
						Achievement.HaveAtLeast50ShieldTokens.Progress();
					}
					if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) >= 5)
					{
						Achievement.Have5OrMoreCatTokensOnOpponentSide.Progress();
					}
					return false;
				default:
					return false;
				}
				if (!counterReady)
				{
					if (intercepts != null)
					{
						// Each remaining intercept runs only while the amount is non-zero, so a
						// handler that drops it to 0 ends the coroutine.
						if (intercepts.MoveNext())
						{
							Func<CounterResource, int, Source, (IEnumerator, InterceptAddCountersResult)> intercept = intercepts.Current;
							if (amount == 0)
							{
								DisposeIntercepts();
								return false;
							}
							// A null handler would leave interceptResult null, and reading Item1
							// would then throw.
							interceptResult = intercept?.Invoke(locals.counter, amount, source);
							current = interceptResult.Value.Item1;
							state = 1;
							return true;
						}
						DisposeIntercepts();
						intercepts = null;
					}
					if (amount == 0)
					{
						return false;
					}
					// Only the player's turn is tallied, keyed by area and token id. Adding 4 and
					// then 6 snowflakes in one turn reaches 10 and progresses the achievement.
					if (game._turn == Turn.Player)
					{
						TokenKey key = new TokenKey
						{
							Area = locals.counter.Area,
							TokenId = locals.counter.Id
						};
						game._playerTurnTokenChangeTracker.TryAdd(key, 0);
						int turnTotal = game._playerTurnTokenChangeTracker[key] += amount;
						if (locals.counter.Id == "Snowflake" && turnTotal >= 10)
						{
							Achievement.AddTenSnowflakesDuringSingleTurn.Progress();
						}
					}
					// Each area keeps a dictionary keyed by concrete counter type, and Add throws
					// on a duplicate key, so an area holds at most one node per type.
					locals.counters = locals.counter.Area switch
					{
						Counter.Area.Global => game._sharedCounters,
						Counter.Area.Player => game._playerCounters,
						Counter.Area.Opponent => game._opponentCounters,
						_ => throw new ArgumentOutOfRangeException()
					};
					// The global area uses the effect bar registered under both player flags
					// combined.
					effectBar = locals.counter.Area switch
					{
						Counter.Area.Global => game._effectBars[PlayerFlags.Player | PlayerFlags.Opponent],
						Counter.Area.Player => game._effectBars[PlayerFlags.Player],
						Counter.Area.Opponent => game._effectBars[PlayerFlags.Opponent],
						_ => throw new ArgumentOutOfRangeException()
					};
					locals.counterType = locals.counter.GetType();
					// With no counter of this type, a non-positive amount stops here. Otherwise
					// the visual is created and its setup coroutine yielded, with registration
					// done on resume in state 2.
					if (!locals.counters.TryGetValue(locals.counterType, out locals.existingCounter))
					{
						if (amount <= 0)
						{
							return false;
						}
						(Counter, IEnumerator) visual = locals.counter.CreateVisualRepresentation(game);
						locals.existingCounter = visual.Item1;
						current = visual.Item2;
						state = 2;
						return true;
					}
				}
				// Reached for an existing counter or a freshly registered one.
				current = locals.existingCounter.AddQuantity(amount, triggerEffects);
				state = 3;
				return true;
			}
			catch
			{
				((IDisposable)this).Dispose();
				throw;
			}
		}

		/// <summary>
		/// Sets state back to -1 before disposing the intercept enumerator.
		/// </summary>
		private void DisposeIntercepts()
		{
			state = -1;
			intercepts?.Dispose();
		}

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		/// <summary>
		/// Restarting is not supported; a new iterator must be created.
		/// </summary>
		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}
	}

	/// <summary>
	/// Discards every card from one side's hand, and for the player also the cards in the play
	/// queue. For each card it runs the discard effects, then every discard handler, then
	/// onDiscard, before moving to the next card.
	/// </summary>
	private sealed class DiscardAllCardsIterator : IEnumerator<object>, IEnumerator, IDisposable
	{
		/// <summary>
		/// 0 means start, 1 means after discard effects, and 2 or 3 means after a player or
		/// opponent handler. -3 and -4 mean that side's handler enumerator is open.
		/// </summary>
		private int state;

		private object current;

		public bool isPlayer;

		public Game thisGame;

		private DiscardAllCardsLocals locals;

		public Action<Card> onDiscard;

		private CardPile hand;

		private CardPile discardPile;

		/// <summary>
		/// A snapshot taken at start, so iteration is unaffected when cards leave the hand
		/// mid-loop.
		/// </summary>
		private Card[] cards;

		private int index;

		private Card card;

		private IEnumerator<Func<Card, IEnumerator>> handlers;

		[DebuggerHidden]
		public DiscardAllCardsIterator(int initialState)
		{
			state = initialState;
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			// Closes the handler enumerator only in the states where it is open.
			switch (state)
			{
			case -3:
			case 2:
				try
				{
				}
				finally
				{
					DisposePlayerHandlers();
				}
				break;
			case -4:
			case 3:
				try
				{
				}
				finally
				{
					DisposeOpponentHandlers();
				}
				break;
			}
			locals = default(DiscardAllCardsLocals);
			hand = null;
			discardPile = null;
			cards = null;
			card = null;
			handlers = null;
			state = -2;
		}

		bool IEnumerator.MoveNext()
		{
			try
			{
				int resume = state;
				Game game = thisGame;
				switch (resume)
				{
				case 0:
				{
					state = -1;
					locals.isPlayer = isPlayer;
					locals.game = thisGame;
					if (locals.isPlayer)
					{
						// For the player, the play queue is cleared before the snapshot is taken.
						game.ClearPlayCardQueue();
					}
					Card[] array = ((!locals.isPlayer) ? game.NPCHand.Cards.ToArray() : game.GetPlayerHandAndPlayQueueCards().ToArray());
					this.hand = ((!locals.isPlayer) ? game.NPCHand : game.PlayerHand);
					this.discardPile = ((!locals.isPlayer) ? game.NPCDiscard : game.PlayerDiscard);
					cards = array;
					index = 0;
					break;
				}
				case 1:
					state = -1;
					break;
				case 2:
					state = -3;
					break;
				case 3:
					state = -4;
					break;
				default:
					return false;
				}
				// These flags pick where the loop body resumes: 1 continues right after the
				// discard effects, and 2 or 3 continue walking the handlers.
				bool addToDiscard = resume == 1;
				bool runHandlers = resume == 2 || resume == 3;
				while (true)
				{
					if (!addToDiscard && !runHandlers)
					{
						if (index >= cards.Length)
						{
							cards = null;
							return false;
						}
						card = cards[index];
						// A snapshot card that IsStillInHand rejects is skipped without any
						// discard work.
						if (!game.IsStillInHand(card, ref locals))
						{
							index++;
							continue;
						}
						if (locals.isPlayer && game.IsCardInPlayQueue(card))
						{
							game.ClearPlayCardQueue();
						}
						hand.RemoveCard(card);
						card.SetSelected(value: false);
						card.SetSelectable(value: false);
						// The card reaches the discard pile only after its effects coroutine, on
						// resume in state 1.
						if (card.HasDiscardEffects())
						{
							current = game.PlayCard(card, locals.isPlayer, Card.PlayCardMode.DiscardEffectsOnly);
							state = 1;
							return true;
						}
						addToDiscard = true;
					}
					if (addToDiscard)
					{
						addToDiscard = false;
						discardPile.AddCard(card);
						card.ResetHoldableStates();
						// Only the discarding side's event is walked. State -3 or -4 records which
						// side, for Dispose and the resume code.
						if (locals.isPlayer && game.PlayerDiscardedCard != null)
						{
							handlers = game.PlayerDiscardedCard.GetInvocationList().Cast<Func<Card, IEnumerator>>().GetEnumerator();
							state = -3;
							runHandlers = true;
						}
						else if (!locals.isPlayer && game.OpponentDiscardedCard != null)
						{
							handlers = game.OpponentDiscardedCard.GetInvocationList().Cast<Func<Card, IEnumerator>>().GetEnumerator();
							state = -4;
							runHandlers = true;
						}
					}
					if (runHandlers)
					{
						// State still holds -3 or -4 here, which decides whether the resume state
						// is 2 or 3.
						bool playerHandlers = state == -3;
						if (handlers.MoveNext())
						{
							Func<Card, IEnumerator> handler = handlers.Current;
							current = handler?.Invoke(card);
							state = (playerHandlers ? 2 : 3);
							return true;
						}
						if (playerHandlers)
						{
							DisposePlayerHandlers();
						}
						else
						{
							DisposeOpponentHandlers();
						}
						handlers = null;
						runHandlers = false;
					}
					// onDiscard fires once per card, after all of that card's handlers have
					// finished.
					onDiscard?.Invoke(card);
					card = null;
					index++;
				}
			}
			catch
			{
				((IDisposable)this).Dispose();
				throw;
			}
		}

		/// <summary>
		/// Both helpers set state to -1 before disposing, so a later Dispose does not close the
		/// enumerator twice.
		/// </summary>
		private void DisposePlayerHandlers()
		{
			state = -1;
			handlers?.Dispose();
		}

		private void DisposeOpponentHandlers()
		{
			state = -1;
			handlers?.Dispose();
		}

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}
	}

	/// <summary>
	/// Deals the given cards into a temporary hand, waits for the player's selection, and then
	/// discards the resulting list. Each discarded card gets its discard effects and discard
	/// handlers, and the play phase is restored if it is still the player's turn. With
	/// inverseSelection the list starts as all the cards and the button reads as draw.
	/// </summary>
	private sealed class PlayerDiscardCardsFromSelectionIterator : IEnumerator<object>, IEnumerator, IDisposable
	{
		/// <summary>
		/// 0 is start, 1 dealing, 2 waiting for selection, 3 after a short pause, 4 waiting on
		/// focus animations, 5 after discard effects, 6 after a handler. States -3 to -6 mark open
		/// enumerators.
		/// </summary>
		private int state;

		private object current;

		public Game thisGame;

		public StickerEffectResource stickerEffectResource;

		public int stickerQuantity;

		public int discardMin;

		public int discardMax;

		public bool inverseSelection;

		public List<Card> cards;

		private DiscardSelectionLocals selection;

		public Action<Card> onDiscard;

		private List<Card>.Enumerator cardEnumerator;

		private IEnumerator<Card> focusCards;

		private Card card;

		private IEnumerator<Func<Card, IEnumerator>> handlers;

		[DebuggerHidden]
		public PlayerDiscardCardsFromSelectionIterator(int initialState)
		{
			state = initialState;
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			// States 5, 6, -5 and -6 hold the discard-list enumerator, and 6 or -6 also hold a
			// handler enumerator, which the nested finally closes first.
			switch (state)
			{
			case -3:
			case 1:
				try
				{
				}
				finally
				{
					FinishDealing();
				}
				break;
			case -4:
			case 4:
				try
				{
				}
				finally
				{
					FinishFocusWait();
				}
				break;
			case -5:
			case 5:
			case -6:
			case 6:
				try
				{
					if (state == -6 || state == 6)
					{
						try
						{
						}
						finally
						{
							FinishHandlers();
						}
					}
				}
				finally
				{
					FinishDiscarding();
				}
				break;
			}
			selection = null;
			cardEnumerator = default(List<Card>.Enumerator);
			focusCards = null;
			card = null;
			handlers = null;
			state = -2;
		}

		bool IEnumerator.MoveNext()
		{
			try
			{
				int resume = state;
				Game game = thisGame;
				if (resume < 0 || resume > 6)
				{
					return false;
				}
				// The resume ranges fall through: a fresh start runs dealing, waiting and
				// discarding in order, and each later state skips the blocks before it.
				if (resume <= 1)
				{
					if (resume == 0)
					{
						state = -1;
						selection = new DiscardSelectionLocals();
						selection.game = thisGame;
						selection.stickerEffectResource = stickerEffectResource;
						selection.stickerQuantity = stickerQuantity;
						selection.discardMin = discardMin;
						selection.discardMax = discardMax;
						selection.inverseSelection = inverseSelection;
						// Entering the discard phase hides cancel and disables End Turn until the
						// last step re-enables it.
						game._playerTurnPhase = PlayerTurnPhase.Discard;
						game._discardSelection.CancelButton.GetParentControl().Visible = false;
						game.EndTurnButton.SetDisable(disabled: true);
						selection.waitForSelection = true;
						// The temporary hand copies the player hand's scale and horizontal hover
						// offsets but uses its own vertical offsets.
						PackedScene packedScene = GD.Load<PackedScene>("res://Core/Hand/Hand.tscn");
						selection.hand = packedScene.Instantiate<Hand>();
						game._playerDiscardHandPoint.AddChild(selection.hand);
						selection.hand.Scale = game.PlayerHand.Scale;
						selection.hand.HoverOffset = new Vector2(game.PlayerHand.HoverOffset.X, -150f);
						selection.hand.NormalViewHoverOffset = new Vector2(game.PlayerHand.NormalViewHoverOffset.X, -15f);
						cardEnumerator = cards.GetEnumerator();
					}
					state = -3;
					// Deals one card per 0.1 second pause.
					if (cardEnumerator.MoveNext())
					{
						Card dealtCard = cardEnumerator.Current;
						selection.hand.AddCard(dealtCard);
						current = new WaitForSeconds(0.1f, true);
						state = 1;
						return true;
					}
					FinishDealing();
					cardEnumerator = default(List<Card>.Enumerator);
					game._discardSelection.Button.Text = ((!selection.inverseSelection) ? Utu.Tr("DISCARDSELECTION_DISCARD") : Utu.Tr("DISCARDSELECTION_DRAW"));
					game._discardSelection.Visible = true;
					selection.cardsToDiscard = ((!selection.inverseSelection) ? new List<Card>() : new List<Card>(cards));
					selection.selectionCount = 0;
					selection.UpdateDescriptions();
					selection.hand.SetCardsSelectable(selectable: true);
					foreach (Card card3 in selection.hand.Cards)
					{
						card3.SelectionChanged += selection.OnSelectionChanged;
						card3.Play_Default_Animation();
						card3.Visible = true;
					}
					game._discardSelection.OnDiscardPressed += selection.OnDiscardPressed;
				}
				if (resume <= 2)
				{
					state = -1;
					// Polls waitForSelection, yielding null at state 2 until it turns false.
					if (selection.waitForSelection)
					{
						current = null;
						state = 2;
						return true;
					}
					game._discardSelection.OnDiscardPressed -= selection.OnDiscardPressed;
					foreach (Card card4 in selection.hand.Cards)
					{
						card4.SelectionChanged -= selection.OnSelectionChanged;
						card4.SetSelected(value: false);
						card4.SetSelectable(value: false);
					}
					current = game.WaitForSeconds(0.1f);
					state = 3;
					return true;
				}
				if (resume <= 4)
				{
					if (resume == 3)
					{
						state = -1;
						// onDiscard runs for every listed card before any card is removed or has
						// effects played.
						foreach (Card item in selection.cardsToDiscard)
						{
							onDiscard?.Invoke(item);
						}
						for (int num2 = selection.cardsToDiscard.Count - 1; num2 >= 0; num2--)
						{
							Card discarded = selection.cardsToDiscard[num2];
							discarded.SetSelected(value: false);
							discarded.SetSelectable(value: false);
							selection.hand.RemoveCard(discarded);
							// Cards with discard effects are moved to the focus point for display.
							if (discarded.HasDiscardEffects())
							{
								game._cardFocusPoint.AddCard(discarded, false);
								discarded.Play_Focus_Animation();
							}
						}
						// The temporary hand is detached, emptied and freed.
						game._playerDiscardHandPoint.RemoveChild(selection.hand);
						selection.hand.SetCardsSelectable(selectable: false);
						selection.hand.Clear();
						selection.hand.QueueFree();
						foreach (Card item2 in game._cardFocusPoint.AllCards())
						{
							item2.Visible = true;
							item2.Play_Focus_Animation();
						}
						focusCards = game._cardFocusPoint.AllCards().GetEnumerator();
					}
					state = -4;
					// Resuming at 4 rechecks the card whose animation was still playing.
					if (resume == 4)
					{
						if (card.AnimationPlayer.IsPlaying())
						{
							current = null;
							state = 4;
							return true;
						}
						card = null;
					}
					// Waits, one card at a time, until every focus card's animation has stopped.
					while (focusCards.MoveNext())
					{
						card = focusCards.Current;
						if (card.AnimationPlayer.IsPlaying())
						{
							current = null;
							state = 4;
							return true;
						}
						card = null;
					}
					FinishFocusWait();
					focusCards = null;
					// The discard list reuses cardEnumerator, with state -5 marking it as open.
					cardEnumerator = selection.cardsToDiscard.GetEnumerator();
					state = -5;
				}
				bool addToDiscard = resume == 5;
				bool runHandlers = resume == 6;
				while (true)
				{
					if (!addToDiscard && !runHandlers)
					{
						if (!cardEnumerator.MoveNext())
						{
							break;
						}
						card = cardEnumerator.Current;
						card.SetSelected(value: false);
						card.SetSelectable(value: false);
						if (card.HasDiscardEffects())
						{
							current = game.PlayCard(card, isPlayer: true, Card.PlayCardMode.DiscardEffectsOnly);
							state = 5;
							return true;
						}
						addToDiscard = true;
					}
					if (addToDiscard)
					{
						addToDiscard = false;
						state = -5;
						game.PlayerDiscard.AddCard(card);
						card.ResetHoldableStates();
						if (game.PlayerDiscardedCard != null)
						{
							handlers = game.PlayerDiscardedCard.GetInvocationList().Cast<Func<Card, IEnumerator>>().GetEnumerator();
							runHandlers = true;
						}
					}
					if (runHandlers)
					{
						// State -6 marks the handler enumerator as open. FinishHandlers returns to
						// -5 because the list enumerator stays open.
						state = -6;
						if (handlers.MoveNext())
						{
							Func<Card, IEnumerator> handler = handlers.Current;
							current = handler?.Invoke(card);
							state = 6;
							return true;
						}
						FinishHandlers();
						handlers = null;
						runHandlers = false;
					}
					card = null;
				}
				// Refreshes costs and labels, and returns to PlayCards with End Turn enabled only
				// if it is still the player's turn.
				FinishDiscarding();
				cardEnumerator = default(List<Card>.Enumerator);
				game.UpdateAllCardCosts();
				game.UpdateAllCardLabels();
				if (game._turn == Turn.Player)
				{
					game._playerTurnPhase = PlayerTurnPhase.PlayCards;
					game.EndTurnButton.SetDisable(disabled: false);
				}
				return false;
			}
			catch
			{
				((IDisposable)this).Dispose();
				throw;
			}
		}

		private void FinishDealing()
		{
			state = -1;
			cardEnumerator.Dispose();
		}

		private void FinishFocusWait()
		{
			state = -1;
			focusCards?.Dispose();
		}

		private void FinishDiscarding()
		{
			state = -1;
			cardEnumerator.Dispose();
		}

		/// <summary>
		/// Returns to -5 rather than -1, since the discard-list enumerator remains open.
		/// </summary>
		private void FinishHandlers()
		{
			state = -5;
			handlers?.Dispose();
		}

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		[DebuggerHidden]
		void IEnumerator.Reset()
		{
			throw new NotSupportedException();
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}
	}

	private sealed partial class DiscardCardsFromHandIterator : IEnumerator<object>, IEnumerator, IDisposable
	{
		/// <summary>
		/// -3 and 5 mark firstEnumerator as open. -4, -5, 6 and 7 mark the discard enumerator as
		/// open, and -5 and 7 also mark the handler enumerator.
		/// </summary>
		private int state;

		private object current;

		public Game thisGame;

		public Action onCancel;

		public int discardMax;

		public Action<int, List<Card>, int, int> updateDescriptions;

		public int stickerQuantity;

		public int discardMin;

		private DiscardFromHandLocals locals;

		public bool allowCancel;

		public Action<Card> onDiscard;

		private Vector2 ela;

		private Vector2 elb;

		private Vector2 elc;

		private Vector2 eld;

		private Vector2 ele;

		private float elf;

		private float elg;

		private IEnumerator<Card> firstEnumerator;

		private Card card;

		private List<Card>.Enumerator discardEnumerator;

		private IEnumerator<Func<Card, IEnumerator>> handlers;

		[DebuggerHidden]
		public DiscardCardsFromHandIterator(int initialState)
		{
			state = initialState;
		}

		[DebuggerHidden]
		void IDisposable.Dispose()
		{
			// Handlers close before the discard enumerator, because that one is disposed in the
			// outer finally.
			switch (state)
			{
			case -3:
			case 5:
				try
				{
				}
				finally
				{
					FinishFirstEnumerator();
				}
				break;
			case -5:
			case -4:
			case 6:
			case 7:
				try
				{
					if (state == -5 || state == 7)
					{
						try
						{
						}
						finally
						{
							FinishHandlers();
						}
					}
				}
				finally
				{
					FinishDiscarding();
				}
				break;
			}
			locals = null;
			firstEnumerator = null;
			card = null;
			discardEnumerator = default(List<Card>.Enumerator);
			handlers = null;
			state = -2;
		}
	}
}
