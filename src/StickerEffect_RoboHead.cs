/*
 * Takes fav away from the opposing side, RemoveHowManyStarsPerRoboPart for each robo part.
 * Quantity changes only the type label, not the amount removed or described.
 */
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_RoboHead : ResolvableRoboPartStickerEffectResource
{
    protected int RemoveHowManyStarsPerRoboPart { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ROBOHEAD", RemoveHowManyStarsPerRoboPart);
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        // Shows the rate and the total for this card, e.g. 2 per part with 3 parts shows 2 and 6.
        return Utu.Tr("STICKER_ROBOHEAD_CARD", RemoveHowManyStarsPerRoboPart, RemoveHowManyStarsPerRoboPart * GetRoboPartCount(card));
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
        // The negative amount targets !isPlayer, e.g. 2 per part with 3 parts takes 6 fav from the
        // opponent.
        yield return game.AddFav(-RemoveHowManyStarsPerRoboPart * roboPartCount, !isPlayer);
    }
}
