using Xunit;

// Utu's static fields hold StringNames, so only members that touch none of them can run here
// (SteamGameLanguageToLocaleCode reads Locales and needs the engine).
public class UtuTests
{
    [Fact]
    public void TranslationLocaleToFormsLocale_GivesTheFeedbackFormLanguage()
    {
        Assert.Equal("pt-br", Utu.TranslationLocaleToFormsLocale("br"));
        Assert.Equal("zh-Hans", Utu.TranslationLocaleToFormsLocale("zh_Hans"));
        Assert.Equal("zh-Hant", Utu.TranslationLocaleToFormsLocale("zh_Hant"));
        Assert.Equal("de", Utu.TranslationLocaleToFormsLocale("de"));
        Assert.Equal("en", Utu.TranslationLocaleToFormsLocale("en"));
        Assert.Equal("en", Utu.TranslationLocaleToFormsLocale("de_DE"));
    }
}
