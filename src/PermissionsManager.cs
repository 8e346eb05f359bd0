using System;

/// <summary>
/// Tells when the player answers the phone's request for a permission (true: allowed). Nothing in the
/// game asks for one, so it is never raised.
/// </summary>
public static class PermissionsManager
{
    public static event Action<bool> PermissionsRequestReturned;
}
