using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by key, from a "Localizations_xx" table of Key and Value rows.
/// </summary>
public class LocalizationManager : MelriLor.Core.Singleton<LocalizationManager>
{
    public string DefaultLocalizationCode = "en";

    readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

    /// <summary>
    /// Raised each time a table of texts is loaded.
    /// </summary>
    public Action onLocalizationLoaded;

    public string DefaultLocalization
    {
        get { return DefaultLocalizationCode; }
    }

    public void Setup(List<object> data)
    {
        m_texts.Clear();
        foreach (var item in data)
        {
            var row = item as Dictionary<string, object>;
            object key, value;
            if (row != null && row.TryGetValue("Key", out key) && row.TryGetValue("Value", out value))
            {
                m_texts[Convert.ToString(key)] = Convert.ToString(value);
            }
        }
        if (onLocalizationLoaded != null)
        {
            onLocalizationLoaded();
        }
    }

    /// <summary>
    /// The text for the key, or the given default when the table has none.
    /// </summary>
    public string GetLocalizedText(string key, string defaultText)
    {
        string text;
        return key != null && m_texts.TryGetValue(key, out text) ? text : defaultText;
    }
}
