public interface IId
{
    /// <summary>
    /// Read-only string key.
    /// </summary>
    string Id { get; }
}
