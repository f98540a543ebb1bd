/*
 * Gives the owner three candy on each turn in which that side played no card. OnEnable subscribes
 * Trigger to the matching side's did-not-play event, and OnTrigger adds the candy.
 */
using System.Collections;

public class Item_CandyToy : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_CANDYTOY", 3);
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerDidNotPlayCardThisTurn += Trigger;
        }
        else
        {
            Game.OpponentDidNotPlayCardThisTurn += Trigger;
        }
        yield break;
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddCandy(3, IsPlayer, true);
    }
}
