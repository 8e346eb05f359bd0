/*
 * Finds the scene's TimedEvent list and answers lookups by ID, along with which event is running
 * now. Each lookup scans the events array in order, so the first match wins.
 */
using MelriLor.Core;
using UnityEngine;
using System;

using MelriLor.PCubed;
using MelriLor.Core.Storage;

public class TimeLockManager : MonoBehaviour
{
	static TimeLockManager m_instance = null;
	public static TimeLockManager Instance
	{
		get
		{
			if (m_instance == null) m_instance = GameObject.FindObjectOfType<TimeLockManager>();
			return m_instance ;
		}
	}

	public TimedEvent[] events;

	public static Action<bool> OnTimeLockInfoChanged;

	public TimedEvent GetTimedEvent( TimedEvent.TimedEventID id )
	{
		for ( int i=0; i<events.Length; ++i )
		{
			TimedEvent te = events[i] ;
			if ( te.ID == id ) return te ;
		}
		return null ;
	}
	
    /// <summary>
    /// An ID with no configured event counts as unlocked.
    /// </summary>
    public bool IsTimeLocked( TimedEvent.TimedEventID id )
    {
		for ( int i=0; i<events.Length; ++i )
		{
			TimedEvent te = events[i] ;
			if ( te.ID == id ) return te.ShouldLockEvent() ;
		}
		return false ;
    }

    /// <summary>
    /// Returns the first event, in array order, whose window contains the current time.
    /// </summary>
    public TimedEvent GetCurrentTimedEvent()
    {
		for ( int i=0; i<events.Length; ++i )
		{
			TimedEvent te = events[i] ;
			if ( !te.ShouldLockEvent() )
			    return te ;
		}
		return null ;
    }

    public bool IsTimedEventActive()
    {
        return GetCurrentTimedEvent() != null;
    }
}
