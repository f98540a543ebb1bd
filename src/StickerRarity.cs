/// <summary>
/// Read from the Rarity column of the sticker data by name, so the data must use these names.
/// </summary>
public enum StickerRarity
{
    Common,
    Uncommon,
    Rare
}
