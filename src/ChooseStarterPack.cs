using System;
using System.Linq;
using Godot;

/// <summary>
/// Event for choosing the run's starter pack: the carousel picks the pack shown on the tile, and
/// pressing the tile takes it.
/// </summary>
public partial class ChooseStarterPack : Control, IEvent, IView
{
	public event Action EventCompleted;

	[Export] private StarterPackCarousel _carousel;
	[Export] private StarterPack _starterPack;

	public void InitializeEvent(string poolId, string[] parameters)
	{
		var starterPacks = GameDb.StarterPackRepository.GetAllStarterPacks().ToArray();

		_carousel.SelectedPack += OnSelectedPack;
		_carousel.Initialize(starterPacks);
		_starterPack.Initialize(starterPacks[_carousel.SelectedPackIndex].Id);
		_starterPack.Pressed += OnStarterPackPressed;
	}

	private void OnSelectedPack(StarterPackData data)
	{
		_starterPack.Initialize(data.Id);
	}

	private void OnStarterPackPressed()
	{
		// Taken once; the pack's deck, toy and coins must not be added twice.
		_starterPack.Pressed -= OnStarterPackPressed;
		RecordSelection(_starterPack.PackId);
		EventCompleted?.Invoke();
	}

	/// <summary>
	/// Gives the run the pack's deck, toy and coins, and remembers the pack for completion records
	/// and achievements.
	/// </summary>
	public static void RecordSelection(string starterPackId)
	{
		var starterPack = GameDb.StarterPackRepository.GetStarterPackData(starterPackId);
		RunInfo.ChosenStarterPackId = starterPack.Id;

		var deck = GameDb.DeckRepository.GetDeck(starterPack.DeckId);
		foreach (var cardData in deck.Cards)
			RunInfo.PlayerCards.Add(CardFactory.Create(cardData.CardBaseId, cardData.Stickers, true));

		RunInfo.SelectedItemIds.Add(starterPack.ItemId);
		RunInfo.Coins += starterPack.Coins;
	}
}
