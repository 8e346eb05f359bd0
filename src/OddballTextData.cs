/// <summary>
/// A roomie's texts as the player reads them.
/// </summary>
public static class OddballTextData
{
    /// <summary>
    /// The roomie's name in the player's language; its name is its text key.
    /// </summary>
    public static string Name(OddballData data)
    {
        return LocalizationManager.Instance.GetLocalizedText(data.Name, data.Name);
    }
}
