/*
 * Grants the resolving side fav, GainHowManyStarsPerRoboPart for each robo part. Quantity changes
 * only the type label, not the amount granted or described.
 */
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_RoboBody : ResolvableRoboPartStickerEffectResource
{
    protected int GainHowManyStarsPerRoboPart { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ROBOBODY", GainHowManyStarsPerRoboPart);
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        // Shows the rate and the total for this card, e.g. 2 per part with 3 parts shows 2 and 6.
        return Utu.Tr("STICKER_ROBOBODY_CARD", GainHowManyStarsPerRoboPart, GainHowManyStarsPerRoboPart * GetRoboPartCount(card));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override string GetTypeLabel(int quantity)
    {
        return quantity <= 1
            ? TextIcon.RobotPart()
            : $"{quantity}{TextIcon.RobotPart()}";
    }

    protected override IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card, int roboPartCount)
    {
        // Uses the roboPartCount passed into this override, e.g. 2 per part times 3 parts grants
        // 6.
        yield return game.AddFav(GainHowManyStarsPerRoboPart * roboPartCount, isPlayer);
    }
}
