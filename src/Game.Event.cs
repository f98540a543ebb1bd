/*
 * Sets up a card match from the active run section and handles the match-side actions around it:
 * player card plays, popups, visual effects and lookups of field effects, counter bars and stars.
 * InitializeEvent reads the combat entry and fills in the opponent, the visuals, the bars, items,
 * decks and AI, then starts the TurnUpdate coroutine that drives the turns. A card play request
 * from the hand goes through OnPlayerRequestPlay, which rejects it, queues it in _playCardsQueue,
 * or starts a coroutine that pays its candy cost and plays it. The fire and black-hole effects
 * instantiate particle scenes and free them once their particles have finished. MapFieldEffects
 * and MapCounterAreas fill the dictionaries that the lookups read, so they must run before any
 * lookup, and InitBattleAndTurnStartPopups must run before the portrait setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using Godot;

public partial class Game : Control, IEvent, IView
{

	/// <summary>
	/// Runs the whole discard flow from the hand and waits until it finishes.
	/// </summary>
	private IEnumerator PlayerHandDiscardCards(Action<Card> onDiscard, Action<int, List<Card>, int, int>updateDescriptions, int stickerQuantity, int discardMin, int discardMax, Card cardBeingResolved, Action onCancel, bool allowCancel)
	{
		// The parameter order differs from the callee's: updateDescriptions is passed after
		// discardMax here, so check both signatures when changing either one.
		yield return DiscardCardsFromHand(onDiscard, stickerQuantity, discardMin, discardMax, updateDescriptions, onCancel, allowCancel);
	}

	/// <summary>
	/// Resets music and dialogue points, then ends the match through Win, which also stops the
	/// match's coroutines before listeners of EventCompleted run.
	/// </summary>
	private void OnEventCompleted()
	{
		MusicManager.PlayMusic("Music_OutOfCombat");
		DialogueRunner.ClearDialoguePointsAndAnimations();
		Win();
	}

	
	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so this can run only once per instance. A node
	/// whose type does not match its cast is stored as null, and the type switches that read this
	/// map skip null entries.
	/// </summary>
	private void MapFieldEffects()
	{
		_specialFieldEffects.Add(SpecialFieldEffectType.Cat_Player, GetNode("%FieldEffectCat_Player") as Node2D);
		_specialFieldEffects.Add(SpecialFieldEffectType.Cat_Opponent, GetNode("%FieldEffectCat_Opponent") as Node2D);
		_specialFieldEffects.Add(SpecialFieldEffectType.CatPaw, GetNode("%FieldEffectCatPaw") as FieldEffect_CatPaw);
		_specialFieldEffects.Add(SpecialFieldEffectType.Snake_Player, FavBar.SnakeEffect_Player);
		_specialFieldEffects.Add(SpecialFieldEffectType.Snake_Opponent, FavBar.SnakeEffect_Opponent);
		_specialFieldEffects.Add(SpecialFieldEffectType.Dragon, GetNode("%VfxDragonFly") as Control);
		_specialFieldEffects.Add(SpecialFieldEffectType.Crocodile, GetNode("%Crocodile") as Control);
		_specialFieldEffects.Add(SpecialFieldEffectType.Shark, GetNode("%Shark") as Control);
	}

	/// <summary>
	/// PlayerFlags.Both maps to the global bar, not to both side bars. Any other flag combination
	/// has no entry.
	/// </summary>
	private void MapCounterAreas()
	{
		var playerCounter = GetNode("%CounterBar_Player") as CounterBar;
		var npcCounter = GetNode("%CounterBar_Opponent") as CounterBar;
		var globalCounter = GetNode("%CounterBar_Global") as CounterBar;

		_effectBars.Add(PlayerFlags.Player, playerCounter);
		_effectBars.Add(PlayerFlags.NPC, npcCounter);
		_effectBars.Add(PlayerFlags.Both, globalCounter);
	}

	/// <summary>
	/// A new list is built on each call. When both flags are set, player stars come before NPC
	/// stars.
	/// </summary>
	public List<FavPoint> GetStars(PlayerFlags flags = PlayerFlags.Both)
	{
		var stars = new List<FavPoint>();
		if (flags.HasFlag(PlayerFlags.Player))
		{
			stars.AddRange(_playerFavPointBar.Stars);
		}
		if (flags.HasFlag(PlayerFlags.NPC))
		{
			stars.AddRange(_npcFavPointBar.Stars);
		}

		return stars;
	}

	public List<FieldEffect_Fish> GetFish()
	{
		return _fishTank.GetVisibleFish();
	}

	/// <summary>
	/// Hidden effects and entries that are neither Control nor Node2D add nothing. The continue
	/// inside the switch moves on to the next dictionary entry. A visible effect uses the global
	/// position of its child marked %VFXSpawnLocation when it has one, and its own position
	/// otherwise.
	/// </summary>
	public List<Vector2> GetVisibleSpecialFieldEffectVFXSpawnLocations()
	{
		var list = new List<Vector2>();

		foreach (var effect in _specialFieldEffects.Values)
		{
			switch (effect)
			{
				case Control c:
					if (!c.Visible)
						continue;

					var location = c.GetNodeOrNull("%VFXSpawnLocation") as Control;
					list.Add(location != null ? location.GlobalPosition : c.GlobalPosition);
					break;
				case Node2D n:
					if (!n.Visible)
						continue;

					var location2d = n.GetNodeOrNull("%VFXSpawnLocation") as Node2D;
					list.Add(location2d != null ? location2d.GlobalPosition : n.GlobalPosition);
					break;
			}
		}

		return list;
	}

	public void CreateBlackHoleVFX(Vector2 position)
	{
		// A fresh instance is made on each call, so several black holes can exist at once. Each
		// one is freed by its own Wait coroutine.
		var _currentVfxBlackHole = _vfxBlackHole.Instantiate() as Node2D;
		AddChild(_currentVfxBlackHole);
		_currentVfxBlackHole.GlobalPosition = position;
		var particles = _currentVfxBlackHole.GetNode("GPUParticles2D") as GpuParticles2D;
		var shadow = _currentVfxBlackHole.GetNode("GPUParticles2D_Shadow") as GpuParticles2D;

		// Both particle systems run at the game speed, so the effect keeps pace with faster
		// settings.
		particles.SpeedScale = GameSettings.Instance.GameSpeed;
		shadow.SpeedScale = GameSettings.Instance.GameSpeed;
		
		particles.Emitting = true;
		shadow.Emitting = true;

		MusicManager.PlaySound("blackhole_appear");
		
		CoroutineRunner.Run(Wait());

		IEnumerator Wait()
		{
			// Only the main particles are polled. The first wait lasts until emission has stopped.
			while (particles.Emitting)
			{
				yield return null;
			}

			// Particles already emitted still live for one lifetime in real time, which is
			// Lifetime divided by SpeedScale. For example, Lifetime 2 at GameSpeed 2 gives a
			// further 1 second before the node is freed.
			var waitTime = particles.Lifetime * (1.0f / particles.SpeedScale);
			while (waitTime > 0.0f)
			{
				waitTime -= Coroutine.EngineGetProcessDeltaTime;
				yield return null;
			}
			
			_currentVfxBlackHole.QueueFree();
		}
	}

	/// <summary>
	/// A fire is spawned at each node, then at each control, then at each bare position. Only the
	/// nodes and controls are passed on as targets.
	/// </summary>
	public void BurnWithFire(IEnumerable<Vector2> positions, List<Node2D> nodes, List<Control> controls)
	{
		foreach (var node in nodes)
		{
			CreateFireVFXToPosition(node.GlobalPosition, node);
		}

		foreach (var control in controls)
		{
			CreateFireVFXToPosition(control.GlobalPosition, control);
		}
		foreach (var position in positions)
		{
			CreateFireVFXToPosition(position, null);
		}
	}
	
	public Control CreateFireVFXToPosition(Vector2 position, Node target = null)
	{
		
		var _currentVfxDragonFire = _vfxDragonFire.Instantiate() as VFX_Dragon_Fire;
		AddChild(_currentVfxDragonFire);

		// A Node2D target fills Target2D and a Control target fills TargetControl. A null target
		// or any other Node type sets neither.
		if (target is Node2D node2d)
		{
			_currentVfxDragonFire.Target2D = node2d;
		}

		if (target is Control c)
		{
			_currentVfxDragonFire.TargetControl = c;
		}
		
		_currentVfxDragonFire.GlobalPosition = position;
		var particles = _currentVfxDragonFire.GetNode("GPUParticles2D_Fire") as GpuParticles2D;
		var shadow = _currentVfxDragonFire.GetNode("GPUParticles2D_Fire_Shadow") as GpuParticles2D;

		particles.SpeedScale = GameSettings.Instance.GameSpeed;
		shadow.SpeedScale = GameSettings.Instance.GameSpeed;
		
		particles.Emitting = true;
		shadow.Emitting = true;

		CoroutineRunner.Run(Wait());

		IEnumerator Wait()
		{
			while (particles.Emitting)
			{
				yield return null;
			}

			var waitTime = particles.Lifetime * (1.0f / particles.SpeedScale);
			while (waitTime > 0.0f)
			{
				waitTime -= Coroutine.EngineGetProcessDeltaTime;
				yield return null;
			}
			
			_currentVfxDragonFire.QueueFree();
		}

		// The returned effect is queued for freeing once its particles finish, so callers should
		// not hold on to it past that point.
		return _currentVfxDragonFire;
	}
	
	public CounterBar GetEffectBar(PlayerFlags playerFlag)
	{
		// A flag combination that is not in the map throws KeyNotFoundException.
		return _effectBars[playerFlag];
	}

	/// <summary>
	/// Translates a counter area into the PlayerFlags key used for the bar lookup. Global maps to
	/// Both, and any unlisted area throws.
	/// </summary>
	CounterBar GetEffectBar(Counter.Area area) => GetEffectBar(area switch
	{
		Counter.Area.Global => PlayerFlags.Both,
		Counter.Area.Player => PlayerFlags.Player,
		Counter.Area.Opponent => PlayerFlags.NPC,
		_ => throw new ArgumentOutOfRangeException()
	});
	
	private CounterBar[] GetAllEffectBars()
	{
		return _effectBars.Values.ToArray();
	}

	public Turn GetTurn()
	{
		return _turn;
	}
	
	private void OnBackButtonPressed()
	{
		// Back does nothing until the match is over. After that it returns to the start scene.
		if (FavBar.IsMatchOver())
		{
			GetTree()?.ChangeSceneToFile("res://Core/StartScene/StartScene.tscn");
		}
	}

    public override void _ExitTree()
    {
		// Detaches the back handler when this node leaves the tree, so the event stops calling
		// into it.
		BackButton -= OnBackButtonPressed;
    }

    /// <summary>
    /// Each call attaches another pair of handlers to the buttons, so this should run once.
    /// </summary>
    private void InitCardOrCandyPopup()
	{
		_turnStartPopup = GetNode("%TurnStart") as CardOrCandyPopup;

		_turnStartPopup.CandyButton.Disabled = false;
		_turnStartPopup.CardButton.Disabled = false;
		_turnStartPopup.Selected = false;
		
		// Either choice runs its coroutine, marks the popup as selected and disables both buttons,
		// which allows one pick until the buttons are enabled again.
		_turnStartPopup.CandyButton.Pressed += () =>
		{
			CoroutineRunner.Run(AddCandy(1, true, true));
			_turnStartPopup.Selected = true;
			_turnStartPopup.CandyButton.Disabled = true;
			_turnStartPopup.CardButton.Disabled = true;
		};
		_turnStartPopup.CardButton.Pressed += () =>
		{
			CoroutineRunner.Run(DrawCardsPlayer(1));
			_turnStartPopup.Selected = true;
			_turnStartPopup.CandyButton.Disabled = true;
			_turnStartPopup.CardButton.Disabled = true;
		};
	}

	/// <summary>
	/// Each popup is created hidden and added as a child of the game. The portrait setters below
	/// write into these popups, so this must run first.
	/// </summary>
	private void InitBattleAndTurnStartPopups()
	{
		var suddenShowdownStart = GD.Load<PackedScene>("res://Art/UI/SuddenShowdown_Start.tscn");
		_suddenShowdownStart = suddenShowdownStart.Instantiate<SuddenShowdown_Start>();
		_suddenShowdownStart.Visible = false;
		AddChild(_suddenShowdownStart);
		
		var suddenShowdownCountdown = GD.Load<PackedScene>("res://Art/UI/SuddenShowdown_Countdown.tscn");
		_suddenShowdownCountdown = suddenShowdownCountdown.Instantiate<SuddenShowdown_Countdown>();
		_suddenShowdownCountdown.Visible = false;
		AddChild(_suddenShowdownCountdown);
        
        var playerTurnChange = GD.Load<PackedScene>("res://Art/UI/TurnChange_Player_EN.tscn");
		_playerTurnChangePopup = playerTurnChange.Instantiate() as TurnChangePopup;
		_playerTurnChangePopup.Visible = false;
		_playerTurnChangePopup.IsPlayer = true;
		AddChild(_playerTurnChangePopup);
		
		var opponentTurnChange = GD.Load<PackedScene>("res://Art/UI/TurnChange_Opponent_EN.tscn");
		_opponentTurnChangePopup = opponentTurnChange.Instantiate() as TurnChangePopup;
		_opponentTurnChangePopup.Visible = false;
		_opponentTurnChangePopup.IsPlayer = false;
		AddChild(_opponentTurnChangePopup);

		var battleStart = GD.Load<PackedScene>("res://Art/UI/BattleStart_EN.tscn");
		_battleStartPopup = battleStart.Instantiate() as BattleStart;
		_battleStartPopup.Visible = false;
		AddChild(_battleStartPopup);
	}

	private void OnPlayerHandCardRemoved(Card card)
	{
		// Removing the handler keeps a card that has left the hand from starting plays through
		// this handler.
		card.RequestPlay -= OnPlayerRequestPlay;
	}

	private void OnPlayerHandCardAdded(Card card)
	{
		card.RequestPlay += OnPlayerRequestPlay;
	}

	private void EnqueuePlayCard(Card card)
	{
		// Cards can be queued only during the player's turn.
		if (_turn != Turn.Player)
		{
			GD.PrintErr("Tried to queue card but _turn is not Turn.Player. It's '" + _turn + "'");
			return;
		}
		
		// Duplicates are matched by UniqueId, so the same card cannot be queued twice.
		if (_playCardsQueue.Any(c => c.UniqueId == card.UniqueId))
		{
			GD.PrintErr("Tried to queue card but the queue already contains the card");
			return;
		}
		
		_playCardsQueue.Enqueue(card);
		// A queued card goes to the focus point and leaves the hand, so the hand no longer shows
		// it while it waits.
		_cardFocusPoint.AddCard(card, true);

		if (PlayerHand.Cards.Contains(card))
		{
			PlayerHand.RemoveCard(card);
		}
	}
	
	private void OnPlayerRequestPlay(Card card)
	{
		// The checks run in a fixed order: turn, token selection, running coroutines, a card still
		// resolving, phase, then candy. The first one that matches decides the outcome.
		card.SetHighlighted(false);
		
		if (_turn != Turn.Player)
		{
			GD.Print("A player tried to play a card but it's not player turn! (turn: " + _turn + ")");
			MessageCard.ShowMessage(Utu.Tr("MESSAGECARD_NOTYOURTURN"));
			card.Play_Card_Rejected_Animation();
			// Ending up outside the player's turn also drops every card still waiting in the
			// queue.
			if (_playCardsQueue.Any())
			{
				ClearPlayCardQueue();
			}
			return;
		}

		if (_playerTurnPhase == PlayerTurnPhase.SelectTokens)
		{
			GD.Print("A player tried to play a card but he is selecting tokens!");
			MessageCard.ShowMessage(Utu.Tr("MESSAGECARD_SELECTTOKENSFIRST"));
			card.Play_Card_Rejected_Animation();
			return;
		}
		
		if (CoroutineRunner.IsProcessingQueue)
		{
			GD.Print("A player tried to play a card but there are animations rolling!");
			// While queued coroutines run, the card is queued instead of played.
			EnqueuePlayCard(card);
			return;
		}
		
		if (IsCardPlayBeingResolved)
		{
			GD.Print("A player tried to play a card but there is a card still being resolved!");
			// While the player is discarding, the card is neither played nor queued.
			if (!IsPlayerDiscardingCards)
			{
				EnqueuePlayCard(card);
			}

			return;
		}
		
		// A card that is already in the queue passes this check even outside the PlayCards phase.
		// A tutorial override message takes priority over the card-or-candy hint.
		if (_playerTurnPhase != PlayerTurnPhase.PlayCards && _playCardsQueue.All(c => c.UniqueId != card.UniqueId))
		{
			GD.Print($"A player tried to play a card but it's not {nameof(PlayerTurnPhase)}.{nameof(PlayerTurnPhase.PlayCards)}! (phase: {_playerTurnPhase})");
			if (TutorialRunner.CardPlayPhaseMessageOverride != "")
			{
				MessageCard.ShowMessage(TutorialRunner.CardPlayPhaseMessageOverride);
			}
			else if (_playerTurnPhase == PlayerTurnPhase.SelectCardOrCandy)
			{
				MessageCard.ShowMessage(Utu.Tr("MESSAGECARD_CHOOSECARDORCANDY"));
			}

			return;
		}
		
		// Example: a card costing 3 with 2 candies is rejected. Every queued card is then dequeued
		// and put back into the hand.
		if (PlayerCandyBar.CandyCount < card.CardCost.Cost)
		{
			GD.Print(
				$"A player tried to play a card but the card costs {card.CardCost.Cost} and the player has only {PlayerCandyBar.CandyCount} candies");
			MessageCard.ShowMessage(Utu.Tr("MESSAGECARD_NOTENOUGHCANDY"));
			card.Play_Card_Rejected_Animation();

			while (_playCardsQueue.TryDequeue(out var queuedCard))
			{
				PlayerHand.AddCard(queuedCard);
			}
			return;
		}
		
		PlayerRequestedPlaySuccesfully?.Invoke();
		// The running play is kept in _playCardCoroutine so it can be referred to while it
		// resolves.
		_playCardCoroutine = new Coroutine(PlayCardSequence());
		CoroutineRunner.Run(_playCardCoroutine);
		return;

		IEnumerator PlayCardSequence()
		{
			// The two achievement conditions cannot both hold, because a cost of 10 or more and a
			// cost of 0 or less never overlap.
			if (card.CardCost.Cost >= 10)
			{
				Achievement.PlayACardThatCosts10OrMoreCandy.Progress();
			}
			else if (card.CardCost.Cost <= 0 && card.GetStickerCount() >= 10)
			{
				Achievement.PlayACardThatCosts0AndHas10Stickers.Progress();
			}

			// The cost is paid as negative candy before the card is played.
			yield return AddCandy(-card.CardCost.Cost, true, true);
			// The card is played only after the candy change has finished, and the success event
			// fires only after the play itself has finished.
			yield return PlayCard(card, true, Card.PlayCardMode.Normal);
			PlayerPlayedCardSuccesfully?.Invoke();
		}
	}

	public override void _Notification(int what)
	{
		// After a window resize the background is anchored to the full rect again.
		if (what == NotificationWMSizeChanged) _background.SetAnchorsPreset(LayoutPreset.FullRect);
	}

	public void InitializeEvent(string poolId, string[] parameters)
	{
		_roundNumber = 0;
		RoundNumber.Text = Utu.Tr("GAME_ROUNDNUMBER", _roundNumber);
		Stopwatch sw = Stopwatch.StartNew();
		// Setup cannot go on without an active section, because the combat entry is read from it.
		if (!RunInfo.CoreLoopState.TryGetActiveSectionState(out CoreLoopSectionState section))
		{
			throw new Exception("Failed to get active section state");
		}

		if (_playCardsQueue == null)
		{
			_playCardsQueue = new Queue<Card>();
		}
		// Any cards queued from an earlier match are dropped.
		_playCardsQueue.Clear();
		
		var entry = JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(section.AdditionalStateInfoObject);
		GD.Print($"It took {sw.ElapsedMilliseconds} to deserialize combat entry");
		sw.Restart();

		Opponent = GameDb.OpponentRepository.GetOpponent(entry.OpponentId);
		GD.Print($"It took {sw.ElapsedMilliseconds} to set story variables");
		sw.Restart();
		SetOpponentVisuals(Opponent.CharacterPath, Opponent.AvatarPath, Utu.Tr(Opponent.Name));
		GD.Print($"It took {sw.ElapsedMilliseconds} to set opponent visuals");
		sw.Restart();
		
		SetPlayerVisuals("res://Art/Characters/Character_2.tscn", "res://Content/Portraits/Portrait_Character_2.tscn");
		GD.Print($"It took {sw.ElapsedMilliseconds} to set opponent visuals");
		sw.Restart();

		// The background node is fetched before SetBackground, which copies its node data onto the
		// replacement.
		_background = GetNode<Control>("%Background") ?? throw new Exception("Could not find '%Background' from scene");
		SetBackground(entry.BackgroundPath);
		
		
		GD.Print($"It took {sw.ElapsedMilliseconds} to set background");
		sw.Restart();

		// Difficulties not listed here make the switch expression throw. Example: a Fav of 25
		// gives 20 on Relaxed, 22 on Normal (22.5 is cut down by the int cast) and 25 on Hard.
		var difficultyMultiplyer = RunInfo.DifficultyLevel switch
		{
			DifficultyLevel.Relaxed => 0.8f,
			DifficultyLevel.Normal => 0.9f,
			DifficultyLevel.Hard => 1.0f,
		};

		float ApplyDifficultyMultiplyer(float original) => original * difficultyMultiplyer;

		var playerFav = (int) ApplyDifficultyMultiplyer(entry.Fav);
		var npcFav = (int) ApplyDifficultyMultiplyer(entry.Fav);
		// Both sides get the same scaled cap.
		FavBar.SetFavCaps(playerFav, npcFav);


		PlayerCandyBar.AddCandy(GameDb.Rules.StartCandy);
		NpcCandyBar.AddCandy(GameDb.Rules.StartCandy);
		
		FeverBar.MaxFever = GameDb.Rules.MaxFever;
		FeverBar.FeverRequirementForMultiplierIncrease = GameDb.Rules.FeverRequirementForMultiplierIncrease;
		GD.Print($"It took {sw.ElapsedMilliseconds} to initialize all bars");
		sw.Restart();
		
		// An opponent with no item list is treated as having none.
		var opponentItems = Opponent.ItemIds ?? Array.Empty<string>();

		
		// Each item is enabled with false for the opponent and true for the player.
		OpponentItems.Initialize(
			opponentItems,
			i => i.ItemResource.Enable(this, false));
		PlayerItems.Initialize(RunInfo.SelectedItemIds, i => i.ItemResource.Enable(this, true));
		GD.Print($"It took {sw.ElapsedMilliseconds} to initialize items");
		sw.Restart();
		
		PlayerDraw.Clear();
		PlayerDiscard.Clear();
		// The player's draw pile is rebuilt from the run's cards. The opponent's deck is built
		// from base ids and stickers looked up by the opponent's deck id.
		PlayerDraw.AddCards(RunInfo.PlayerCards.Select(c => CardFactory.CreateCopy(c, true)));
		GD.Print($"It took {sw.ElapsedMilliseconds} to add player cards");
		sw.Restart();

		NPCDraw.Clear();
		NPCHand.Clear();
		NPCDiscard.Clear();
		var npcCards = GameDb.DeckRepository.GetDeck(Opponent.DeckId).Cards
			.Select(c => CardFactory.Create(c.CardBaseId, c.Stickers, false));
		
		NPCDraw.AddCards(npcCards);
		GD.Print($"It took {sw.ElapsedMilliseconds} to add opponent cards");
		sw.Restart();
		
		_playerCandyEachTurn = GameDb.Rules.GainCandyEachTurn;
		_opponentCandyEachTurn = GameDb.Rules.GainCandyEachTurn;

		// The opponent's AI is chosen from the opponent's data.
		_opponentAI = AIAgent.Create(Opponent.AIAgent);
		
		
		
		PlayerHand.Initialize(Array.Empty<Card>());
		PlayerHand.SetCardsInput(true);
		GD.Print($"It took {sw.ElapsedMilliseconds} to initialize player hand");
		sw.Restart();
		
		_matchWinScreen.Hide();
		_matchLoseScreen.Hide();
		
		// This runs after the visual setters, so the registered animation players belong to the
		// new character nodes.
		DialogueRunner.RegisterDialogueAnimationPlayer("Player", _playerCharacter.AnimationPlayer);
		DialogueRunner.RegisterDialogueAnimationPlayer("Opponent", _opponentCharacter.AnimationPlayer);
		GameInitialized?.Invoke();
		EndTurnButton.SetDisable(true);
		// Turn play starts only after every bar, deck and hand is ready and GameInitialized has
		// fired.
		CoroutineRunner.Run(new Coroutine(TurnUpdate()));
		GD.Print($"It took {sw.ElapsedMilliseconds} to do the rest");
		sw.Restart();
	}


	public void SetPlayerVisuals(string characterPath, string avatarPath)
	{
		// A null, empty or whitespace path leaves the current character in place.
		if (!string.IsNullOrEmpty(characterPath) && !string.IsNullOrWhiteSpace(characterPath))
		{
			// Node data is taken from the old node and applied to the new one, and then the old
			// node is detached and queued for freeing.
			var data =_playerCharacter.CreateNode2DData();
			var character = GD.Load<PackedScene>(characterPath).Instantiate<Character>();
			character.SetNode2DData(data);
			_playerCharacter.GetParent()?.RemoveChild(_playerCharacter);
			_playerCharacter.QueueFree();
			_playerCharacter = character;
		}
		
		if (!string.IsNullOrEmpty(avatarPath) && !string.IsNullOrWhiteSpace(avatarPath))
		{
			var data =_playerPortrait.CreateNodeData();
			var res = GD.Load<PackedScene>(avatarPath);
			var avatar = res.Instantiate<Control>();
			avatar.SetNodeData(data);
			_playerPortrait.GetParent()?.RemoveChild(_playerPortrait);
			_playerPortrait.QueueFree();
			_playerPortrait = avatar;
			// Each popup gets its own instance of the portrait scene, because one node can have
			// only one parent.
			var portraitPopup = res.Instantiate<Control>();
			portraitPopup.Name = "Portrait";
			// The popups take their own instances of the portrait scene, named "Portrait", so the
			// previous one can be found by name and freed at once, leaving the name to the new one.
			_playerTurnChangePopup.PortraitContainer.GetNodeOrNull("Portrait")?.Free();
			portraitPopup.GetParent()?.RemoveChild(portraitPopup);
			_playerTurnChangePopup.PortraitContainer.AddChild(portraitPopup);
			var portraitPopupBattleStart = res.Instantiate<Control>();
			portraitPopupBattleStart.Name = "Portrait";
			_battleStartPopup.PortraitContainerPlayer.GetNodeOrNull("Portrait")?.Free();
			portraitPopupBattleStart.GetParent()?.RemoveChild(portraitPopupBattleStart);
			_battleStartPopup.PortraitContainerPlayer.AddChild(portraitPopupBattleStart);
		}
	}

	public void SetOpponentVisuals(string characterPath, string avatarPath, string characterName)
	{
		// Works the same way as SetPlayerVisuals, but it also sets up a name tooltip and uses the
		// opponent's popup containers.
		if (!string.IsNullOrEmpty(characterPath) && !string.IsNullOrWhiteSpace(characterPath))
		{
			var data =_opponentCharacter.CreateNode2DData();
			var character = GD.Load<PackedScene>(characterPath).Instantiate<Character>();
			character.SetNode2DData(data);
			_opponentCharacter.GetParent()?.RemoveChild(_opponentCharacter);
			_opponentCharacter.QueueFree();
			_opponentCharacter = character;
		}

		if (!string.IsNullOrEmpty(avatarPath) && !string.IsNullOrWhiteSpace(avatarPath))
		{
			var data =_opponentPortrait.CreateNodeData();
			var res = GD.Load<PackedScene>(avatarPath);
			var avatar = res.Instantiate<Control>();
			avatar.SetNodeData(data);
			_opponentPortrait.GetParent()?.RemoveChild(_opponentPortrait);
			_opponentPortrait.QueueFree();
			_opponentPortrait = avatar;
			// The inner portrait shows the opponent's name as a tooltip. MouseFilter Stop lets it
			// receive the hover that the tooltip needs.
			var opponentPortraitTextureRect = _opponentPortrait.GetNode("%Portrait") as TextureRect;
			var tooltipPortrait = opponentPortraitTextureRect as Control;
			tooltipPortrait.TooltipText = characterName;
			tooltipPortrait.MouseFilter = MouseFilterEnum.Stop;
			var portraitPopup = res.Instantiate<Control>();
			portraitPopup.Name = "Portrait";
			_opponentTurnChangePopup.PortraitContainer.GetNodeOrNull("Portrait")?.Free();
			portraitPopup.GetParent()?.RemoveChild(portraitPopup);
			_opponentTurnChangePopup.PortraitContainer.AddChild(portraitPopup);
			var portraitPopupBattleStart = res.Instantiate<Control>();
			portraitPopupBattleStart.Name = "Portrait";
			_battleStartPopup.PortraitContainerOpponent.GetNodeOrNull("Portrait")?.Free();
			portraitPopupBattleStart.GetParent()?.RemoveChild(portraitPopupBattleStart);
			_battleStartPopup.PortraitContainerOpponent.AddChild(portraitPopupBattleStart);
		}
	}

	public void SetBackground(string path)
	{
		// A blank path keeps the current background. Otherwise the new scene takes over the old
		// node's data and the old node is freed.
		if (!string.IsNullOrEmpty(path) && !string.IsNullOrWhiteSpace(path))
		{
			var data =_background.CreateNodeData();
			var background = GD.Load<PackedScene>(path).Instantiate<Control>();
			background.SetNodeData(data);
			_background.GetParent()?.RemoveChild(_background);
			_background.QueueFree();
			_background = background;
		}
	}

	public void SetSpecialFieldEffectVisibility(SpecialFieldEffectType effect, bool visible)
	{
		// Effect types that are not in the map are ignored here, while GetSpecialFieldEffect
		// throws for them.
		if (_specialFieldEffects.TryGetValue(effect, out var node))
		{
			switch (node)
			{
				case Control c:
					c.Visible = visible;
					break;
				case Node2D n:
					n.Visible = visible;
					break;
			}
		}
	}
	
	public Node GetSpecialFieldEffect(SpecialFieldEffectType effect)
	{
		return _specialFieldEffects[effect];
	}

	public IEnumerator ClearFav()
	{
		// The player's points are cleared first, then the NPC's. When no fav point counter is
		// active, the last step yields null instead of a clear.
		yield return _playerFavPointBar.ClearPoints();
		yield return _npcFavPointBar.ClearPoints();
		yield return _activeFavPointCounter?.DestroyAllPoints();
	}

	public int GetCandyCount(bool isPlayer)
	{
		return isPlayer ? PlayerCandyBar.CandyCount : NpcCandyBar.CandyCount;
	}
}
