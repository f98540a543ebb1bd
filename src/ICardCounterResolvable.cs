/*
 * Card resolution hooks: one reports through its bool whether it supplies an enumerator, the other
 * runs after a card resolves.
 */
using System.Collections;

public interface ICardCounterResolvable
{
    bool CardCounterResolve(Game game, Card card, out IEnumerator enumerator);
}

public interface IAfterCardResolveResolvable
{
    IEnumerator AfterCardResolve_Resolve(Game game, bool isPlayer, int quantity, Card card);
}
