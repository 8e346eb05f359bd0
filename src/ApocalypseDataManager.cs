using UnityEngine;

/// <summary>
/// The game's apocalypses; a share card is dressed from one apocalypse's data.
/// </summary>
public class ApocalypseDataManager : MonoBehaviour
{
    /// <summary>
    /// One apocalypse: its place in the list and its share card layers and texts.
    /// </summary>
    public class ApocalypseData
    {
        public int Index;
        public SocialShareData LoadedShareData;
    }
}
