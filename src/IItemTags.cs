public interface IItemTags
{
    /// <summary>
    /// Takes an array of tags to test in one call.
    /// </summary>
    bool ContainsAnyTags(string[] tags);
}
