/*
 * Changes the owner's fav by 2 for every card that side plays: +2 before round 5 and -2 from round
 * 5 on. OnEnable resets _roundNumber to 1, and each RoundEnded event increments it.
 */
using System.Collections;

public class Item_Handheld : ItemResource
{
    int _roundNumber;

    int BeforeRound => 5;

    public override string GetDescription()
    {
        return Utu.Tr("ITEM_HANDHELD", 2);
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        _roundNumber = 1;
        Game.RoundEnded += CheckTrigger;
        if (IsPlayer)
        {
            Game.PlayerPlayedCard += CheckCardTrigger;
        }
        else
        {
            Game.OpponentPlayedCard += CheckCardTrigger;
        }
        yield break;
    }

    private IEnumerator CheckCardTrigger(Card card)
    {
        yield return Trigger();
    }

    private IEnumerator CheckTrigger()
    {
        _roundNumber++;
        yield break;
    }

    public override IEnumerator OnTrigger()
    {
        // After four RoundEnded events _roundNumber reaches 5, and from then on every played card
        // costs 2 fav instead of giving 2.
        yield return Game.AddFav(_roundNumber >= BeforeRound ? -2 : 2, IsPlayer);
    }
}
