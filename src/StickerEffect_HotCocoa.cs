/*
 * Removes up to ConvertHowManySnowflakes global snowflakes and pays stars per snowflake removed.
 */
using System;
using System.Collections;
using Godot;

public class StickerEffect_HotCocoa : StickerEffectResource, IResolvable
{
    public int ConvertHowManySnowflakes => int.Parse(Data.Parameters[0]);
    public int HowManyStarsPerSnowflake => 1;

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_HOTCOCOA", ConvertHowManySnowflakes, GetHowManyStarsPerSnowflake(quantity), ConvertHowManySnowflakes);
    /// <summary>
    /// The rate per snowflake equals quantity, because the base is fixed at 1.
    /// </summary>
    int GetHowManyStarsPerSnowflake(int quantity) => HowManyStarsPerSnowflake + (quantity - 1);
    public override string[] GetKeywords(int quantity) => Array.Empty<string>();

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // With 5 snowflakes on the field, a limit of 3 and quantity 2, three are removed for 6
        // stars. With none present, both calls run with 0.
        int snowflakes = Mathf.Min(ConvertHowManySnowflakes,
            game.GetCounterCountOfType<SnowflakeCounter>(Counter.AreaFlags.Global));
        var source = GetSource(isPlayer);
        yield return game.AddCounters<SnowflakeCounter>(new SnowflakeCounter(), -snowflakes, source);
        yield return game.AddFav(snowflakes*GetHowManyStarsPerSnowflake(quantity), isPlayer);
    }
}
