public interface IWeight
{
    /// <summary>
    /// Integer weight; this interface fixes no range.
    /// </summary>
    int Weight { get; }
}
