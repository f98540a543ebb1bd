/*
 * Runs stacks of coroutines strictly in order. Only the front stack advances each Update, and
 * nested enumerators and coroutines are pushed and resumed as in the stack list. After the front
 * stack empties, the next one starts on the following Update.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public class CoroutineStackQueue : ICoroutineCollection
{
    public Queue<Stack<Coroutine>> _activeCoroutines;

    public int Count => _activeCoroutines.Count;

    public CoroutineStackQueue()
    {
        _activeCoroutines = new Queue<Stack<Coroutine>>();
    }

    public void Add(Coroutine coroutine)
    {
        var stack = new Stack<Coroutine>();
        stack.Push(coroutine);
        _activeCoroutines.Enqueue(stack);
        
        // Only a stack that lands at the front, meaning the queue was empty, takes its first step
        // now. The others wait their turn.
        if(_activeCoroutines.Peek() == stack)
        UpdateCoroutineStack(stack);
    }

    public void Clear() => _activeCoroutines.Clear();


    public void Print()
    {
        int id = 0;
        GD.Print("CoroutineStackQueue");
        foreach (var coroutines in _activeCoroutines)
        {
            GD.Print($"Stack Id: {id}");
            int stackId = 0;
            foreach (var stackCoroutine in coroutines)
            {
                GD.Print($"{stackId}    - {stackCoroutine.GetCurrent()?.GetType().ToString()}");
                stackId++;
            }

            id++;
        }
    }

    public void Update()
    {
        if (!_activeCoroutines.TryPeek(out var result))
            return;
        UpdateCoroutineStack(result);
    }

    private void UpdateCoroutineStack(Stack<Coroutine> coroutineStack)
    {
        var currentCoroutine = coroutineStack.Peek();
        // When the top ends, it is popped and the coroutine below resumes in this same call. With
        // nothing left, the stack leaves the queue.
        if (!currentCoroutine.Update())
        {
            coroutineStack.Pop();

            if (coroutineStack.Count == 0)
            {
                _activeCoroutines.Dequeue();
                return;
            }

            UpdateCoroutineStack(coroutineStack);
            return;
        }

        var current = currentCoroutine.GetCurrent();
        if (current is IEnumerator subIEnumerator)
        {
            // A yielded enumerator becomes the new top and runs its first step now, so the parent
            // waits until it ends.
            coroutineStack.Push(new Coroutine(subIEnumerator));
            UpdateCoroutineStack(coroutineStack);
            return;
        }


        if (current is Coroutine subCoroutine)
        {
            // A finished Coroutine is not pushed, and the parent resumes on the next Update.
            if (subCoroutine.HasCompleted) return;

            coroutineStack.Push(subCoroutine);
            UpdateCoroutineStack(coroutineStack);
            return;
        }

        return;
    }

    public void RemoveStackWithCoroutine(Coroutine coroutine)
    {
    }
}
