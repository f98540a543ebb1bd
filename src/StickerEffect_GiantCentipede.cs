/*
 * Converts bugs on the field into poison on the other side. The cap is ConvertUpToBugsCount plus
 * one for each extra copy, and it is never more than the bugs present. The description, the poison
 * subtext and Resolve all use that same cap.
 */
using System.Collections;
using Godot;

public class StickerEffect_GiantCentipede : StickerEffectResource, IResolvable
{
    protected int ConvertUpToBugsCount => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_GENERIC_CONVERT_UPTO", 1, TextIcon.Bug(), 1, TextIcon.Poison(), ConvertUpToBugsCount + (quantity - 1));
    public override string GetCardSubDescription(int quantity) => new PoisonCounter(Counter.Area.Global).GetDescription(1);
    public override string[] GetKeywords(int quantity) => new[] {"convert"};

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var bugCountOnField = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
        if (bugCountOnField <= 0)
            yield break;
        // With 4 bugs, a cap of 2 and quantity 3, the limit is 2 + 2 = 4, so 4 bugs convert. With
        // only 1 bug, 1 converts.
        var poisonToAdd = Mathf.Min(
            bugCountOnField, 
            ConvertUpToBugsCount + (quantity - 1)
            );
        
        // The poison goes to the side opposite the one resolving.
        var area = isPlayer ? Counter.Area.Opponent : Counter.Area.Player;
        var source = GetSource(isPlayer);

        // Bug counters are removed first, and the same number of poison counters is then added.
        yield return game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), -poisonToAdd, source);
        yield return game.AddCounters<PoisonCounter>(new PoisonCounter(area), poisonToAdd, source);
    }
}
