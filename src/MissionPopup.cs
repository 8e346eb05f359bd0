/*
 * Popup listing the three mission slots: while enabled it redraws them whenever MissionManager
 * raises MissionsChanged, and opening it clears the call-to-action flag before drawing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionPopup : SingletonInstance<MissionPopup>
{
    public Popup Popup;
    /// <summary>
    /// Needs one populator per slot, since PopulateMissions indexes it from 0 up to MAX_MISSIONS.
    /// </summary>
    public MissionPopulator[] Populators = new MissionPopulator[MissionManager.MAX_MISSIONS];
    public Text MissionsCompletedText;

    void OnEnable()
    {
        MissionManager.Instance.MissionsChanged += PopulateMissions;
        AdvertisingManager.FindGameObject(gameObject, "CompletedMissionsText", 0).GetComponent<UnityEngine.UI.Text>().text = "";
    }

    void OnDisable()
    {
        MissionManager.Instance.MissionsChanged -= PopulateMissions;
    }

    public void OnCloseClicked()
    {
        Popup.ClosePopup();
    }
    
    public void LaunchPopup()
    {
        MissionManager.Instance.DoCTA = false;

        Popup.OpenPopup();
        PopulateMissions();

    }

    void PopulateMissions()
    {
        for (int i = 0; i < MissionManager.MAX_MISSIONS; ++i)
        {

            Populators[i].Populate(MissionManager.Instance.GetMissionSlot(i));
        }
        MissionsCompletedText.text = "";
    }
}
