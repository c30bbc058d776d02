namespace IXMETRA.IO.RTCM
{
	// Type9...
	/// <summary>
	/// Partial satellite set of corrections: the layout of Type1 (see Type1.SetFrom).
	/// </summary>
	public class Type9
	{
		public static int Type = 9;
	}
}
