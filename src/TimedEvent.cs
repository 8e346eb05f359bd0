/*
 * Describes a date window set in the Inspector and reports whether the current time falls outside
 * it. ShouldLockEvent recomputes the window at most once per day. Each DateSpecifier becomes a
 * date relative to today, optionally shifted by this year's Chinese New Year, and start or end
 * moves by a year when the window wraps the year end.
 */
using System;
using UnityEngine;

[Serializable]
public class TimedEvent
{
	public enum DateTimeInfo
	{
		Year,
		Month,
		DayOfMonth,
		DayOfWeek,
		MAX
	}

	public enum TimedEventID
	{
		CHRISTMAS,
		HALLOWEEN,
		CHINESE_NEW_YEAR,
		JULY_FOURTH,
		MAX_TIMED_EVENTS
	}

	public TimedEventID ID;

	[Serializable]
	public struct DateSpecifier
	{
		public int Year;
		public int Month;
		public int DayOfMonth;
	}

	[Serializable]
	public struct DoomsdaySpecifier
	{
		public string Name;
	}

	[SerializeField]
	public DateSpecifier startTimeInclusive;
	[SerializeField]
	public DateSpecifier endTimeExclusive;
	[SerializeField]
	public DoomsdaySpecifier doomsdaySpecifics;
    public bool isUTCTime;

	public bool isLunarTime;

	public Action TimeLockUpdated;

    /// <summary>
    /// Day of month of the last window computation. Zero never matches a real day, so the first
    /// call always computes the window.
    /// </summary>
    int m_cachedDay = 0;
    DateTime m_cachedStart = new DateTime();
    DateTime m_cachedEnd = new DateTime();

    public bool ShouldLockEvent()
	{
        DateTime now = isUTCTime ? DateTime.UtcNow : DateTime.Now;

        SetupStartEndDateTime();

        // Start is inclusive and end exclusive, so the event is unlocked only while start <= now <
        // end.
        if (m_cachedStart.CompareTo( now ) <= 0 && m_cachedEnd.CompareTo( now ) > 0 )
        {
            return false;
        }
        return true;
    }

	void SetupStartEndDateTime()
	{
		DateTime now = DateTime.Now;
        if (now.Day == m_cachedDay)
        {
            return;
        }
        m_cachedDay = now.Day;
        SetupStartDateTime();
        SetupEndDateTime();
    }

	void SetupStartDateTime()
	{
		DateTime now = DateTime.Now;
		DateTime start = CalculateDateTime( startTimeInclusive, now );
		// For lunar events the specifier acts as an offset from January 1. A 2020 start with Month
		// 1 and DayOfMonth 3 becomes January 3 plus 24 days, which is January 27, two days after
		// that year's New Year on January 25.
		if ( isLunarTime )
		{
            int month = ChineseNewYear.GetMonthOfChineseNewYear(now.Year);
            int dayOfMonth = ChineseNewYear.GetDayOfChineseNewYear(now.Year);
			start = start.AddMonths( month-1 );
			start = start.AddDays( dayOfMonth-1 );
		}
		m_cachedStart = start;
	}

	void SetupEndDateTime()
	{
		DateTime now = DateTime.Now;
		DateTime end = CalculateDateTime( endTimeExclusive, now );
		if ( isLunarTime )
		{
            int month = ChineseNewYear.GetMonthOfChineseNewYear(now.Year);
            int dayOfMonth = ChineseNewYear.GetDayOfChineseNewYear(now.Year);
			end = end.AddMonths( month-1 );
			end = end.AddDays( dayOfMonth-1 );
		}
		// An end month before the start month means the window wraps the year end, e.g. Dec 20 to
		// Jan 5 runs into the next year, or, while now is before that Jan 5, began the year before.
		if  ( end.Month < m_cachedStart.Month )
		{
			if ( end > now && end < m_cachedStart )
				m_cachedStart = m_cachedStart.AddYears( -1 );
			else
				end = end.AddYears( 1 );
		}
		m_cachedEnd = end;
    }

	DateTime CalculateDateTime( DateSpecifier dateSpecifier, DateTime now )
	{
		// Zero in any field takes today's value, and a negative year is an offset back from this
		// year.
		int year = dateSpecifier.Year;
		if ( year == 0 )
		{
			year = now.Year;
		}
		else if ( year < 0 )
		{
			year = year + now.Year;
		}

		int month = dateSpecifier.Month;
		if ( month == 0 )
		{
			month = now.Month;
		}
		else if ( month < 0 )
		{
			// A negative month maps to 12+month. For example, -1 gives November (11) and -11 gives
			// January.
			month = ((11+month)%12+12)%12+1;
		}

		int day = dateSpecifier.DayOfMonth;
		if ( day == 0 )
		{
			day = now.Day;
		}
		else if ( day < 0 )
		{
			// A negative day counts back from the month's length, so -1 in a 31-day month gives
			// day 30.
			day = DateTime.DaysInMonth( year, month ) + day;
		}

		return new DateTime( year, month, day );
	}

}
