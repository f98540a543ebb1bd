/*
 * Gives the owner three fav points whenever that side plays a card costing 5 or more. OnEnable
 * hooks CheckTrigger to the owner's played-card event, and CheckTrigger filters on cost.
 */
using System.Collections;

public class Item_CoolGlasses : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_COOLGLASSES", 3);
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerPlayedCard += CheckTrigger;
        }
        else
        {
            Game.OpponentPlayedCard += CheckTrigger;
        }
        yield break;
    }

    private IEnumerator CheckTrigger(Card card)
    {
        // The bound is inclusive: cost 5 triggers, cost 4 does not.
        if (card.CardCost.Cost >= 5)
        {
            yield return Trigger();
        }
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddFav(3, IsPlayer);
    }
}
