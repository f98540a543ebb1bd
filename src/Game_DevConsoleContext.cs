/*
 * Provides developer-console commands for testing a running Game. Each command casts the inherited
 * Base to Game, then creates cards with random bases and the given stickers, removes cards from
 * piles, or changes candy, favour, fever, items and visuals. Game coroutines are passed to
 * CoroutineRunner.Run rather than awaited, so a command returns before its effect finishes. Cards
 * added to a draw pile are usually followed by DrawCards so they reach the hand.
 */
using System;
using System.Collections;
using System.Linq;
using Godot;

public partial class Game_DevConsoleContext : DevConsoleContext
{
	#region Commands	


	public void AddCard()
	{
		// The card gets a random base and no stickers.
		var card = CardFactory.Create(
			GameDb.CardBaseRepository.GetRandomCardBaseId(),
			Array.Empty<(string stickerId, Sticker.Effect effect)>());

		((Game)Base).PlayerDraw.AddCard(card);

		CoroutineRunner.Run(((Game)Base).DrawCards(true));
	}

	public void AddItem(string itemId, bool isPlayer)
	{
		var game = (Game)Base;
		var itemCollection = isPlayer ? game.PlayerItems : game.OpponentItems;
		// The item added to the chosen side's collection has its resource enabled for that same
		// side as a coroutine.
		CoroutineRunner.Run(itemCollection.AddItem(itemId).ItemResource.Enable(game, isPlayer));
	}

	public void AddCard(string stickerIDs) => AddCard_Internal(stickerIDs, true);

	public void AddCard(string stickerIDs, int effect) => AddCard_Internal(stickerIDs, true, effect);

	public void AddCardOpponent(string stickerIDs) => AddCard_Internal(stickerIDs, false);

	public void AddCardOpponent(string stickerIDs, int effect) => AddCard_Internal(stickerIDs, false, effect);
	
	
	/// <summary>
	/// The effect is taken as an int, so console input can pick a Sticker.Effect by its number.
	/// Every sticker on the card gets that one effect, which defaults to None.
	/// </summary>
	private void AddCard_Internal(string stickerIDs, bool isPlayer, int effect = (int)Sticker.Effect.None)
	{
		// Ids are split on single spaces, so "a b" gives two stickers, and a doubled space gives
		// an empty id that is passed on as it stands.
		var stickers = stickerIDs.Split(" ").Select(s => (s, (Sticker.Effect)effect)).ToArray();

		var card = CardFactory.Create(
			GameDb.CardBaseRepository.GetRandomCardBaseId(),
			stickers);

		if (isPlayer)
		{
			((Game)Base).PlayerDraw.AddCard(card);
		}
		else
		{
			((Game)Base).NPCDraw.AddCard(card);
		}

		CoroutineRunner.Run(((Game)Base).DrawCards(isPlayer));
	}

	public void OpponentPlayCard(string stickerIds, bool enableHolo = true)
	{
		bool isPlayer = false;

		// When enableHolo is true, each sticker is holographic with a one-in-three chance, because
		// RandiRange(1, 3) includes both ends.
		var stickers = stickerIds.Split(" ").Select(s => (s, enableHolo && RunInfo.RNG.RandiRange(1, 3) == 3 ? Sticker.Effect.Holographic : Sticker.Effect.None)).ToArray();

		var card = CardFactory.Create(
			GameDb.CardBaseRepository.GetRandomCardBaseId(),
			stickers,
			isPlayer);

		CoroutineRunner.Run(ex());

		IEnumerator ex()
		{
			// The card goes straight to PlayCard after a three-second delay and is never added to
			// a pile.
			yield return new WaitForSeconds(3);
			yield return ((Game)Base).PlayCard(card, isPlayer, Card.PlayCardMode.Normal);
		}
	}

	public void AddCard(string stickerIDs, bool isPlayer)
	{
		var stickers = stickerIDs.Split(" ").Select(s => (s, RunInfo.RNG.RandiRange(1,3) == 3 ? Sticker.Effect.Holographic : Sticker.Effect.None)).ToArray();

		var card = CardFactory.Create(
			GameDb.CardBaseRepository.GetRandomCardBaseId(),
			stickers,
			isPlayer);
		
		if (isPlayer)
		{
			((Game)Base).PlayerDraw.AddCard(card);
		}
		else
		{
			((Game)Base).NPCDraw.AddCard(card);
		}

		CoroutineRunner.Run(((Game)Base).DrawCards(isPlayer));
	}


	public void RemoveHand(int amount, bool isPlayer)
	{
		var game = (Game)Base;
		var pile = isPlayer ? game.PlayerHand : game.NPCHand;
		RemovePile(pile, amount);
	}

	public void RemoveDraw(int amount, bool isPlayer)
	{
		var game = (Game)Base;
		var pile = isPlayer ? game.PlayerDraw : game.NPCDraw;
		RemovePile(pile, amount);
	}

	public void RemoveDiscord(int amount, bool isPlayer)
	{
		var game = (Game)Base;
		var pile = isPlayer ? game.PlayerDiscard : game.NPCDiscard;
		RemovePile(pile, amount);
	}

	/// <summary>
	/// The pile is copied to an array first, so removals don't change the sequence being indexed.
	/// </summary>
	private void RemovePile(CardPile pile, int amount)
	{
		var array = pile.Cards.ToArray();
		var length = array.Length;
		// Example: with 5 cards and an amount of 7, the amount is clamped to 5 and the loop
		// removes indices 4 down to 0, emptying the pile. An amount of 2 removes indices 1 and 0,
		// the first two cards in Cards order. An amount of zero or less removes nothing.
		amount = Mathf.Min(length, amount);

		amount--; //Off by one stuff fyi
		while (amount >=0)
		{
			pile.RemoveCard(array[amount]);
			amount--;
		}
	}


	public void ClearHand(bool isPlayer)
	{
		if (isPlayer)
		{
			((Game)Base).PlayerHand.Clear();
		}
		else
		{
			((Game)Base).NPCHand.Clear();
		}
	}


	public void SetBG(int key)
	{
		// The number picks the background scene by its file name.
		var path = $"res://Core/Game/Game_Background_Playground_{key}.tscn";
		((Game)Base).SetBackground(path);
	}

	public void SetMaxFavToAnimate(int amount) => FavPointBar.MaxFavToAnimate = amount;

	public void SetOpponentVisuals(int key)
	{

		var sceneToLoad = $"res://Art/Characters/Character_{key}.tscn";
		var sceneToLoad2 = $"res://Content/Portraits/Portrait_Character_{key}.tscn";
		
		((Game)Base).SetOpponentVisuals(sceneToLoad, sceneToLoad2, key.ToString());
	}

	public void AddCandy(int amount, bool isPlayer) => CoroutineRunner.Run(((Game)Base).AddCandy(amount, isPlayer));

	/// <summary>
	/// Removal reuses AddCandy with the amount negated.
	/// </summary>
	public void RemoveCandy(int amount, bool isPlayer) => CoroutineRunner.Run(((Game)Base).AddCandy(-amount, isPlayer));

	public void SetFavCaps(int amount)
	{
		var game = (Game)Base;
		game.FavBar.SetFavCap(amount);
		// The same cap is applied to the player and then to the opponent.
		game.FavBar.SetFavCap(amount, isPlayer: false);
	}

	public void ClearField()
	{
		var game = (Game)Base;
		// WaitAll merges the counter destruction and the favour clearing into one coroutine.
		CoroutineRunner.Run(
			CoroutineRunner.WaitAll(
				game.DestroyAllCounters(),
				game.ClearFav()));
	}

	public void StealCard() => StealCard(true, 1);
	public void StealCard(bool isPlayer, int amount) => CoroutineRunner.Run(((Game)Base).StealCards(isPlayer, amount));
	/// <summary>
	/// Draws three cards for the player.
	/// </summary>
	public void DrawPlayerCard() => CoroutineRunner.Run(((Game)Base).DrawCardsPlayer(3));

	public void AddCardToDraw(string stickerIDs)
	{
		// Unlike the AddCard overloads, this leaves the card in the draw pile without calling
		// DrawCards.
		var stickers = stickerIDs.Split(" ").Select(s => (s, RunInfo.RNG.RandiRange(1, 3) == 3 ? Sticker.Effect.Holographic : Sticker.Effect.None)).ToArray();

		var card = CardFactory.Create(
			GameDb.CardBaseRepository.GetRandomCardBaseId(),
			stickers);

		((Game)Base).PlayerDraw.AddCard(card);
	}

	public void AddFav(int amount) => AddFav(amount, true);

	public void AddFav(int amount, bool isPlayer) => CoroutineRunner.Run(((Game)Base).AddFav(amount, isPlayer));
	public void AddFever(int amount) => CoroutineRunner.Run(((Game)Base).FeverBar.AddFever(amount, FeverBar.FeverSource.None));

	#endregion
}
