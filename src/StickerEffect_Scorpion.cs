/*
 * Places poison counters on the side opposing the resolver, PoisonForEach per copy. Through
 * INegatable it also offers a second description built from a negative-add text key.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_Scorpion : StickerEffectResource, IResolvable, INegatable
{
    protected int PoisonForEach { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ADD", PoisonForEach * quantity, TextIcon.Poison());
    }

    public string GetNegatedDescription(int quantity)
    {
        // Same numbers as GetDescription under the negative-add translation key.
        return Utu.Tr("STICKER_GENERIC_ADD_NEGATIVE", PoisonForEach * quantity, TextIcon.Poison());
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new PoisonCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The area is flipped, so the player's resolution poisons the Opponent area and vice
        // versa; the source below still names the resolver.
        Counter.Area area = isPlayer ? Counter.Area.Opponent : Counter.Area.Player;
        Game.Source source = GetSource(isPlayer);
        // e.g. PoisonForEach 2 with quantity 3 adds 6 poison counters.
        yield return game.AddCounters<PoisonCounter>(new PoisonCounter(area), PoisonForEach * quantity, source, true);
    }
}
