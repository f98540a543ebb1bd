using System.Collections;

public interface IOnDiscardResolvable
{
    /// <summary>
    /// Same arguments as the other card resolve hooks.
    /// </summary>
    IEnumerator OnDiscard_Resolve(Game game, bool isPlayer, int quantity, Card card);
}
