using System;
using System.Linq;
using Xunit;

public class CounterTests
{
    [Fact]
    public void CreateNew_CopiesTheCounterKindIntoTheRequestedArea()
    {
        var counterTypes = typeof(CounterResource).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(CounterResource)) && !t.IsAbstract)
            .ToList();
        Assert.NotEmpty(counterTypes);

        var ids = counterTypes.Select(type =>
        {
            var ctor = type.GetConstructors().Single();
            var takesArea = ctor.GetParameters().Length == 1;
            var template = (CounterResource)ctor.Invoke(takesArea ? new object[] { Counter.Area.Global } : Array.Empty<object>());

            var copy = template.CreateNew(Counter.Area.Global);
            Assert.NotSame(template, copy);
            Assert.IsType(type, copy);
            Assert.Equal(template.Id, copy.Id);
            Assert.Equal(Counter.Area.Global, copy.Area);

            // Treasure Map moves stolen counters to the thief's side through CreateNew. Bug
            // counters take an area but live only in the global area (a side request is logged).
            if (takesArea && type != typeof(BugCounter))
            {
                Assert.Equal(Counter.Area.Player, template.CreateNew(Counter.Area.Player).Area);
                Assert.Equal(Counter.Area.Opponent, template.CreateNew(Counter.Area.Opponent).Area);
            }

            return template.Id;
        }).ToList();

        // Counters are looked up in the counter table and on the board by Id.
        Assert.Equal(ids.Count, ids.Distinct().Count());
    }
}
