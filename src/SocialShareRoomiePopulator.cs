/*
 * Fills the roomie share view for one Oddball. Texts come from the Oddball's data, room colours
 * and picture from a ShareRoomDefinition chosen by its environment, and the icon from Resources.
 * It also builds a localized share message with the roomie's name, which SocialShareManager reads
 * from FinalShareText.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialShareRoomiePopulator : MonoBehaviour
{
	public string[] SocialTextID;
	public Text RoomieName;
    public Text RoomieDescription;
    public Image NamePanel;
    public Image NamePanelGradient;
    public Image BackgroundColour;
	public Image RoomieIcon;
	public Image RoomImage;
	public Text RoomEnvironment;
	public string FinalShareText;

	public void Populate(Oddball oddball)
	{
		RoomieName.SetText(oddball.Data.Name);
		RoomieDescription.SetText(oddball.Data.Description);
		// Environment is zero-based while the keys are one-based: environment 0 gives the key
		// "Location1_Name" and the asset "RoomieShare/RoomData_1".
		RoomEnvironment.SetText(string.Format("Location{0}_Name", oddball.Data.Environment + 1));

        string roomdataresourceName = "RoomieShare/RoomData_" + (oddball.Data.Environment + 1).ToString();
        // An asset must exist at that path, because Resources.Load returns null otherwise and the
        // colour reads below then throw.
        ShareRoomDefinition roomdata = Resources.Load<ShareRoomDefinition>(roomdataresourceName);
        NamePanel.color = roomdata.NamePlateColour;
        NamePanelGradient.color = roomdata.NamePlateGradient;
        NamePanel.SetAllDirty();
        NamePanelGradient.SetAllDirty();

        RoomImage.overrideSprite = roomdata.RoomImage;
        RoomImage.SetAllDirty();

        BackgroundColour.color = roomdata.BackgroundColour;

        string resourceName = "OddballShareImages/" + oddball.Data.ResourcesName;
        // A missing image loads as null, which clears the override and leaves the icon showing its
        // own sprite.
        RoomieIcon.overrideSprite = Resources.Load<Sprite>(resourceName);
        RoomieIcon.SetAllDirty();

		string shareTextID = SocialTextID.GetRandom();
		// The ID also serves as the fallback text, and its {0} receives the name from
		// OddballTextData.Name.
		FinalShareText = LocalizationManager.Instance.GetLocalizedText(shareTextID, shareTextID);

			string roomieName = OddballTextData.Name(oddball.Data);
			FinalShareText = string.Format(FinalShareText, roomieName);

		gameObject.SetActive(true);
	}

	public void Clear()
	{
        // Only the icon override is reset; colours, texts and the room image stay until the next
        // Populate.
        RoomieIcon.overrideSprite = null;
        gameObject.SetActive(false);
	}
}
