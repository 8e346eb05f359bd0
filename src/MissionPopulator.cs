/*
 * Draws one mission slot in the missions popup: an active panel with title, description, reward,
 * progress and a collect button, or an inactive panel with a countdown to the next mission.
 * MissionPopup hands the slot in through Populate, and the component keeps it to redraw on enable
 * and after the collect animation. Collecting marks the mission collected, after which
 * MissionManager.Update pays out and empties the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MissionPopulator : MonoBehaviour
{
    public Text TitleText;
    public Text DescriptionText;
    public Text GoldRewardText;
    public Text ButtonDisabledText;
    public Text TimeText;

    public Animation MissionAnimation;
    /// <summary>
    /// True while the collect animation runs, so Populate leaves the panel states alone if the
    /// emptied slot is redrawn mid-animation.
    /// </summary>
    bool m_collectAnimPlaying;
    public DCButton CollectButton;

    MissionManager.MissionSlot m_slot;

    public GameObject ActiveState;
    public GameObject InactiveState;

    /// <summary>
    /// Refreshes the countdown text every frame, but only while the slot is empty.
    /// </summary>
    void Update()
    {
        if (m_slot == null)
        {
            return;
        }

        if (m_slot != null && m_slot.Mission != null)
        {
            return;
        }

        //New mission in {0}
        string text = LocalizationManager.Instance.GetLocalizedText("Monkey_mission_timer", "New mission in: {0}");
        TimeText.SetText(string.Format(text, ClickerHelpers.DoubleToTime(m_slot.TimeToNext)));
    }

    void OnEnable()
    {
        MissionAnimation.Play("monkey_mission_default");
        // On the first enable m_slot is still null, so Populate only logs an error and returns.
        Populate(m_slot);
        AdvertisingManager.FindGameObject(gameObject, "CollectText", 0).GetComponent<UnityEngine.UI.Text>().text = "领取";
        AdvertisingManager.FindGameObject(gameObject, "CollectText", 1).GetComponent<UnityEngine.UI.Text>().text = "领取";
    }

    void OnDisable()
    {
        m_collectAnimPlaying = false;
    }

    public void CollectOnClick()
    {
        if (m_slot != null && m_slot.Mission != null && MissionAnimation != null)
        {
            InactiveState.SetActive(true);
            MissionAnimation.Play("monkey_mission_collect");
            m_collectAnimPlaying = true;
            // Collect takes effect only on a complete mission, and the button is made interactable
            // only in that case.
            m_slot.Mission.Collect();
            StartCoroutine(CollectCoroutine());          
        }
    }

    IEnumerator CollectCoroutine()
    {
        // Redraws once the collect animation has stopped, when the flag no longer blocks the
        // switch to the inactive panel.
        yield return new WaitUntil(() => MissionAnimation.IsPlaying("monkey_mission_collect") == false);

        m_collectAnimPlaying = false;
        Populate(m_slot);

    }

    public void Populate(MissionManager.MissionSlot slot)
    {
        m_slot = slot;

        if (slot == null)
        {
            MelriLor.Core.Log.Error("Null mission slot");
            return;
        }

        if (slot.Mission == null)
        {
            if (!m_collectAnimPlaying)
            {
                ActiveState.SetActive (false);
                InactiveState.SetActive(true);
            }
        }
        else
        {
            ActiveState.SetActive(true);
            InactiveState.SetActive(false);
            PopulateActive(slot);
        }

    }

    void PopulateActive(MissionManager.MissionSlot slot)
    {
        if (slot == null || slot.Mission == null)
        {
            return;
        }

        // Each field is set in its own try so one failing getter does not stop the remaining
        // fields from being filled.
        try
        {
            TitleText.SetText(slot.Mission.GetTitle());
        }
        catch(System.Exception)
        {
            
        }
        try
        {
            DescriptionText.SetText(slot.Mission.GetDescription());
        }
        catch(System.Exception)
        {
            
        }
        try
        {
            // N0 formats with group separators and no decimals, e.g. 1500 becomes 1,500 under an
            // English culture.
            GoldRewardText.SetText(slot.Mission.GoldReward.ToString("N0"));
        }
        catch(System.Exception)
        {
            
        }
        try
        {
            ButtonDisabledText.SetText(slot.Mission.GetProgress());
        }
        catch(System.Exception)
        {
            
        }

        // NewMission is cleared further down, so the new-mission animation plays only the first
        // time a mission is drawn.
        if (MissionAnimation != null && slot.Mission.NewMission)
        {
            MissionAnimation.Play("monkey_mission_new");
        }     
        // These exact English texts are swapped for fixed replacements after being set from the
        // mission.
        if (TitleText.text.Equals("CONQUER THE WORLD!"))
        {
            TitleText.text = "征服世界！";
        }
        if (DescriptionText.text.Equals("Open the Nuclear Snowland bunker"))
        {
            DescriptionText.text = "";
        }
        
        slot.Mission.NewMission = false;

        if (!slot.Mission.Complete)
        {
            CollectButton.interactable = false;
        }
        else
        {
            CollectButton.interactable = true;
        }
    }

    
}
