using System.Collections;

public interface IOnDrawResolvable
{
    /// <summary>
    /// Same arguments as the other card resolve hooks.
    /// </summary>
    IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card);
}
