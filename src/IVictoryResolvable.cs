using System.Collections;

public interface IVictoryResolvable
{
    /// <summary>
    /// Coroutine with no arguments; implementers need their own state.
    /// </summary>
    IEnumerator VictoryResolvable();
}
