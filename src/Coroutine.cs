/*
 * Wraps an enumerator as a step-by-step task. Each Update advances it once, and HasCompleted turns
 * true when it runs out or when Stop is called.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;


public class Coroutine
{
    protected IEnumerator Enumerator;
    public bool HasCompleted { get; protected set; }
    public static double EngineGetProcessDeltaTime => CoroutineRunner.LastDelta;

    public Coroutine(IEnumerator enumerator)
    {
        this.Enumerator = enumerator;
    }

    public virtual bool Update()
    {
        // After Stop, the enumerator is never advanced again.
        if (this.HasCompleted) return false;

        this.HasCompleted = !this.Enumerator.MoveNext();
        return !this.HasCompleted;
    }

    public virtual void Stop()
    {
        this.HasCompleted = true;
    }

    public virtual object GetCurrent()
    {
        return Enumerator.Current;
    }
}
