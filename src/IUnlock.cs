public interface IUnlock
{
    /// <summary>
    /// Two separate lists, each exposed as a read-only array property.
    /// </summary>
    string[] UnlockRequirements { get; }
    string[] AnyOneOfUnlockRequirements { get; }
}
