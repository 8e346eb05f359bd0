/*
 * Looks up the Chinese New Year date from a fixed table of month-day pairs, one per year from 2018
 * through 2037, and builds full dates from it. Every year lookup goes through GetDate. GetDate
 * indexes the table by year minus StartingYear, and for years outside the table it logs an error
 * and clamps to the nearest end, so callers always get a date. GetCurrentChineseNewYear computes
 * the date for the current year once per process, separately for UTC and local time, and returns
 * that cached value afterward.
 */
using System;
using UnityEngine;

public sealed class ChineseNewYear
{
	private struct Date
	{
	    public int Month;
	    public int Day;

	    public Date( int m, int d )
	    {
	        Month = m;
	        Day = d;
	    }
	}

    private static readonly int January = 1;
    private static readonly int February = 2;
	private static readonly int StartingYear = 2018;
	
	/// <summary>
	/// Entry i holds the date for StartingYear + i, so the entries must stay in exact year order
	/// with no gaps.
	/// </summary>
	private static readonly Date[] Years =
	{
	    // 2018-2037
	    new Date(February, 16),
	    new Date(February, 5),
	    new Date(January, 25),
	    new Date(February, 12),
        new Date(February, 1),
	    new Date(January, 22),
	    new Date(February, 10),
	    new Date(January, 29),
	    new Date(February, 17),
	    new Date(February, 6),
	    new Date(January, 26),
	    new Date(February, 13),
	    new Date(February, 3),
	    new Date(January, 23),
	    new Date(February, 11),
	    new Date(January, 31),
	    new Date(February, 19),
	    new Date(February, 8),
	    new Date(January, 28),
	    new Date(February, 15)
	};

    /// <summary>
    /// DateTime.MinValue marks each cache as not yet computed.
    /// </summary>
    private static DateTime m_chineseNewYearUTC = DateTime.MinValue;
    private static DateTime m_chineseNewYear = DateTime.MinValue;

    public static int GetDayOfChineseNewYear(int year)
    {
        return GetDate(year).Day;
    }

    public static int GetMonthOfChineseNewYear(int year)
    {
        return GetDate(year).Month;
    }

    public static DateTime GetCurrentChineseNewYear(bool utc)
    {
        if (utc)
        {
            if (m_chineseNewYearUTC == DateTime.MinValue)
            {
                m_chineseNewYearUTC = CalculateChineseNewYear(DateTime.UtcNow);
            }
            return m_chineseNewYearUTC;
        }
        if (m_chineseNewYear == DateTime.MinValue)
        {
            m_chineseNewYear = CalculateChineseNewYear(DateTime.Now);
        }
        return m_chineseNewYear;
    }

    private static DateTime CalculateChineseNewYear(DateTime now)
	{
		// Clamping here keeps the returned year in step with the clamped table entry. For 2040 the
		// index 22 becomes 19, giving February 15, 2037.
		var index = Mathf.Clamp(now.Year - StartingYear, 0, Years.Length - 1);
		
		Date date = GetDate(now.Year);

		return new DateTime(index + StartingYear, date.Month, date.Day);
	}

    private static Date GetDate(int year)
    {
        int index = year - StartingYear;
        if (index < 0 || index >= Years.Length)
        {
            Debug.LogError(string.Format("Can not calculate ChineseNewYear for the year {0}. Perhaps need to add more dates?", year));
        }
        return Years[Mathf.Clamp(index, 0, Years.Length - 1)];

    }
}
