using System.Windows.Forms;

namespace IXMETRA
{
	/// <summary>
	/// Provides product name and version
	/// </summary>
	public static class AppInfo
	{
		/// <summary>
		/// Product name
		/// </summary>
		public static string ProductName { get { return "Router"; } }

		/// <summary>
		/// Product version
		/// </summary>
		public static string ProductVersion { get { return "1.0.0.0"; } }
	}
}
