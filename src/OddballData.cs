using System;
using System.Collections.Generic;

/// <summary>
/// A roomie's definition, from a row of the "Oddballs" table (Name, Environment, Room, PerkType,
/// PerkParameter): the sector and room it lives in, its perk and its figure's character.
/// </summary>
public class OddballData
{
    public enum OddballPerkType
    {
        BaseOutputIncrease,
        CoinDropIncrease,
        GlobalRoomPerkBoost,
        GoldChanceIncrease,
        IVIDroneMultiplier,
        MutantDropIncrease
    }

    public class OddballPerkData
    {
        public OddballPerkType Type;
        public float Parameter;
    }

    public string Name;
    public int Environment;
    public ClickerConstants.TopicType Room;
    public OddballPerkData PerkData;
    public Character Resource;

    /// <summary>
    /// The text key of the roomie's description.
    /// </summary>
    public string Description { get { return Name + "_Description"; } }

    /// <summary>
    /// The name its art is kept under in Resources (its share picture: "OddballShareImages/" + this).
    /// </summary>
    public string ResourcesName { get { return Name; } }

    public string DebugName { get { return string.Format("{0} ({1}, {2})", Name, Environment, Room); } }

    public static OddballData FromRow(Dictionary<string, object> row)
    {
        return new OddballData
        {
            Name = row["Name"].ToString(),
            Environment = JSONTools.ReadInt(row["Environment"]),
            Room = (ClickerConstants.TopicType)Enum.Parse(typeof(ClickerConstants.TopicType), row["Room"].ToString()),
            PerkData = new OddballPerkData
            {
                Type = (OddballPerkType)Enum.Parse(typeof(OddballPerkType), row["PerkType"].ToString()),
                Parameter = (float)JSONTools.ReadDouble(row["PerkParameter"])
            }
        };
    }
}

/// <summary>
/// A roomie as the player has it: unlocked once owned. It is valid when its figure's character exists.
/// </summary>
public class Oddball
{
    public Oddball(OddballData data)
    {
        Data = data;
    }

    public OddballData Data { get; private set; }

    public int NumOwned { get; set; }

    public bool IsValid { get { return Data != null && Data.Resource != null; } }

    public bool IsUnlocked { get { return NumOwned > 0; } }
}
