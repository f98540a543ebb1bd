public interface ICoroutineCollection
{
    /// <summary>
    /// Count is read-only; entries change only through the methods below.
    /// </summary>
    int Count { get; }

    void Add(Coroutine coroutine);
    void RemoveStackWithCoroutine(Coroutine coroutine);
    void Update();
    void Clear();
    void Print();
}
