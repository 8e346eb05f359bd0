using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// The bonus wheel's dial: zones round the dial, each with its multiplier and its share of the circle,
/// from the "PressureGauge" table (one set of zones per wheel: "Normal", and "4x" once the 4x wheel is
/// bought). A spin picks a point of the circle at random, so the zone it lands on is chosen by its share,
/// and turns the needle a few times round over the spin's seconds to stop on it; the lights chase while
/// it turns and blink when it stops.
/// </summary>
public class PressureGauge : MonoBehaviour
{
    public const string NormalWheel = "Normal";
    public const string FourXWheel = "4x";

    public class Zone
    {
        public int Multiplier;

        /// <summary>
        /// Where the zone starts on the dial and its size, in degrees.
        /// </summary>
        public float StartAngle;
        public float Degrees;
    }

    public Transform Needle;
    public Text ZonesText;
    public Text ResultText;
    public AdBoostLightController Lights;
    public float SpinSeconds = 4f;
    public int Turns = 3;

    List<Zone> m_zones = new List<Zone>();

    public Zone ChosenZone { get; private set; }

    /// <summary>
    /// Takes the zones of the wheel the player has: the 4x wheel once bought, else the normal one.
    /// </summary>
    public void SetWheelType()
    {
        m_zones = LoadZones(ClickerGameController.Instance.HasBought4xWheel ? FourXWheel : NormalWheel);
        if (ZonesText != null)
        {
            ZonesText.text = string.Join(" ", m_zones.ConvertAll(zone => zone.Multiplier + "x").ToArray());
        }
    }

    List<Zone> LoadZones(string wheel)
    {
        var zones = new List<Zone>();
        List<object> table;
        if (!GameLoader.Instance.GameConfigData.TryGetValue("PressureGauge", out table))
        {
            Debug.LogWarning("PressureGauge: no PressureGauge table, no zones");
            return zones;
        }
        float start = 0;
        foreach (var item in table)
        {
            var row = item as Dictionary<string, object>;
            if (row == null || !row.ContainsKey("Wheel") || Convert.ToString(row["Wheel"]) != wheel)
            {
                continue;
            }
            var zone = new Zone { Multiplier = JSONTools.ReadInt(row["Multiplier"]), StartAngle = start, Degrees = (float)JSONTools.ReadDouble(row["Degrees"]) };
            zones.Add(zone);
            start += zone.Degrees;
        }
        return zones;
    }

    /// <summary>
    /// Chooses where the spin stops and turns the needle there.
    /// </summary>
    public void StartAnimation()
    {
        float total = 0;
        foreach (var zone in m_zones)
        {
            total += zone.Degrees;
        }
        float stop = Random.Range(0f, total);
        ChosenZone = m_zones.Find(zone => stop >= zone.StartAngle && stop < zone.StartAngle + zone.Degrees);
        StartCoroutine(Spin(Turns * 360f + stop));
    }

    IEnumerator Spin(float endAngle)
    {
        if (ResultText != null)
        {
            ResultText.text = "";
        }
        if (Lights != null)
        {
            Lights.StartSpinLights();
        }
        float elapsed = 0;
        while (elapsed < SpinSeconds)
        {
            elapsed += Time.deltaTime;
            // Fast at first, slowing to a stop.
            float t = 1f - Mathf.Clamp(elapsed / SpinSeconds, 0f, 1f);
            SetNeedle(endAngle * (1f - t * t * t));
            yield return null;
        }
        SetNeedle(endAngle);
        Debug.Log(string.Format("PressureGauge: stopped on {0}x", ChosenZone != null ? ChosenZone.Multiplier : 1));
        if (ResultText != null && ChosenZone != null)
        {
            ResultText.text = ChosenZone.Multiplier + "x";
        }
        if (Lights != null)
        {
            Lights.StopSpinLights();
            Lights.ShowRewardLights(true);
        }
        SoundManager.Instance.PlaySoundType(ClickerSound.wheelBigWin);
    }

    void SetNeedle(float angle)
    {
        if (Needle != null)
        {
            double half = angle * Math.PI / 360.0;
            Needle.localRotation = new Quaternion(0f, 0f, -(float)Math.Sin(half), (float)Math.Cos(half));
        }
    }
}
