using System;

/// <summary>
/// The device's permission requests (an outside service): listeners hear whether a request was
/// allowed. No request is made here, so nothing raises the event.
/// </summary>
public static class PermissionsManager
{
    public static event Action<bool> PermissionsRequestReturned;
}
