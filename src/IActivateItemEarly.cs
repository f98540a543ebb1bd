/// <summary>
/// Marks an item that Items enables before the others.
/// </summary>
public interface IActivateItemEarly
{
}
