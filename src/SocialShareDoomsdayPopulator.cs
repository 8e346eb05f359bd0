/*
 * Fills the doomsday share view from two SocialShareData assets and the given texts, then shows
 * it; Clear hides the view and drops its sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialShareDoomsdayPopulator : MonoBehaviour
{
	public Text DoomsdayText;
	public Text MutantText;
	
	public Image Background;
	public Image ApocalypseBehind;
	public Image Environment;
	public Image Apocalypse;

	public void Populate(SocialShareData apocalypse, SocialShareData environment, string doomsdayText, string mutantText)
	{
		// The two text fields are optional, but the four images are not null-checked and must be
		// assigned.
		if(DoomsdayText != null)
		{
			DoomsdayText.text = doomsdayText;
		}
		if(MutantText != null)
		{
		MutantText.text = mutantText;
		}

		// Only the environment layer comes from the environment asset; the other three layers come
		// from the apocalypse asset.
		Background.sprite = apocalypse.BackgroundLayer;
		Environment.sprite = environment.EnvironmentLayer;
		ApocalypseBehind.sprite = apocalypse.BehindApocalypseLayer;
		Apocalypse.sprite = apocalypse.ApocalypseLayer;


		// A UI Image with no sprite draws as a plain rectangle, so empty layers are disabled
		// rather than shown.
		Background.enabled = Background.sprite != null;
		Environment.enabled = Environment.sprite != null;
		ApocalypseBehind.enabled = ApocalypseBehind.sprite != null;
		Apocalypse.enabled = Apocalypse.sprite != null;

		gameObject.SetActive(true);
	}

    public void Clear()
    {
        gameObject.SetActive(false);
        Background.sprite = null;
        Environment.sprite = null;
        ApocalypseBehind.sprite = null;
        Apocalypse.sprite = null;
    }
}
