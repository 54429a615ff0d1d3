/*
 * Running totals that other overviews can be added to or subtracted from, with Days tracking when
 * Today becomes zero or nonzero.
 */
using System;
using Newtonsoft.Json;

namespace ObdaNo;

public class TimerOverviewModel
{
	[JsonProperty("days")]
	public int Days { get; set; }
	
	[JsonProperty("today")]
	public long Today { get; set; }
	
	[JsonProperty("Total")]
	public long Total { get; set; }

	public int Date { get; set; }

	/// <summary>
	/// Days rises only when Today goes from 0 to positive: with Today 0 and extra.Today 30, Days
	/// goes up by 1, and a second add does not raise it.
	/// </summary>
	public void Add(TimerOverviewModel extra)
	{
		if (extra != null)
		{
			if (extra.Today > 0 && Today == 0)
			{
				Days += 1;
			}

			Today = Today + extra.Today;
			Total = Total + extra.Total;
		}
	}

	/// <summary>
	/// Today is floored at 0 but Total can go negative: with Today 30 and cut.Today 50, Today
	/// becomes 0 and Days drops by 1.
	/// </summary>
	public void Cut(TimerOverviewModel cut)
	{
		if (cut != null)
		{
			var preToday = Today;
			Today = Math.Max(0, Today - cut.Today);
			Total = Total - cut.Total;

			if (preToday > 0 && Today == 0)
			{
				Days -= 1;
			}
		}
	}
}
