using System.Collections;

public interface IEndOfTurnResolvable
{
    /// <summary>
    /// Takes no game or card arguments, unlike the card resolve hooks.
    /// </summary>
    IEnumerator EndOfTurnResolve();
}
