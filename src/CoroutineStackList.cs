/*
 * Runs coroutines side by side, each as a stack. A coroutine that yields an enumerator or an
 * unfinished Coroutine gets it pushed on top, and the top runs until it ends, then the one below
 * resumes. Nested steps and resumes happen within the same update, and a stack is dropped once it
 * is empty.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public class CoroutineStackList : ICoroutineCollection
{
    public List<Stack<Coroutine>> _activeCoroutines;

    public int Count => _activeCoroutines.Count;

    public CoroutineStackList()
    {
        _activeCoroutines = new List<Stack<Coroutine>>();
    }

    public void Print()
    {
        int id = 0;
        GD.Print("CoroutineStackList");
        foreach (var coroutines in _activeCoroutines)
        {
            GD.Print($"Stack Id: {id}");
            int stackId = 0;
            foreach (var stackCoroutine in coroutines)
            {
                var currentItem = stackCoroutine.GetCurrent();
                if (currentItem == null) continue;
                var coroutineString = currentItem.ToString();
                GD.Print($"{stackId}    - {coroutineString}");
                stackId++;
            }

            id++;
        }
    }

    public void Add(Coroutine coroutine)
    {
        var stack = new Stack<Coroutine>();
        stack.Push(coroutine);
        _activeCoroutines.Add(stack);
        // The new coroutine takes its first step right away.
        UpdateCoroutineStack(stack);
    }

    public void RemoveStackWithCoroutine(Coroutine coroutine)
    {

        foreach (var coroutineStack in _activeCoroutines)
        {
            if(!coroutineStack.Contains(coroutine))continue;
            
            _activeCoroutines.Remove(coroutineStack);
            return;
        }
    }

    public void Clear() => _activeCoroutines.Clear();

    public void Update()
    {
        // Iterates backwards because updating a stack can remove it from the list.
        for (int i = _activeCoroutines.Count - 1; i >= 0; i--)
        {
            var coroutines = _activeCoroutines[i];
            UpdateCoroutineStack(coroutines, 0);
        }
    }

    private void UpdateCoroutineStack(Stack<Coroutine> coroutines, int recursionCount = 0)
    {
        // Caps one frame's chain of pushes and pops, for example a run of sub-coroutines that
        // finish at once, at about 10000 steps.
        if (recursionCount > 10000) return;
        var currentCoroutine = coroutines.Peek();
        if (!currentCoroutine.Update())
        {
            // The finished top is popped, and the recursive call resumes the parent below it in
            // this same frame.
            coroutines.Pop();

            if (coroutines.Count == 0)
            {
                _activeCoroutines.Remove(coroutines);
                return;
            }

            UpdateCoroutineStack(coroutines, ++recursionCount);
            return;
        }

        if (currentCoroutine.GetCurrent() is IEnumerator subIEnumerator)
        {
            coroutines.Push(new Coroutine(subIEnumerator));
            UpdateCoroutineStack(coroutines, ++recursionCount);
            return;
        }


        if (currentCoroutine.GetCurrent() is Coroutine subCoroutine)
        {
            // An already finished Coroutine is not pushed, and its parent continues on the next
            // update.
            if (subCoroutine.HasCompleted) return;
            coroutines.Push(subCoroutine);
            UpdateCoroutineStack(coroutines, ++recursionCount);
            return;
        }

        return;
    }
}
