using System.Collections;
using Godot;

public class StorySelection_UpgradeSticker : StorySelection
{
    string StickerEffect => Entry.Parameters[0];

    /// <summary>
    /// Reads the third parameter; the second is not read here.
    /// </summary>
    int PercentageChance0100 => int.Parse(Entry.Parameters[2]);

    public override IEnumerator Run()
    {
        
        yield break;
    }
}
