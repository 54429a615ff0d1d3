/*
 * Pairs reminder delay entries to add with strings to delete; both lists start empty, not null.
 */
using System.Collections.Generic;

namespace ObdaNo;

public class ReminderDelaySyncModel
{
    public List<ReminderDelayModel> add { get; set; } = new();
	public List<string> delete { get; set; } = new();
}
