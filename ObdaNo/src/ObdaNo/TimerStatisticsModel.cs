/*
 * SQLite key-value row; Key is the primary key, so each key is stored once.
 */
using SQLite;

namespace ObdaNo;

public class TimerStatisticsModel
{
	[PrimaryKey]
	public string Key { get; set; }
	public string Value { get; set; }
}
