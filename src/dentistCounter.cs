/*
 * A global counter that caps both sides' candy at a limit read from its data. When its visual
 * representation is created, it trims the player's candy and then the opponent's down to that
 * limit; after that, nothing in this class trims candy again.
 */
using System;
using System.Collections;
using Godot;

public class DentistCounter : CounterResource
{
    /// <summary>
    /// Parsed from the first data parameter on every read; a non-numeric value makes Int32.Parse
    /// throw.
    /// </summary>
    public int CandyLimit => Int32.Parse(Data.Parameters[0]);

    public DentistCounter() : base(
        type: "Dentist",
        defaultArea: Counter.Area.Global
    )
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new DentistCounter();
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_DENTIST", new object[] { CandyLimit });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }


    public override IEnumerator OnVisualRepresentationCreated()
    {
        int playerCandy = Game.PlayerCandyBar.CandyCount;
        int opponentCandy = Game.NpcCandyBar.CandyCount;

        // Example: a limit of 5 with the player holding 8 calls AddCandy(-3) to bring it to 5; a
        // count at or below the limit is left untouched.
        if (playerCandy > CandyLimit)
        {
            yield return Game.AddCandy(CandyLimit - playerCandy, true, true);
        }

        if (opponentCandy > CandyLimit)
        {
            yield return Game.AddCandy(CandyLimit - opponentCandy, false, true);
        }
    }
}
