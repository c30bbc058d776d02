namespace IXMETRA
{
	/// <summary>
	/// Priority of a TimerThread's thread (same values as System.Threading.ThreadPriority).
	/// </summary>
	public enum TimerPriority
	{
		Lowest = 0,
		BelowNormal = 1,
		Normal = 2,
		AboveNormal = 3,
		Highest = 4
	}
}
