/*
 * Runs coroutines one at a time in the order they were added. Only the front coroutine advances on
 * each Update.
 */
using System.Collections.Generic;
using System.Text;
using Godot;

public class CoroutineQueue : ICoroutineCollection
{
    private readonly Queue<Coroutine> _queue;

    public int Count => _queue.Count;

    public CoroutineQueue()
    {
        _queue = new Queue<Coroutine>();
    }

    public void Print()
    {
        int id = 0;
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("CoroutineQueue");
        foreach (var queues in _queue)
        {
            builder.AppendLine($"{id}    - {queues.GetCurrent()?.GetType().ToString()}");
            id++;
        }

        GD.Print(builder.ToString());
    }

    public void Add(Coroutine coroutine)
    {
        _queue.Enqueue(coroutine);
    }

    public void Update()
    {
        Coroutine coroutine;
        while (true)
        {
            // Front entries that have already completed, for instance because they were stopped
            // from outside, are dropped first, so the step goes to the first live one.
            if (!_queue.TryPeek(out coroutine)) return;
            if (!coroutine.HasCompleted) break;

            _queue.Dequeue();
        }

        coroutine.Update();
        // A coroutine that finishes on this step leaves the queue at once, and the next one starts
        // on the following Update.
        if (coroutine.HasCompleted)
            _queue.Dequeue();
    }

    public void Clear() => _queue.Clear();

    public void RemoveStackWithCoroutine(Coroutine coroutine)
    {
    }
}
