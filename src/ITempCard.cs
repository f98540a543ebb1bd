/// <summary>
/// Marks a sticker whose card is temporary: the card is freed instead of being discarded.
/// </summary>
public interface ITempCard
{
}
