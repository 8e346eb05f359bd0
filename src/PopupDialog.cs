/*
 * Shows one shared modal dialog, found lazily through Instance, in either an OK layout or a yes/no
 * layout, and holds a single pending callback for it. Each Show call switches the button groups
 * and the optional picture, opens the screen and replaces any earlier callback. OnClickYes hides
 * the dialog and then runs the saved callback, while OnClickNo only hides it and drops the
 * callback.
 */
using UnityEngine;

public class PopupDialog : MonoBehaviour
{
	public GameObject dialogScreen;
	public GameObject yesNoButtons;
	public GameObject OKButton;
	public GameObject girlImage;
	public ClickerButtonSound yesButtonSound;
	
	private static PopupDialog _instance;
	
	public delegate void objectDelegate();
	/// <summary>
	/// The one pending response. Showing another dialog overwrites it, so only the latest caller is
	/// answered.
	/// </summary>
	private event objectDelegate OnClickOk;
	
	public static PopupDialog Instance
	{
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<PopupDialog>();
			}
			return _instance;
		}
	}

	void Start() {
		// Hiding here also clears the callback, so a Show made before this component's Start is
		// undone.
		HideDialog();
	}
	
	public void ShowInfoDialog(string title, string message, string description, objectDelegate response, bool showGirl = true) {
		// With no dialogScreen assigned, nothing is shown and the response is not stored.
		if (dialogScreen != null) {
			if (girlImage != null)
				girlImage.SetActive(showGirl);

			if (yesNoButtons != null)
				yesNoButtons.SetActive(false);

			if (OKButton != null)
				OKButton.SetActive(true);

			dialogScreen.SetActive(true);
			this.OnClickOk = response;
		}
	}
	
	public void ShowYesNoDialog(string title, string message, string description, objectDelegate response, bool showGirl = true, ClickerSound soundOnYes = ClickerSound.selection) {
		if (dialogScreen != null) {
			if (girlImage != null)
				girlImage.SetActive(showGirl);

			if (yesNoButtons != null)
				yesNoButtons.SetActive(true);

			if (OKButton != null)
				OKButton.SetActive(false);

			if (yesButtonSound != null)
				yesButtonSound.sound = soundOnYes;

			dialogScreen.SetActive(true);
			this.OnClickOk = response;
		}
	}
	
	public bool IsDialogShowing() {
		return dialogScreen != null && dialogScreen.activeSelf;
	}
	
	void HideDialog() {
		if (dialogScreen != null) {
			dialogScreen.SetActive(false);
		}
		this.OnClickOk = null;
	}
	
	/// <summary>
	/// The callback runs after HideDialog, so a callback that opens another dialog keeps it open.
	/// </summary>
	public void OnClickYes () {
		objectDelegate response = this.OnClickOk;
		HideDialog();
		if(response  != null) {
			response();
		}
	}
	public void OnClickNo () {
		HideDialog();
	}
}
