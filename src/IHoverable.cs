public interface IHoverable
{
    /// <summary>
    /// Read-only here; implementers decide when it changes.
    /// </summary>
    bool IsHovered { get; }
}
