/*
 * Raises fever for the resolving side, then plants a newly created random card in the other side's
 * discard pile. That card carries one ArcherBullsEyeTargetHit sticker per quantity. Keywords and
 * the sticker label are taken from that bull's-eye effect, so the UI explains the planted card.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

/// <summary>
/// Archer Bow: Increase fever by 2.
/// </summary>
public class StickerEffect_ArcherBow : StickerEffectResource, IResolvable
{
    private int IncreaseFever => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return quantity > 1 ? Utu.Tr("STICKER_ARCHERBOW_PLURAL", IncreaseFever, quantity) : Utu.Tr("STICKER_ARCHERBOW", IncreaseFever, quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new StickerEffect_ArcherBullsEyeTargetHit().GetKeywords(quantity);
    }

    public override string GetStickerLabel(int quantity)
    {
        var resource = GameDb.StickerRepository.CreateResource((StringName)"ArcherBullsEyeTargetHit", Sticker.Effect.None);
        return resource.GetDescription(quantity);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Fever rises by the parameter once, not multiplied by quantity. Quantity instead sets how
        // many bull's-eye stickers the new card carries.
        yield return game.FeverBar.AddFever(IncreaseFever, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);

        var tuples = new List<(string, Sticker.Effect)>();

        for (var i = 0; i < quantity; i++)
        {
            tuples.Add(("ArcherBullsEyeTargetHit", Sticker.Effect.None));
        }

        var card2 = CardFactory.Create(GameDb.CardBaseRepository.GetRandomCardBaseId(), tuples, isPlayer);
        // The pile belongs to the opposite side: a player resolution feeds the NPC discard, and
        // the reverse.
        var discardPile = isPlayer ? game.NPCDiscard : game.PlayerDiscard;
        discardPile.AddCard(card2);
    }
}
