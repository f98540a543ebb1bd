using System.Collections;

public interface IEndOfRoundResolvable
{
    /// <summary>
    /// Two hooks per round end, run around the FavBattle.
    /// </summary>
    IEnumerator EndOfRoundResolve_BeforeFavBattle();
    IEnumerator EndOfRoundResolve_AfterFavBattle();
}
