/*
 * Static entry point for coroutines, holding two collections: a stack queue that runs coroutines
 * one after another and a stack list that runs them side by side. Update stores the frame delta
 * that Coroutine.EngineGetProcessDeltaTime reads, then advances the queue and then the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

public static class CoroutineRunner
{
    private static ICoroutineCollection _stackQueue = new CoroutineStackQueue();
    private static ICoroutineCollection _stackList = new CoroutineStackList();

    /// <summary>
    /// True while any queued coroutine is still pending.
    /// </summary>
    public static bool IsProcessingQueue => _stackQueue.Count > 0;
    public static int ProcessingCount => _stackQueue.Count + _stackList.Count;

    // Start is called before the first frame update
    public static void Start()
    {
    }

    public static void Print()
    {
        _stackQueue.Print();
        _stackList.Print();
    }

    #region Queue Interface

    public static void Enqueue(Coroutine coroutine)
    {
        _stackQueue.Add(coroutine);
    }

    public static void Enqueue(IEnumerator enumerator)
    {
        _stackQueue.Add(new Coroutine(enumerator));
    }

    #endregion

    #region List Interface

    public static void Run(Coroutine coroutine)
    {
        _stackList.Add(coroutine);
    }

    public static Coroutine Run(IEnumerator enumerator, GodotObject owner = null)
    {
        // An owned coroutine stops once its owner has been freed.
        var coroutine = new Coroutine(owner == null ? enumerator : WhileValid(enumerator, owner));
        // Adding to the stack list runs the first step immediately, before Run returns.
        _stackList.Add(coroutine);
        return coroutine;
    }

    private static IEnumerator WhileValid(IEnumerator enumerator, GodotObject owner)
    {
        // Validity is checked before each step, so the wrapped enumerator is not advanced after
        // its owner is freed.
        while (GodotObject.IsInstanceValid(owner) && enumerator.MoveNext())
            yield return enumerator.Current;
    }

    /// <summary>
    /// Starts every enumerator side by side on the list, then yields null each frame until all
    /// report completed. Stopped ones count as completed.
    /// </summary>
    public static IEnumerator WaitAll(params IEnumerator[] enumerators)
    {
        var coroutines = new List<Coroutine>();
        foreach (var enumerator in enumerators)
        {
            var coroutine = new Coroutine(enumerator);
            coroutines.Add(coroutine);
            CoroutineRunner.Run(coroutine);
        }

        while (coroutines.Any(c => !c.HasCompleted))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Removes the whole stack that holds the coroutine, so the coroutines waiting on it stop too.
    /// </summary>
    public static void StopStackListCoroutineStackContainingCoroutine(Coroutine coroutine) => _stackList.RemoveStackWithCoroutine(coroutine);

    #endregion

    public static void Update(double delta)
    {
        // Set before the updates so coroutines see this frame's delta.
        LastDelta = delta;
        _stackQueue.Update();
        _stackList.Update();
    }

    public static void Clear()
    {
        _stackList.Clear();
        _stackQueue.Clear();
    }

    public static void ClearList()
    {
        _stackList.Clear();
    }

    public static void ClearQueue()
    {
        _stackQueue.Clear();
    }

    public static double LastDelta;
}
