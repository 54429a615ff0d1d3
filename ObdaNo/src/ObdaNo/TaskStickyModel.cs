/*
 * Holds a sticky's size, position and display state for one task and user; Left and Top set to -1
 * mean no position has been set yet.
 */
namespace ObdaNo;

public class TaskStickyModel : BaseModel
{
	public double Top { get; set; } = -1;

	public double Left { get; set; } = -1;

	/// <summary>
	/// Leaves Width and Height at 0 and Expand false, unlike the other constructor; Left and Top
	/// still start at -1.
	/// </summary>
	public TaskStickyModel()
	{
	}

	public TaskStickyModel(string taskId, string userId)
	{
		TaskId = taskId;
		UserId = userId;
		Width = 254;
		Height = 228;
		Expand = true;
	}

	public string TaskId { get; set; }
	public bool TopMost { get; set; }
	public bool Expand { get; set; }
	public bool Closed { get; set; }
	public double Width { get; set; }
	public double Height { get; set; }
	public string UserId { get; set; }
	public string Color { get; set; }
	public long LastCloseDate { get; set; }

	/// <summary>
	/// Restores the constructor's 254 by 228 expanded size, resets the position to -1 and
	/// LastCloseDate to 0, and keeps TopMost, Closed and Color.
	/// </summary>
	public void ResetValue()
	{
		Left = -1;
		Top = -1;
		Width = 254;
		Height = 228;
		Expand = true;
		LastCloseDate = 0;
	}
}
