/*
 * Mirrors an inner watchdog: it copies the inner status codes at construction and subscribes to
 * the link, status-changed and status-updated events. Each handler reads the inner value at the
 * moment the event is raised and queues it through localThread.Call, so SetStatus on this copy
 * runs via the local timer.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.AppDefn;

namespace Lorlerix.API.GNSSDevice
{
    using Lorlerix.API;

    public class ThreadedWatchDog : WatchDogBase
    {
        IWatchDog watchDog;
        Timer localThread;

        public ThreadedWatchDog(IWatchDog _watchDog, Timer watchDogTimer, Timer localTimer) : base(true)
        {
            localThread = localTimer;
            watchDog = _watchDog;
            // make watchdog match status codes
            SetStatusCodes(watchDog.StatusCodes);
            watchDog.LinkChanged += new EventHandler(HandleLinkChanged);
            watchDog.StatusChanged += new EventHandler(HandleStatusChanged);
            watchDog.StatusUpdated += new EventHandler(HandleStatusUpdated);
        }
        /// <summary>
        /// Reading the status before the call captures its value at event time, so a later change
        /// does not alter what is applied.
        /// </summary>
        void HandleStatusUpdated(object sender, EventArgs e)
        {
            // convert into call on local thread
            ushort status = watchDog.Status;
            localThread.Call<ushort>(OnStatusUpdated, status);
        }
        void HandleStatusChanged(object sender, EventArgs e)
        {
            // convert into call on local thread
            ushort status = watchDog.Status;
            localThread.Call<ushort>(OnStatusChanged, status);
        }
        void HandleLinkChanged(object sender, EventArgs e)
        {
            // convert into call on local thread
            WatchDogLink link = watchDog.Link;
            localThread.Call<WatchDogLink>(OnLinkChanged, link);
        }
        /// <summary>
        /// Both status events end in the same SetStatus, so updates and changes are treated alike
        /// here.
        /// </summary>
        void OnStatusUpdated(ushort update)
        {
            // actually set status
            SetStatus(update);
        }
        void OnStatusChanged(ushort update)
        {
            // actually set status
            SetStatus(update);
        }
        void OnLinkChanged(WatchDogLink update)
        {
        }
    }
}
