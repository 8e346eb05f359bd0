using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sends the IVI drone over the sector: once the game is ready, a drone comes from the template
/// after the spawn delay, whenever none is flying and a video is available, with the alive time of
/// the "Drone" table, which also gives the multiplier of a watched drone's prize. It also makes a
/// prize's hit particles.
/// </summary>
public class FairieManager : MonoBehaviour
{
    public IVIPresent IVIPresentTemplate;
    public GameObject[] HitParticleTemplates = new GameObject[0];

    float m_aliveTime;
    float m_spawnDelay;
    bool m_ready;
    float m_timer;
    IVIPresent m_present;

    public int DroneMultiplier { get; private set; }

    IEnumerator Start()
    {
        yield return new WaitUntil(() => ClickerGameController.Instance != null && ClickerGameController.Instance.GoodToGo);
        List<object> table;
        if (!GameLoader.Instance.GameConfigData.TryGetValue("Drone", out table))
        {
            Debug.LogWarning("FairieManager: no Drone table, no drone");
            yield break;
        }
        foreach (var item in table)
        {
            var row = item as Dictionary<string, object>;
            if (row == null || !row.ContainsKey("Key") || !row.ContainsKey("Value"))
            {
                continue;
            }
            string key = Convert.ToString(row["Key"]);
            if (key == "AliveSeconds")
            {
                m_aliveTime = (float)JSONTools.ReadDouble(row["Value"]);
            }
            else if (key == "SpawnDelaySeconds")
            {
                m_spawnDelay = (float)JSONTools.ReadDouble(row["Value"]);
            }
            else if (key == "Multiplier")
            {
                DroneMultiplier = JSONTools.ReadInt(row["Value"]);
            }
        }
        m_ready = true;
    }

    void Update()
    {
        if (!m_ready || m_present != null)
        {
            return;
        }
        m_timer += Time.deltaTime;
        if (m_timer >= m_spawnDelay && SingletonInstance<AdvertisingManager>.Instance.VideoAvailable)
        {
            m_timer = 0f;
            m_present = Instantiate(IVIPresentTemplate);
            m_present.Initialise(this, SingletonInstance<Sector>.Instance.SectorIndex, m_aliveTime);
        }
    }

    /// <summary>
    /// One copy of each template under the locator, its texts showing the given text.
    /// </summary>
    public void CreateParticles(ClickerConstants.Prize prize, GameObject[] templates, Transform locator, int sector, string text)
    {
        Debug.Log(string.Format("Particles: {0} prize in sector {1}, text \"{2}\"", prize, sector, text));
        foreach (var template in templates)
        {
            GameObject particles = Instantiate(template);
            particles.transform.SetParent(locator, false);
            foreach (var label in particles.GetComponentsInChildren<Text>(true))
            {
                label.text = text;
            }
        }
    }
}
