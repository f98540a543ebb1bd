    /*
     * Handles localisation: a table of supported languages, each with a code, native name and
     * index, drives loading one translation resource per code and picking the active locale from
     * the Steam client language or the OS locale. The Tr extension methods normalise a key,
     * translate it through Godot's TranslationServer, then expand [icon=...] tags into TextIcon
     * markup and [keyword=...] tags through StickerEffectResource. Icons are expanded before
     * keywords, so keyword output is never scanned for icon tags. Lookups by code or index scan
     * the table linearly.
     */
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using Godot;
    using Steamworks;

    public static class Utu
    {
        public enum Language
        {
            English,
            BrazilianPortuguese,

            German,

            Spanish,

            French,

            Japanese,

            Polish,

            Chinese,

            Russian,

            TraditionalChinese,

            Korean,
        }

        private static readonly string _whiteSpace = " "; // spacing problems in localisation file

        /// <summary>
        /// Each entry's Index equals its enum position, 0 to 10, and is what the index lookup and
        /// GetCurrentLocaleIndex use; Code names the translation resource, so a new language needs
        /// a matching resource and a unique index.
        /// </summary>
        public static readonly Dictionary<Language, LocaleData> Locales = new Dictionary<Language, LocaleData>
        {
            { Language.English, new LocaleData("en", "English", 0) },
            { Language.BrazilianPortuguese, new LocaleData("br", "Português-Brasil", 1) },
            { Language.German, new LocaleData("de", "Deutsch", 2) },
            { Language.Spanish, new LocaleData("es", "Español", 3) },
            { Language.French, new LocaleData("fr", "Français", 4) },
            { Language.Japanese, new LocaleData("ja", "日本語", 5) },
            { Language.Polish, new LocaleData("pl", "Polski", 6) },
            { Language.Chinese, new LocaleData("zh_Hans", "简体中文", 7) },
            { Language.Russian, new LocaleData("ru", "Русский", 8) },
            { Language.TraditionalChinese, new LocaleData("zh_Hant", "繁體中文", 9) },
            { Language.Korean, new LocaleData("ko", "한국어", 10) },
        };

        public static string Tr(this string key)
        {
            try
            {
                // Deletes every plain space, trims other surrounding whitespace and upper-cases,
                // so " main menu" becomes "MAINMENU"; translation keys must be stored in that
                // form.
                key = key.Replace(_whiteSpace, string.Empty).Trim().ToUpper();
                // Godot returns the key unchanged when no translation exists, so a missing entry
                // shows up as the upper-case key instead of failing.
                var trResult = TranslationServer.Translate(key);
                var iconsReplaced = ReplaceIcons(trResult);

                return ReplaceKeywords(iconsReplaced);
            }
            catch (System.Exception e)
            {
                // Any failure, including an unknown icon name thrown by ReplaceIcon, yields the
                // normalised key rather than the caller's text, because key was reassigned above.
                GD.PrintErr(e);
                return key;
            }
        }

        public static string Tr(this string key, params object[] args)
        {
            try
            {
                key = key.Replace(_whiteSpace, string.Empty).Trim().ToUpper();
                // Arguments are formatted in before tag expansion, so an argument may itself carry
                // [icon=...] or [keyword=...] tags; a placeholder past the argument count, e.g.
                // {1} with one argument, throws FormatException and lands in the catch.
                var trResult = string.Format(TranslationServer.Translate(key), args);
                var iconsReplaced = ReplaceIcons(trResult);
                return ReplaceKeywords(iconsReplaced);
            }
            catch (System.Exception e)
            {
                GD.PrintErr($"{e} (key: {key}, args: {string.Join(", ", args)})");
                return key;
            }
        }

        /// <summary>
        /// Replaces each [input=X] tag with X after running X through the same replacement again,
        /// so "press [input=jump]" becomes "press jump".
        /// </summary>
        private static string ReplaceInput(string input)
        {
            // The lazy .*? ends a match at the first closing bracket, so two tags in one string
            // are matched separately rather than as one span.
            const string pattern = @"\[input=(.*?)\]"; // Regular expression to match [input=...]

            string result = Regex.Replace(input, pattern, match =>
            {
                string template = match.Groups[1].Value; // Extract the parameter

                return ReplaceInput(template);
            });

            return result;
        }

        private static string ReplaceIcons(string input)
        {
            const string pattern = @"\[icon=(.*?)\]";

            string result = Regex.Replace(input, pattern, match =>
            {
                string template = match.Groups[1].Value; // Extract the parameter
                return ReplaceIcon(template);
            });

            return result;
        }

        private static string ReplaceKeywords(string input)
        {
            const string pattern = @"\[keyword=(.*?)\]";

            string result = Regex.Replace(input, pattern, match =>
                                                          {
                                                              string template = match.Groups[1].Value; // Extract the parameter
                                                              return ReplaceKeyword(template);
                                                          });

            return result;
        }

        private static string ReplaceKeyword(string keyword)
        {
            // The keyword text comes wholly from StickerEffectResource.Keyword; the name reaches
            // it exactly as written between '=' and ']', with no case change.
            return StickerEffectResource.Keyword(keyword);
        }

        /// <summary>
        /// Names must match exactly in lower case, and "web" and "spiderweb" give the same icon;
        /// every icon is requested at size 30, and any other name throws, which makes the calling
        /// Tr return its bare key.
        /// </summary>
        private static string ReplaceIcon(string icon)
        {
            return icon switch
                   {
                       "snake"       => TextIcon.Snake(30),
                       "star"        => TextIcon.Star(30),
                       "bug"         => TextIcon.Bug(30),
                       "card"        => TextIcon.Card(30),
                       "cardpurple"  => TextIcon.CardPurple(30),
                       "cardpink"    => TextIcon.CardPink(30),
                       "candy"       => TextIcon.Candy(30),
                       "candypink"   => TextIcon.CandyPink(30),
                       "fish"        => TextIcon.Fish(30),
                       "tennisball"  => TextIcon.TennisBall(30),
                       "coin"        => TextIcon.Coin(30),
                       "stegosaur"   => TextIcon.Stegosaur(30),
                       "cat"         => TextIcon.Cat(30),
                       "baseball"    => TextIcon.BaseBall(30),
                       "musicnote"   => TextIcon.MusicNote(30),
                       "streak"      => TextIcon.Streak(30),
                       "stardark"    => TextIcon.StarDark(30),
                       "starpink"    => TextIcon.StarPink(30),
                       "shell"       => TextIcon.Shell(30),
                       "turtle"      => TextIcon.Turtle(30),
                       "leaf"        => TextIcon.Leaf(30),
                       "shield"      => TextIcon.Shield(30),
                       "shieldpink"  => TextIcon.ShieldPink(30),
                       "chickenegg"  => TextIcon.ChickenEgg(30),
                       "chicken"     => TextIcon.Chicken(30),
                       "hen"         => TextIcon.Hen(30),
                       "snowflake"   => TextIcon.Snowflake(30),
                       "robotpart"   => TextIcon.RobotPart(30),
                       "dandelion"   => TextIcon.Dandelion(30),
                       "rose"        => TextIcon.Rose(30),
                       "tulip"       => TextIcon.Tulip(30),
                       "marigold"    => TextIcon.Marigold(30),
                       "waterlily"   => TextIcon.WaterLily(30),
                       "pirate"      => TextIcon.Pirate(30),
                       "parrot"      => TextIcon.Parrot(30),
                       "pigeon"      => TextIcon.Pigeon(30),
                       "day"         => TextIcon.Day(30),
                       "night"       => TextIcon.Night(30),
                       "spiderweb"   => TextIcon.SpiderWeb(30),
                       "web"         => TextIcon.SpiderWeb(30),
                       "mushroom"    => TextIcon.Mushroom(30),
                       "quest"       => TextIcon.Quest(30),
                       "dentist"     => TextIcon.Dentist(30),
                       "candytax"    => TextIcon.CandyTax(30),
                       "cowboyhat"   => TextIcon.CowboyHat(30),
                       "poison"      => TextIcon.Poison(30),
                       _             => throw new System.ArgumentOutOfRangeException(nameof(icon), icon, null),
                   };
        }

        public static void LoadLocalization(bool useSteam)
        {
            foreach (var locale in Locales)
            {
                var path = $"res://Translations.{locale.Value.Code}.translation";
                var translation = GD.Load<Translation>(path);
                if (translation != null)
                {
                    TranslationServer.AddTranslation(translation);
                }
                else
                {
                    GD.PushError("Failed to load translation: " + path);
                }
            }

            // Logs what the TranslationServer reports as loaded, which makes a failed load visible
            // as an absent entry.
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Loaded locales:");
            var loadedLocales = TranslationServer.Singleton.GetLoadedLocales();
            foreach (var loadedLocale in loadedLocales)
            {
                stringBuilder.AppendLine($" - {loadedLocale}");
            }

            GD.Print(stringBuilder.ToString());

            // Only this branch picks a locale; with a running Steam client its game language
            // setting wins, otherwise the OS locale is read.
            if (useSteam)
            {
                var steamLocaleCode = string.Empty;

                if (SteamClient.IsValid)
                {
                    steamLocaleCode = SteamGameLanguageToLocaleCode(SteamApps.GameLanguage);

                    GD.Print("User Steam locale: " + steamLocaleCode);
                }
                else
                {
                    steamLocaleCode = OS.GetLocale();

                    GD.Print("User OS locale: " + steamLocaleCode);
                }

                // A code in Locales is used whole (e.g. "zh_Hans"); otherwise only the part before the
                // first '_' is compared, e.g. OS locale "de_DE" becomes "de". Anything not found in
                // Locales falls back to English.
                var firstCode = TryGetLocaleData(steamLocaleCode, out var _) ? steamLocaleCode : steamLocaleCode.Split('_')[0];

                TranslationServer.SetLocale(TryGetLocaleData(firstCode, out var _) ? firstCode : (string)Locales[Language.English].Code);
            }
        }

        /// <summary>
        /// Returns the first entry whose Code equals the given code; a miss gives false and a null
        /// localeData, so callers must check the result first.
        /// </summary>
        public static bool TryGetLocaleData(StringName code, out LocaleData localeData)
        {
            foreach (var locale in Locales)
            {
                if (locale.Value.Code == code)
                {
                    localeData = locale.Value;
                    return true;
                }
            }
            localeData = null;
            return false;
        }

        /// <summary>
        /// Matches on LocaleData.Index rather than enum value or table position, though the table
        /// keeps them equal; index 5 finds Japanese.
        /// </summary>
        public static bool TryGetLocaleData(int index, out LocaleData localeData)
        {
            foreach (var locale in Locales)
            {
                if (locale.Value.Index == index)
                {
                    localeData = locale.Value;
                    return true;
                }
            }
            localeData = null;
            return false;
        }

        /// <summary>
        /// Maps Steam's language names to table codes; both "spanish" and "latam" become Spanish,
        /// and any unlisted name falls back to "en", the English code.
        /// </summary>
        public static string SteamGameLanguageToLocaleCode(string language)
        {
            return language switch
            {
                "english" => (string)Locales[Language.English].Code,
                "french" => (string)Locales[Language.French].Code,
                "german" => (string)Locales[Language.German].Code,
                "japanese" => (string)Locales[Language.Japanese].Code,
                "polish" => (string)Locales[Language.Polish].Code,
                "brazilian" => (string)Locales[Language.BrazilianPortuguese].Code,
                "spanish" => (string)Locales[Language.Spanish].Code,
                "latam" => (string)Locales[Language.Spanish].Code,
                "schinese" => (string)Locales[Language.Chinese].Code,
                "tchinese" => (string)Locales[Language.TraditionalChinese].Code,
                "russian" => (string)Locales[Language.Russian].Code,
                "koreana" => (string)Locales[Language.Korean].Code,
                _ => "en"
            };
        }

        /// <summary>
        /// Most codes pass through, "br" becomes "pt-br", the Chinese codes swap '_' for '-', and
        /// anything unlisted, English included, gives "en".
        /// </summary>
        public static string TranslationLocaleToFormsLocale(string language)
        {
            return language switch
            {
                "de" => "de",
                "fr" => "fr",
                "pl" => "pl",
                "ja" => "ja",
                "br" => "pt-br",
                "es" => "es",
                "zh_Hans" => "zh-Hans",
                "zh_Hant" => "zh-Hant",
                "ru" => "ru",
                "ko" => "ko",
                _ => "en"
            };
        }

        /// <summary>
        /// Compares the current locale exactly against each code, so a regional locale such as
        /// "de_DE" set elsewhere finds no match; that case logs an error and returns English's
        /// index 0.
        /// </summary>
        public static int GetCurrentLocaleIndex()
        {
            var currentLocale = TranslationServer.Singleton.GetLocale();
            foreach (var locale in Locales)
            {
                if (locale.Value.Code == (StringName)currentLocale)
                {
                    return locale.Value.Index;
                }
            }

            GD.PrintErr("Failed to get language locale index ('" + currentLocale + "')");
            return Locales[Language.English].Index;
        }
    }
