using System;
using UnityEngine;

/// <summary>
/// Stand-in for an in-app browser (an outside service): nothing is drawn, the address it is asked to
/// show is logged.
/// </summary>
public class WebView
{
    readonly string m_closeButtonName;
    Uri m_uri;

    /// <param name="closeButtonName">The button that closes the browser.</param>
    public WebView(string closeButtonName)
    {
        m_closeButtonName = closeButtonName;
    }

    public void Load(Uri uri)
    {
        m_uri = uri;
    }

    public void Show()
    {
        Debug.Log(string.Format("WebView: {0} (closed by {1})", m_uri, m_closeButtonName));
    }
}
