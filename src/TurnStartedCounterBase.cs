using System.Collections;
using System.Collections.Generic;
using Godot;
using static Counter;

/// <summary>
/// Base class for counters that get affected when or if a turn is started in their owners area.
/// </summary>
public abstract class TurnStartedCounterBase : CounterResource
{
    protected TurnStartedCounterBase(string id, Area area) : base(id, area)
    {

    }

    /// <summary>
    /// Subscribes only while the counter has a visual, and only to its own side's turn start.
    /// Global counters never subscribe.
    /// </summary>
    public override IEnumerator OnVisualRepresentationCreated()
    {
        if (Area == Area.Player)
        {
            Game.PlayerTurnStarted += OnTurnStarted;
        }

        if (Area == Area.Opponent)
        {
            Game.OpponentTurnStarted += OnTurnStarted;
        }

        yield break;
    }

    /// <summary>
    /// Must mirror the subscription above so a destroyed counter stops reacting to turn starts.
    /// </summary>
    public override IEnumerator OnVisualRepresentationDestroyed()
    {
        if (Area == Area.Player)
        {
            Game.PlayerTurnStarted -= OnTurnStarted;
        }

        if (Area == Area.Opponent)
        {
            Game.OpponentTurnStarted -= OnTurnStarted;
        }

        yield break;
    }

    protected abstract IEnumerator OnTurnStarted();
}
