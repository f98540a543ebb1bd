using System.Collections;
using System.Collections.Generic;
using Xunit;

// CoroutineRunner is static; every test here clears it first, and only this class touches it.
public class CoroutineTests
{
    private readonly List<string> _log = new();

    public CoroutineTests()
    {
        CoroutineRunner.Clear();
        CoroutineRunner.Update(0);
    }

    private IEnumerator Steps(string name, int frames)
    {
        _log.Add(name + "1");
        for (var i = 0; i < frames; i++)
            yield return null;
        _log.Add(name + "2");
    }

    private IEnumerator Parent()
    {
        _log.Add("p1");
        yield return Steps("c", 1);
        _log.Add("p2");
        yield return null;
        _log.Add("p3");
    }

    [Fact]
    public void Run_NestedEnumeratorFinishesBeforeParentResumesInSameFrame()
    {
        CoroutineRunner.Run(Parent());
        // Run steps at once, and the yielded child is stepped in the same call.
        Assert.Equal(new[] { "p1", "c1" }, _log);
        Assert.Equal(1, CoroutineRunner.ProcessingCount);

        CoroutineRunner.Update(0.1);
        Assert.Equal(new[] { "p1", "c1", "c2", "p2" }, _log);

        CoroutineRunner.Update(0.1);
        Assert.Equal("p3", _log[^1]);
        Assert.Equal(0, CoroutineRunner.ProcessingCount);
    }

    private IEnumerator QueuedWithGroup()
    {
        _log.Add("a1");
        yield return CoroutineRunner.WaitAll(Steps("x", 1), Steps("y", 2));
        _log.Add("a2");
    }

    [Fact]
    public void Enqueue_WaitsForWaitAllGroupAndRunsStacksOneAfterAnother()
    {
        CoroutineRunner.Enqueue(QueuedWithGroup());
        CoroutineRunner.Enqueue(Steps("b", 0));
        Assert.Equal(new[] { "a1", "x1", "y1" }, _log);
        Assert.True(CoroutineRunner.IsProcessingQueue);

        for (var frame = 0; frame < 10 && CoroutineRunner.ProcessingCount > 0; frame++)
            CoroutineRunner.Update(0.1);

        Assert.Equal(new[] { "a1", "x1", "y1", "x2", "y2", "a2", "b1", "b2" }, _log);
        Assert.False(CoroutineRunner.IsProcessingQueue);
    }

    private IEnumerator CountdownThenRevert()
    {
        yield return new WaitForSeconds(1f, false);
        _log.Add("revert");
    }

    [Fact]
    public void Stop_KeepsParentFromResumingAfterItsNestedWait()
    {
        // As the settings popup does: Stop during the wait, so Revert never fires.
        var countdown = new Coroutine(CountdownThenRevert());
        CoroutineRunner.Run(countdown);
        CoroutineRunner.Update(0.5);
        countdown.Stop();
        CoroutineRunner.Update(0.6);
        CoroutineRunner.Update(0.6);
        Assert.Empty(_log);
        Assert.Equal(0, CoroutineRunner.ProcessingCount);

        // Removing the stack by its bottom coroutine also drops the nested child on top of it.
        var parent = new Coroutine(Parent());
        CoroutineRunner.Run(parent);
        CoroutineRunner.StopStackListCoroutineStackContainingCoroutine(parent);
        CoroutineRunner.Update(0.1);
        Assert.Equal(new[] { "p1", "c1" }, _log);
        Assert.Equal(0, CoroutineRunner.ProcessingCount);
    }
}
