public interface IEvent
{
    /// <summary>
    /// Parameters arrive as raw strings; parsing is left to implementers.
    /// </summary>
    void InitializeEvent(string poolId, string[] parameters);
}
