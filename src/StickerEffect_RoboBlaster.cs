/*
 * Lets the resolving side pick and remove up to roboPartCount counters from any area. The
 * protected Resolve override receives roboPartCount as a parameter, while the card text shows
 * GetRoboPartCount for the card.
 */
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_RoboBlaster : ResolvableRoboPartStickerEffectResource
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ROBOBLASTER");
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        return Utu.Tr("STICKER_ROBOBLASTER_CARD", GetRoboPartCount(card));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "counters" };
    }

    public override string GetTypeLabel(int quantity)
    {
        // One copy shows the bare robot-part icon; more copies prefix the count, e.g. quantity 3
        // gives "3" followed by the icon.
        return quantity <= 1
            ? TextIcon.RobotPart()
            : $"{quantity}{TextIcon.RobotPart()}";
    }

    protected override IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card, int roboPartCount)
    {
        // The minimum of 0 lets the player remove none; the title names the upper bound.
        yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0, roboPartCount, null,
            Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", roboPartCount));
    }
}
