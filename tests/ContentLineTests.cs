using Xunit;

public class ContentLineTests
{
    [Fact]
    public void TryGetValue_FalseForMissingAndBlankColumns()
    {
        var line = new[] { "Bug", " ", "" };
        Assert.True(line.TryGetValue(0, out var id));
        Assert.Equal("Bug", id);
        // Whitespace-only counts as blank: false is returned, yet the raw value still comes out.
        Assert.False(line.TryGetValue(1, out var blank));
        Assert.Equal(" ", blank);
        // An index past the end gives false and null.
        Assert.False(line.TryGetValue(3, out var missing));
        Assert.Null(missing);
    }
}
