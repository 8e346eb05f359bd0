/// <summary>
/// Where the IVI drone is in its life. Alive comes first, so a new drone is alive.
/// </summary>
public enum IVIState
{
    Alive,
    Leaving,
    Left,
    Idle,
    Kill,
    Done
}
