// Stand-in for the unit's display backlight (device only): the level and the auto-dim countdown are kept in memory.
using System;

namespace Lorlerix.Mmi.Backlight
{
    /// <summary>
    /// Front panel backlight: PLUS/MINUS change the level, and after DimmerDelay seconds without a
    /// key press the light dims to its lowest level until the next key.
    /// </summary>
    public sealed class Backlight
    {
        public const int MinLevel = 0;
        public const int MaxLevel = 10;

        private static readonly Backlight instance = new Backlight();

        private int level = MaxLevel;
        private int dimmerDelay = 10;
        private int countdown = 10;
        private bool dimmed;

        static Backlight()
        {
        }

        private Backlight()
        {
        }

        public static Backlight Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Seconds without a key press before dimming, as text from the settings; 0 never dims.
        /// </summary>
        public string DimmerDelay
        {
            get { return dimmerDelay.ToString(); }
            set
            {
                int seconds;
                if (int.TryParse(value, out seconds) && seconds >= 0)
                {
                    dimmerDelay = seconds;
                    countdown = seconds;
                }
            }
        }

        public void Increase()
        {
            level = Math.Min(MaxLevel, level + 1);
        }

        public void Decrease()
        {
            level = Math.Max(MinLevel, level - 1);
        }

        /// <summary>
        /// A key was pressed: full level again and the countdown restarts.
        /// </summary>
        public void ResetAutoDimCountdown()
        {
            dimmed = false;
            countdown = dimmerDelay;
        }

        /// <summary>
        /// Called every second.
        /// </summary>
        public void DimmerCountdown()
        {
            if (dimmerDelay == 0 || dimmed)
            {
                return;
            }
            if (--countdown <= 0)
            {
                dimmed = true;
            }
        }
    }
}
