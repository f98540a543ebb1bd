/*
 * Gives the owner fav points whenever that side plays a card tagged GreenAnimal, using the tag's
 * value as the amount. OnPlayedCard stores the card and the value in fields, then Trigger leads to
 * OnTrigger, which reads _count.
 */
using System.Collections;

public class Item_DinosaurCostume : ItemResource
{
    Card _card;
    int _count;

    public override string GetDescription()
    {
        return "[center]Green animals give +1[img=40]res://Art/Textures/Icons/Icon_Star_Texture.png[/img] when played[/center]";
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerPlayedCard += OnPlayedCard;
        }
        else
        {
            Game.OpponentPlayedCard += OnPlayedCard;
        }
        yield break;
    }

    IEnumerator OnPlayedCard(Card card)
    {
        _card = card;
        // OnTrigger takes its amount from _count, so it has to be set here before Trigger runs; a
        // tag value of 2 gives 2 fav points.
        if (_card.GetTags().TryGetValue("GreenAnimal", out _count))
        {
            yield return Trigger();
        }
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddFav(_count, IsPlayer);
    }
}
