using System;

namespace Lorlerix.Mmi.Proxies
{
    /// <summary>
    /// The RTCM stream merge of the L-band, external and MF corrections, started once by Init and
    /// cycled on the UI timer.
    /// </summary>
    public sealed class RtcmStreamMerge
    {
        static readonly RtcmStreamMerge instance = new RtcmStreamMerge();

        private RtcmStreamMergeDriver driver;

        /// <summary>
        /// Raised when the RTCM types of the merged stream change (MultiConst may have changed).
        /// </summary>
        public event EventHandler constellationChanged;

        static RtcmStreamMerge()
        {
        }

        private RtcmStreamMerge()
        {
        }

        public static RtcmStreamMerge Instance
        {
            get
            {
                return RtcmStreamMerge.instance;
            }
        }

        /// <summary>
        /// Starts the merge; later calls do nothing.
        /// </summary>
        public void Init()
        {
            if (this.driver != null)
            {
                return;
            }
            this.driver = new RtcmStreamMergeDriver(IXMETRA.Timer.UI);
            this.driver.rtcmChangedEvent += HandleRtcmChanged;
        }

        private void HandleRtcmChanged(object sender, RtcmTypesEventArgs args)
        {
            EventHandler handler = this.constellationChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// True while the corrections carry more than GPS (RTCM types 56 or 57).
        /// </summary>
        public bool MultiConst
        {
            get
            {
                return this.driver != null && this.driver.MultiConst;
            }
        }
    }
}
