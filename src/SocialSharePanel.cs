/*
 * Drives the doomsday share panel. Populate stores an apocalypse's share data with an environment
 * picked by GetRandom, then fills the layered preview and texts. Share hands the same stored data
 * and texts to SocialShareManager and closes the panel. RefreshText rebuilds the texts whenever
 * localization loads, so they follow the current language.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SocialSharePanel : MonoBehaviour 
{
	public Text DoomsdayCountText;
	public Text MutantCountText;
	
	public Image BackgroundLayer;
	public Image ApocalypseBehindLayer;
	public Image EnvironmentLayer;
	public Image ApocalypseLayer;

	public List<SocialShareData> Environments;

	private SocialShareData m_apocalypseData;
	private SocialShareData m_environmentData;
	private int m_apocalypseIndex;

	private string m_doomsdayText;
	private string m_mutantText;

	void Awake () 
	{
		// Subscribing in Awake means the texts refresh on a localization load even before the
		// first Populate.
		LocalizationManager.Instance.onLocalizationLoaded += RefreshText; 
	}

	void OnDestroy()
	{
		// The manager may already be gone during teardown.
		if (LocalizationManager.Instance != null)
			LocalizationManager.Instance.onLocalizationLoaded -= RefreshText;
	}

	void RefreshText()
	{
		// The count shown is LifeTimeResets plus one, with group separators, so 1233 resets shows
		// as "Doomsday #1,234" with the default template in an English culture.
		m_doomsdayText = string.Format(LocalizationManager.Instance.GetLocalizedText("Social_Doomsdays", "Doomsday #{0}"), (ClickerGameController.Instance.LifeTimeResets+1).ToString("N0"));
		m_mutantText = string.Format(LocalizationManager.Instance.GetLocalizedText("Social_Mutants", "{0} Mutants!"), ClickerHelpers.PrettyPrintDoubleWithLabelStrippingZeros(InvestorManager.Instance.LifeTimeInvestorsEarned, 0));

		DoomsdayCountText.text = m_doomsdayText;
		MutantCountText.text = m_mutantText;
	}

	public void Populate(ApocalypseDataManager.ApocalypseData data)
	{
		if(data != null)
		{
			m_apocalypseData = data.LoadedShareData;
			m_apocalypseIndex = data.Index;

			// A new environment is picked on each Populate and stored, so Share sends the same one
			// the preview shows.
			m_environmentData = Environments.GetRandom();

			RefreshText();

			BackgroundLayer.sprite = m_apocalypseData.BackgroundLayer;
			EnvironmentLayer.sprite = m_environmentData.EnvironmentLayer;
			ApocalypseBehindLayer.sprite = m_apocalypseData.BehindApocalypseLayer;
			ApocalypseLayer.sprite = m_apocalypseData.ApocalypseLayer;

			// Layers whose asset has no sprite are hidden instead of being drawn as an empty
			// image.
			BackgroundLayer.enabled = BackgroundLayer.sprite != null;
			EnvironmentLayer.enabled = EnvironmentLayer.sprite != null;
			ApocalypseBehindLayer.enabled = ApocalypseBehindLayer.sprite != null;
			ApocalypseLayer.enabled = ApocalypseLayer.sprite != null;
		}
		else
		{
			// Only the apocalypse data is cleared; the environment and texts from the last
			// Populate stay stored.
			m_apocalypseData = null;

			BackgroundLayer.sprite = null;
			EnvironmentLayer.sprite = null;
			ApocalypseBehindLayer.sprite = null;
			ApocalypseLayer.sprite = null;
		}
	}

	public void Share()
	{
		// Share passes the stored values, so it relies on an earlier Populate with non-null data.
		SocialShareManager.Instance.DoDoomsDayScreenshot(m_apocalypseData, m_environmentData, m_doomsdayText, m_mutantText);
		GetComponentInParent<DoomsdayScreenController>().CloseSharePanel();
	}
}
