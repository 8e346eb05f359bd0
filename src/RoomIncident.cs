/*
 * StartIncident stores the named resource with its end time, Update checks that time each frame,
 * and EndIncident clears the incident and raises OnIncidentEnded.
 */
using System;
using UnityEngine;

/// <summary>
/// Incidents of a room: one at a time, started by name from the room's possible incidents; it ends
/// after its duration, when ended, or when the sector changes.
/// </summary>
public class RoomIncident : MonoBehaviour
{
    [Serializable]
    public class IncidentResource
    {
        public string Name;
        public bool StopsRoomAnimation;
        public float Duration = 30f;
    }

    public class IncidentData
    {
        public IncidentResource Resource;
        public float EndTime;
    }

    public IncidentResource[] Resources = new IncidentResource[0];

    public event Action OnIncidentStarted;
    public event Action OnIncidentEnded;

    public IncidentData Incident { get; private set; }

    public bool Active { get { return Incident != null; } }

    public void StartIncident(string name)
    {
        var resource = Array.Find(Resources, r => r.Name == name);
        // An unknown name or a running incident makes the call do nothing, so a second start
        // neither replaces nor extends the first; with duplicate names, Array.Find takes the
        // first.
        if (resource == null || Active)
        {
            return;
        }
        // With Time.time at 100 and Duration 30, EndTime is 130, and the incident ends on the
        // first frame at or after 130.
        Incident = new IncidentData { Resource = resource, EndTime = Time.time + resource.Duration };
        Debug.Log(string.Format("Incident {0} in {1}", name, gameObject.name));
        if (OnIncidentStarted != null)
        {
            OnIncidentStarted();
        }
    }

    public void EndIncident()
    {
        // This guard lets OnIncidentEnded fire once per incident, even when a timeout and a sector
        // change both end it.
        if (!Active)
        {
            return;
        }
        Incident = null;
        if (OnIncidentEnded != null)
        {
            OnIncidentEnded();
        }
    }

    public void OnSectorIndexChangedEventFired()
    {
        EndIncident();
    }

    void Update()
    {
        if (Active && Time.time >= Incident.EndTime)
        {
            EndIncident();
        }
    }
}
