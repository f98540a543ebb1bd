public partial class StickerEffect_RoboHead2 : RoboPartStickerEffectResource
{

    /// <summary>
    /// Extends the robo part base that has no resolve step, so it supplies only text and labels.
    /// </summary>
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ROBOHEAD2");
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        // The card text passes this card's GetRoboPartCount into its translation key.
        return Utu.Tr("STICKER_ROBOHEAD2_CARD", GetRoboPartCount(card));
    }

    public override string GetTypeLabel(int quantity)
    {
        // One copy shows the bare icon; more copies prefix the count.
        return quantity <= 1
            ? TextIcon.RobotPart()
            : $"{quantity}{TextIcon.RobotPart()}";
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }
}
