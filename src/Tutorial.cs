/// <summary>
/// A tutorial of the game. There are no tutorial steps in this code: a tutorial is done or not.
/// </summary>
public class Tutorial
{
    public enum TutorialType
    {
        EnableNotifications,
        UsePressureGauge,
        CauseDoomsday,
        DoomsdayIntro,
        Missions
    }

    public Tutorial(TutorialType type)
    {
        Type = type;
    }

    public TutorialType Type { get; private set; }
}
