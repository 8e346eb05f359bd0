using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Accept-Language value the server gets for the device's language.
/// </summary>
public static class SystemLanguageHeaderMappings
{
    static readonly Dictionary<SystemLanguage, string> s_headers = new Dictionary<SystemLanguage, string>()
    {
        { SystemLanguage.English, "en" },
        { SystemLanguage.French, "fr" },
        { SystemLanguage.German, "de" },
        { SystemLanguage.Italian, "it" },
        { SystemLanguage.Spanish, "es" },
        { SystemLanguage.Portuguese, "pt" },
        { SystemLanguage.Russian, "ru" },
        { SystemLanguage.Japanese, "ja" },
        { SystemLanguage.Korean, "ko" },
        { SystemLanguage.Chinese, "zh" },
        { SystemLanguage.ChineseSimplified, "zh-Hans" },
        { SystemLanguage.ChineseTraditional, "zh-Hant" }
    };

    /// <summary>
    /// English for a language the game has no texts for.
    /// </summary>
    public static string GetHeaderStringFromSystemLanguage(SystemLanguage language)
    {
        string header;
        return s_headers.TryGetValue(language, out header) ? header : "en";
    }
}
