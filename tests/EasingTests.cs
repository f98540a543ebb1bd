using System;
using System.Linq;
using Xunit;

public class EasingTests
{
    [Fact]
    public void EveryCurve_StartsAtZeroAndEndsAtOne()
    {
        // Finds every concrete Easing subclass; each needs a parameterless constructor or
        // CreateInstance throws.
        var curves = typeof(Easing).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Easing)) && !t.IsAbstract)
            .Select(t => (Easing)Activator.CreateInstance(t))
            .ToList();
        // Guards against passing vacuously when no curve is found.
        Assert.NotEmpty(curves);

        foreach (var curve in curves)
        {
            // Compared to four decimal places.
            Assert.Equal(0f, curve.Evaluate(0f), 4);
            Assert.Equal(1f, curve.Evaluate(1f), 4);
            // In-out curves are symmetric: halfway in time is halfway in value.
            if (curve.GetType().Name.Contains("InOut"))
                Assert.Equal(0.5f, curve.Evaluate(0.5f), 4);
        }
    }
}
