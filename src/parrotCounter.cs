/*
 * A text-only counter whose description shows quantity times the first data parameter as the
 * number of stickers; for example, 3 parrots with a parameter of 2 shows 6. Its only keyword is
 * echo.
 */
using System;
using Godot;

public class ParrotCounter : CounterResource
{
    int EchoHowManyStickers => Int32.Parse(Data.Parameters[0]);

    public ParrotCounter(Counter.Area area) : base("Parrot", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new ParrotCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_PARROT", new object[] { quantity * EchoHowManyStickers });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "echo" };
    }
}
