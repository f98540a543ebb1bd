/*
 * Gives bug tokens to the shared global area and shield tokens to the caster's own area, both
 * scaled by how many copies of the sticker there are. The sub-description places the two counter
 * explanations one above the other, each under its own icon.
 */
using Godot;
using System;
using System.Collections.Generic;


public class StickerEffect_Beetle : StickerEffectResource, IResolvable
{
    protected int GainHowManyBugs => int.Parse(Data.Parameters[0]);
    protected int GainHowManyShield => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ADD_TWO", GainHowManyBugs * quantity, TextIcon.Bug(30), GainHowManyShield * quantity, TextIcon.Shield(30));
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public override string GetCardSubDescription(int quantity)
    {
        return Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Bug(30))
        + BugCounter.GetCounterDescription(1, true) + "\n" + Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Shield(30))
        + new ShieldCounter(Counter.Area.Global).GetDescription(1);
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Shields go to the caster's side, so isPlayer picks between the Player and Opponent
        // areas.
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = GetSource(isPlayer);
        // Bugs always go to the Global area, whoever plays the sticker.
        yield return game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), GainHowManyBugs * quantity, source);
        yield return game.AddCounters(new ShieldCounter(area), GainHowManyShield * quantity, source);

    }
}
