// Stand-in for the unit's GPIO driver (device only): the pins are kept in memory, no hardware is touched.
using System.Collections.Generic;

namespace Lorlerix.Mmi.GPIO
{
    /// <summary>
    /// The unit's GPIO pins as the menu program uses them: antenna supply enables of the L-band
    /// and MF cards. Directions and levels set are held and read back.
    /// </summary>
    public static class GpioNativeMethods
    {
        /// <summary>
        /// Net names of the pins.
        /// </summary>
        public enum LD5_NETNAME
        {
            LBR_LNA_EN,
            SBX_LNA_EN
        }

        public enum PIN_DIR_ENUM
        {
            DIR_IN,
            DIR_OUT
        }

        /// <summary>
        /// Pin level; PIN_LOW is the same level as PIN_LO.
        /// </summary>
        public enum PIN_LEVEL_ENUM
        {
            PIN_LO = 0,
            PIN_LOW = 0,
            PIN_HI = 1
        }

        public enum RETVAL
        {
            OK = 0,
            ERROR = 1
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<LD5_NETNAME, PIN_DIR_ENUM> directions = new Dictionary<LD5_NETNAME, PIN_DIR_ENUM>();
        private static readonly Dictionary<LD5_NETNAME, PIN_LEVEL_ENUM> levels = new Dictionary<LD5_NETNAME, PIN_LEVEL_ENUM>();

        public static RETVAL SetPinDirection(LD5_NETNAME pin, PIN_DIR_ENUM direction)
        {
            lock (sync)
            {
                directions[pin] = direction;
            }
            return RETVAL.OK;
        }

        /// <summary>
        /// A level is only driven on a pin set as output.
        /// </summary>
        public static RETVAL SetPinLevel(LD5_NETNAME pin, PIN_LEVEL_ENUM level)
        {
            lock (sync)
            {
                PIN_DIR_ENUM direction;
                if (!directions.TryGetValue(pin, out direction) || direction != PIN_DIR_ENUM.DIR_OUT)
                {
                    return RETVAL.ERROR;
                }
                levels[pin] = level;
            }
            return RETVAL.OK;
        }

        public static PIN_LEVEL_ENUM GetPinLevel(LD5_NETNAME pin)
        {
            lock (sync)
            {
                PIN_LEVEL_ENUM level;
                return levels.TryGetValue(pin, out level) ? level : PIN_LEVEL_ENUM.PIN_LO;
            }
        }

        /// <summary>
        /// True while the MF antenna supply is on.
        /// </summary>
        public static bool SBX_LNA_EN
        {
            get { return GetPinLevel(LD5_NETNAME.SBX_LNA_EN) == PIN_LEVEL_ENUM.PIN_HI; }
        }
    }
}
