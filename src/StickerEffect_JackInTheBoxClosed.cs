/*
 * On resolve, creates a card from a random card base, gives it one JackInTheBoxOpen sticker per
 * quantity, and adds it to the opposite side's discard pile. Its keywords and label come from the
 * open sticker.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public class StickerEffect_JackInTheBoxClosed : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        // Quantity above 1 uses the plural text.
        if (quantity > 1)
        {
            return Utu.Tr("STICKER_JACKINTHEBOXCLOSED_PLURAL", quantity);
        }
        else
        {
            return Utu.Tr("STICKER_JACKINTHEBOXCLOSED", quantity);
        }
    }
    public override string[] GetKeywords(int quantity) => new StickerEffect_JackInTheBoxOpen().GetKeywords(quantity);
    /// <summary>
    /// The label is the open sticker's description, created from the repository with no effect.
    /// </summary>
    public override string GetStickerLabel(int quantity) => GameDb.StickerRepository.CreateResource("JackInTheBoxOpen", Sticker.Effect.None).GetDescription(quantity);

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Quantity 3 yields three separate open stickers on the new card.
        List<(string, Sticker.Effect)> stickers = new List<(string, Sticker.Effect)>();
        for (int i = 0; i < quantity; i++)
        {
            stickers.Add(("JackInTheBoxOpen", Sticker.Effect.None));
        }
        var c = CardFactory.Create(GameDb.CardBaseRepository.GetRandomCardBaseId(), stickers, isPlayer);
        // A player's resolve targets the NPC discard, and an opponent's resolve targets the player
        // discard.
        var discard = !isPlayer ? game.PlayerDiscard : game.NPCDiscard;
        discard.AddCard(c);
        yield break;
    }
}
