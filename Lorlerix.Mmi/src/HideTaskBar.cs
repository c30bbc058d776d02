// Stand-in for the unit's task bar (device only): hiding is recorded, this machine's desktop is not touched.
namespace Lorlerix.Mmi
{
    /// <summary>
    /// Hides the operating system's task bar so that the menu program has the whole screen.
    /// </summary>
    public sealed class HideTaskBar
    {
        private static readonly HideTaskBar instance = new HideTaskBar();

        static HideTaskBar()
        {
        }

        private HideTaskBar()
        {
        }

        public static HideTaskBar Instance
        {
            get { return instance; }
        }

        public bool Hidden { get; private set; }

        public void Hide()
        {
            Hidden = true;
        }
    }
}
