// Stand-in for the Steam client library: only the members the game calls. The game language is
// this machine's UI language, named the way the game's callers expect ("english", "brazilian"...).
using System.Globalization;

namespace Steamworks
{
    public static class SteamApps
    {
        public static string GameLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                switch (culture.Name)
                {
                    case "": return "english";
                    case "pt-BR": return "brazilian";
                    case "es-419": return "latam";
                    case "zh-TW": case "zh-HK": case "zh-MO": case "zh-Hant": return "tchinese";
                }

                switch (culture.TwoLetterISOLanguageName)
                {
                    case "zh": return "schinese";
                    case "ko": return "koreana";
                }

                var language = culture.IsNeutralCulture ? culture : culture.Parent;
                return language.EnglishName.ToLowerInvariant();
            }
        }
    }
}
