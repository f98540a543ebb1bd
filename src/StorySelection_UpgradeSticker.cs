using System;
using System.Collections;
using Godot;

public class StorySelection_UpgradeSticker : StorySelection
{
    string StickerEffect => Entry.Parameters[0];

    /// <summary>
    /// Reads the third parameter; the second is not read here.
    /// </summary>
    int PercentageChance0100 => int.Parse(Entry.Parameters[2]);

    /// <summary>
    /// A roll from 1 to 100 at or under the chance gives outcome 1, the upgrade.
    /// </summary>
    protected override int EvaluateOutcome => RunInfo.RNG.RandiRange(1, 100) <= PercentageChance0100 ? 1 : 2;

    /// <summary>
    /// On outcome 1 one plain sticker of the run's cards, picked at random, gets the effect, as
    /// StickerUpgrade applies its upgrade.
    /// </summary>
    public override IEnumerator Run()
    {
        var stickers = StickerUpgrade.GetPlainStickers();
        if (Outcome != 1 || stickers.Count == 0)
        {
            yield break;
        }

        var (card, sticker) = stickers[RunInfo.RNG.RandiRange(0, stickers.Count - 1)];
        StickerUpgrade.Upgrade(card, sticker, (Sticker.Effect)Enum.Parse(typeof(Sticker.Effect), StickerEffect, true));
    }
}
