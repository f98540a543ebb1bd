public interface INegatable
{
    /// <summary>
    /// Description text for the negated form at the given quantity.
    /// </summary>
    string GetNegatedDescription(int quantity);
}
