/*
 * Adds one fever at the start of each of the owner's turns, with the owner's side as the fever
 * source. FeverAmount feeds both the description and the AddFever call, so they stay equal.
 */
using System.Collections;

public class Item_Fluffy : ItemResource
{
    int FeverAmount => 1;

    public override string GetDescription()
    {
        return Utu.Tr("ITEM_FLUFFY", FeverAmount);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fever", "fever mult" };
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerTurnStarted += Trigger;
        }
        else
        {
            Game.OpponentTurnStarted += Trigger;
        }
        yield break;
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.FeverBar.AddFever(FeverAmount, IsPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
