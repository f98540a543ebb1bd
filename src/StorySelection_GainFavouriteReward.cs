/*
 * Offers one sticker with a rolled finish. Initialize picks the sticker and the effect once, and
 * Run later grants exactly that choice through the reward overlay. The sticker is chosen by
 * falling back in order: a one-time match of the Steamworks user name against unlocked stickers,
 * then the player's recorded favourite, then a random sticker.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class StorySelection_GainFavouriteReward : StorySelection
{
    int GoldChance => int.Parse(Entry.Parameters[0]);
    int HoloChance => int.Parse(Entry.Parameters[1]);

    string _stickerId;
    Sticker.Effect _effect;

    public override void Initialize()
    {
        _stickerId = ReadPlayersMindForFavouriteSticker();

        // The ranges stack: with HoloChance 10 and GoldChance 20, rolls 1 to 10 give holographic,
        // 11 to 30 give gold, and 31 to 100 give none.
        int random = RunInfo.RNG.RandiRange(1, 100);
        if (random <= HoloChance)
        {
            _effect = Sticker.Effect.Holographic;
        }
        else if (random <= (HoloChance + GoldChance))
        {
            _effect = Sticker.Effect.Gold;
        }
        else
        {
            _effect = Sticker.Effect.None;
        }
    }

    public override object[] SubTextLocalizationParams
    {
        get
        {
            return new object[] { TextIcon.StickerToIcon(_stickerId, 80) };
        }
    }

    public string ReadPlayersMindForFavouriteSticker()
    {
        // The checkpoint is completed before searching, so this name match is tried at most once,
        // even when nothing matches.
        if (!TutorialRunner.HasCompletedCheckpoint("LunaOrb") && Steamworks.SteamClient.IsValid)
        {
            TutorialRunner.CompleteCheckpoint("LunaOrb");

            var stickerSet = GameDb.RewardPoolRepository.GetRewardPool("AnimalSet").GetUnlocked().Where(s => s.RewardTypeId == "Sticker").ToList();

            string name = Steamworks.SteamClient.Name;

            foreach (var animal in stickerSet)
            {
                // The match is a case-insensitive substring test, and the first matching sticker
                // in pool order wins.
                if (name.Contains(animal.RewardId, StringComparison.CurrentCultureIgnoreCase))
                {
                    return animal.RewardId;
                }
            }
        }

        var playerFavourite = RunInfoStats.GetFavoriteSticker();
        if (!string.IsNullOrEmpty(playerFavourite))
        {
            return playerFavourite;
        }

        return GameDb.StickerRepository.GetRandom().StickerId;
    }

    public override IEnumerator Run()
    {
        Story.RewardOverlay.Visible = true;
        yield return Story.RewardOverlay.GainRewards(_stickerId, "Sticker", _effect, true);
        Story.RewardOverlay.Visible = false;
    }
}
