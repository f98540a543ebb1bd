using System.Collections;

public interface IStartOfTurnResolvable
{
    /// <summary>
    /// Coroutine with no arguments; implementers need their own state.
    /// </summary>
    IEnumerator StartOfTurnResolvable();
}
