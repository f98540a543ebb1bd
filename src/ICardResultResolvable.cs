using System.Collections;

/// <summary>
/// Resolution is an IEnumerator, so it can yield across several steps.
/// </summary>
public interface ICardResultResolvable
{
    IEnumerator CardResult_Resolve(Game game, bool isPlayer, int quantity, Card card);
}
