using System;
using System.Linq;
using Xunit;

public class StickerEffectTests
{
    [Fact]
    public void EveryEffect_IsCreatedByTypeName_AndHoldEffectsCarryTheHoldKeyword()
    {
        var effectTypes = typeof(StickerEffectResource).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(StickerEffectResource)) && !t.IsAbstract)
            .ToList();
        Assert.NotEmpty(effectTypes);

        foreach (var type in effectTypes)
        {
            // StickerRepository.CreateResource makes effects from the ScriptType column this way.
            var effect = (StickerEffectResource)Activator.CreateInstance(type);
            var keywords = effect.GetKeywords(1);
            Assert.NotNull(keywords);
            Assert.DoesNotContain(keywords, string.IsNullOrWhiteSpace);

            // Dodo advances only stickers that have the end-turn hook and the "hold" keyword.
            if (effect is IHoldable)
            {
                Assert.True(effect is IOnStickerEndTurnResolvable, type.Name);
                Assert.Contains(KeywordLibrary.HoldThisRoundKeyword_Id, keywords);
            }
        }
    }

    [Fact]
    public void CopyValuesFrom_CarriesActivationCountOnlyFromTheSameKind()
    {
        // A copied card keeps how often its decaying or growing stickers have fired.
        var robin = new StickerEffect_Robin { TimesActivated = 3 };
        var robinCopy = new StickerEffect_Robin();
        robinCopy.CopyValuesFrom(robin);
        Assert.Equal(3, robinCopy.TimesActivated);

        var swanCopy = new StickerEffect_Swan();
        swanCopy.CopyValuesFrom(new StickerEffect_Swan { TimesActivated = 2 });
        Assert.Equal(2, swanCopy.TimesActivated);

        var iceCubeCopy = new StickerEffect_IceCube();
        iceCubeCopy.CopyValuesFrom(new StickerEffect_IceCube { TimesActivated = 4 });
        Assert.Equal(4, iceCubeCopy.TimesActivated);

        var parasolCopy = new StickerEffect_Parasol();
        parasolCopy.CopyValuesFrom(new StickerEffect_Parasol { TimesActivated = 5 });
        Assert.Equal(5, parasolCopy.TimesActivated);

        // Another kind leaves the count alone.
        swanCopy.CopyValuesFrom(robin);
        Assert.Equal(2, swanCopy.TimesActivated);
    }
}
