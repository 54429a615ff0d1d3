/*
 * A one-way flag: after Cancel is called, IsCanceled returns true, and no member of the class
 * resets it.
 */
namespace ObdaNo;

public class CancelModel
{
	private bool _cancel;
	
	public void Cancel()
	{
		_cancel = true;
	}
	
	public bool IsCanceled()
	{
		return _cancel;
	}
}
