/*
 * Builds the share-destination popup. On Awake it clones ButtonsTemplate under ButtonsHolder for
 * each entry in Providers, then labels each clone and gives it an icon from Resources. LaunchPopup
 * shows the popup with the texture to be shared as a preview. ClosePopup asks SocialShareManager
 * to clear its share screen, then hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetSocialPopup : MelriLor.Core.Singleton<GetSocialPopup> {
    public GameObject Popup;
    public GameObject ButtonsTemplate;
    public GameObject ButtonsHolder;
    public Image ShareImage; 
    // Awake calls Initialise, which makes one destination button per provider, once.
    public string[] Providers;

    private void Awake() {
        Initialise();
    }

    public void Initialise() {
        foreach (string provider in Providers) InitialiseProvider(provider);
    }

    void Update() {
        
    }

    void InitialiseProvider(string provider) {
        MelriLor.Core.Log.Debug("GetSocialPopup: provider: " + provider);

        // Each clone carries the template's ShareDestinationButton, and that button later passes a
        // tap to SocialShareManager.ShareWith.
        GameObject button = Instantiate(ButtonsTemplate);

        // Passing false keeps the template's local layout values instead of preserving its world
        // position; the scale is then reset to one.
        button.transform.SetParent(ButtonsHolder.transform, false);
        button.transform.localScale = Vector3.one;

        ShareDestinationButton destinationButton = button.GetComponent<ShareDestinationButton>();
        destinationButton.Populate(provider);

        Debug.Log("Destination:" + provider);

        string providerName = provider;

        // The comparison ignores case, so "NativeShare" and "nativeshare" both load the icon named
        // nativeshare_android; any other provider name is used as given.
        if (providerName.ToLower() == "nativeshare")
        {
            providerName = "nativeshare_android";
        }
        Sprite button_image = Resources.Load<Sprite>("GetSocialIcon/" + providerName);

        // When no sprite exists at that path, the clone keeps whatever image the template had.
        if (button_image != null)
        {
            destinationButton.destinationImage.sprite = button_image;
            destinationButton.destinationImage.SetAllDirty();
        }
    }

    public void LaunchPopup(Texture2D image) {

        // A null texture leaves the previous preview sprite in place; otherwise the whole texture
        // becomes the sprite, pivoted at its bottom-left corner.
        if (image != null)
        {
            ShareImage.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), Vector2.zero);
        }
        Popup.SetActive(true);
    }

    public void ClosePopup() {

        // Clearing first hides the share screen, unblocks game input and raises OnShareComplete,
        // and only then does the popup disappear.
        SocialShareManager.Instance.Clear();
        Popup.SetActive(false);
    }

}
