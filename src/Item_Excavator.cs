using System.Collections;

public class Item_Excavator : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_EXCAVATOR");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        return Trigger();
    }

    /// <summary>
    /// Each side with a card in hand discards one at random; its discard effects run first, then
    /// it is sent to that side's discards.
    /// </summary>
    public override IEnumerator OnTrigger()
    {
        Card playerCard = Game.PlayerHand.DrawRandomCardIfAny();
        if (playerCard != null)
        {
            if (playerCard.HasDiscardEffects())
            {
                yield return Game.PlayCard(playerCard, isPlayer: true, Card.PlayCardMode.DiscardEffectsOnly);
            }
            Game.PlayerDiscard.AddCard(playerCard);
        }

        Card npcCard = Game.NPCHand.DrawRandomCardIfAny();
        if (npcCard != null)
        {
            if (npcCard.HasDiscardEffects())
            {
                yield return Game.PlayCard(npcCard, isPlayer: false, Card.PlayCardMode.DiscardEffectsOnly);
            }
            Game.NPCDiscard.AddCard(npcCard);
        }
    }
}
