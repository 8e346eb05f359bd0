/// <summary>
/// Shows a message in the popup dialog, its title and text looked up by localisation key.
/// </summary>
public static class MessagePopup
{
    public static void ShowOfflineMessage()
    {
        ShowErrorMessage("Dialog_Offline", "Dialog_Title_Error");
    }

    public static void ShowErrorMessage(string messageKey, string titleKey)
    {
        string title = LocalizationManager.Instance.GetLocalizedText(titleKey, titleKey);
        string message = LocalizationManager.Instance.GetLocalizedText(messageKey, messageKey);
        UnityEngine.Debug.Log(string.Format("Message: {0}: {1}", title, message));
        if (PopupDialog.Instance != null)
        {
            PopupDialog.Instance.ShowInfoDialog(title, message, string.Empty, null);
        }
    }
}
