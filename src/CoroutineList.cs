/*
 * Keeps independent coroutines that all advance one step per Update and drops those that finish.
 * Yielded values are not followed, so a nested enumerator yielded here is not run.
 */
using System.Collections.Generic;
using System.Text;
using Godot;

public class CoroutineList : ICoroutineCollection
{
    private readonly List<Coroutine> _list;

    public int Count => _list.Count;

    public CoroutineList()
    {
        _list = new List<Coroutine>();
    }

    public void Print()
    {
        int id = 0;
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("CoroutineStackList");
        foreach (var coroutines in _list)
        {
            // Prints the type of each coroutine's last yielded value, or null.
            builder.AppendLine($"{id}    - {coroutines.GetCurrent()?.GetType().ToString() ?? "null"}");
            id++;
        }

        GD.Print(builder.ToString());
    }

    public void Add(Coroutine coroutine)
    {
        _list.Add(coroutine);
    }

    public void Update()
    {
        // Walking from the end lets finished entries be removed without skipping the next one.
        for (var index = _list.Count - 1; index >= 0; index--)
        {
            if (!_list[index].Update())
            {
                _list.RemoveAt(index);
            }
        }
    }

    public void Clear() => _list.Clear();


    public void RemoveStackWithCoroutine(Coroutine coroutine)
    {
    }
}
