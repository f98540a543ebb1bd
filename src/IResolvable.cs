using System.Collections;

public interface IResolvable
{
    /// <summary>
    /// The sticker's effect when its card is played.
    /// </summary>
    IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card);
}
