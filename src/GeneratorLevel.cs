using System;
using System.Collections.Generic;

/// <summary>
/// A level of a generator: reached at a number of purchases, with its rarity and output multiplier.
/// The levels come from the "GeneratorLevels" table (Level, Purchases, Rarity, OutputMultiplier).
/// </summary>
public class GeneratorLevel
{
    public int Level { get; private set; }
    public int Purchases { get; private set; }
    public ClickerConstants.Rarity Rarity { get; private set; }
    public double OutputMultiplier { get; private set; }

    /// <summary>
    /// The levels of the table in order of purchases; level 0, before any purchase, comes first.
    /// </summary>
    public static List<GeneratorLevel> FromTable(List<object> table)
    {
        var levels = new List<GeneratorLevel> { new GeneratorLevel { OutputMultiplier = 1 } };
        foreach (var item in table ?? new List<object>())
        {
            var row = item as Dictionary<string, object>;
            if (row == null)
            {
                continue;
            }
            levels.Add(new GeneratorLevel
            {
                Level = JSONTools.ReadInt(row["Level"]),
                Purchases = JSONTools.ReadInt(row["Purchases"]),
                Rarity = (ClickerConstants.Rarity)Enum.Parse(typeof(ClickerConstants.Rarity), row["Rarity"].ToString()),
                OutputMultiplier = JSONTools.ReadDouble(row["OutputMultiplier"])
            });
        }
        levels.Sort((a, b) => a.Purchases.CompareTo(b.Purchases));
        return levels;
    }
}
