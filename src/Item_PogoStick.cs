/*
 * Adds one fever each time the owner discards a card. OnEnable hooks the Trigger(Card) overload to
 * that side's discard event, and OnTrigger passes FeverSource.Player as the source.
 */
using System.Collections;

public class Item_PogoStick : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_POGOSTICK", 1);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fever", "fever mult" };
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerDiscardedCard += Trigger;
        }
        else
        {
            Game.OpponentDiscardedCard += Trigger;
        }
        yield break;
    }

    /// <summary>
    /// This overload matches the discard event's Card parameter, ignores the card and forwards to
    /// the parameterless Trigger.
    /// </summary>
    private IEnumerator Trigger(Card card)
    {
        yield return Trigger();
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.FeverBar.AddFever(1, FeverBar.FeverSource.Player);
    }
}
