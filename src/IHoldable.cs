public interface IHoldable
{
    /// <summary>
    /// How many end-of-turn ticks the sticker has been held for.
    /// </summary>
    int IncrementCount { get; set; }
}
