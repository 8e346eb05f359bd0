using System;
using System.Collections.Generic;

/// <summary>
/// The mission of every mission type: do something a number of times from when it is offered. It adds
/// up what its measure counts and completes at its target; a tutorial mission then joins the manager's
/// one-time missions. The kinds differ only in what they count, their texts, target and reward.
/// </summary>
public class CountMission : Mission
{
    public CountMission(MissionType.MissionCategory category, int reward, string source, MissionType.Measure measure, double target, string title, string description)
        : base(category, reward, false)
    {
        Source = source;
        Measure = measure;
        Target = target;
        Title = title;
        Description = description;
    }

    /// <summary>
    /// A saved mission, as MissionSlot.LoadSlot rebuilds it.
    /// </summary>
    public CountMission(Dictionary<string, object> dict)
        : base(dict)
    {
        Source = Convert.ToString(dict["Source"]);
        Measure = (MissionType.Measure)Enum.Parse(typeof(MissionType.Measure), Convert.ToString(dict["Measure"]));
        Target = JSONTools.ReadDouble(dict["Target"]);
        Progress = JSONTools.ReadDouble(dict["Progress"]);
        Title = Convert.ToString(dict["Title"]);
        Description = Convert.ToString(dict["Description"]);
    }

    /// <summary>
    /// The name of the mission type that offered it.
    /// </summary>
    public string Source { get; private set; }
    public MissionType.Measure Measure { get; private set; }
    public double Target { get; private set; }
    public double Progress { get; private set; }
    public string Title { get; private set; }
    public string Description { get; private set; }

    /// <summary>
    /// Counts the amount if the mission counts this measure and is not complete yet; true when counted.
    /// </summary>
    public bool Add(MissionType.Measure measure, double amount)
    {
        if (measure != Measure || Complete)
        {
            return false;
        }
        Progress += amount;
        if (Progress >= Target)
        {
            if (Category == MissionType.MissionCategory.TUTORIAL && !MissionManager.Instance.CompletedOneTimeMissions.Contains(Source))
            {
                MissionManager.Instance.CompletedOneTimeMissions.Add(Source);
            }
            SetCompleted();
        }
        return true;
    }

    public override string GetTitle()
    {
        return Title;
    }

    public override string GetDescription()
    {
        return string.Format(Description, Number(Target));
    }

    public override string GetProgress()
    {
        return Number(Math.Floor(Math.Min(Progress, Target))) + "/" + Number(Target);
    }

    static string Number(double value)
    {
        return ClickerHelpers.PrettyPrintDouble(value, 2, true);
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var dict = new Dictionary<string, object>();
        AddCommonDictionary(dict);
        dict.Add("Source", Source);
        dict.Add("Measure", Measure.ToString());
        dict.Add("Target", Target);
        dict.Add("Progress", Progress);
        dict.Add("Title", Title);
        dict.Add("Description", Description);
        return dict;
    }
}
