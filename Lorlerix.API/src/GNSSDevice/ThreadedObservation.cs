/*
 * Mirrors an observation source onto the local thread. The constructor subscribes to the source's
 * events, and each handler clones the changed data (measurements, position, ephemeris or an
 * almanac part) and queues it with the local timer. The matching On* method then runs there and
 * applies it through the inherited Observation update methods, which raise this object's own
 * events. A repeating call on the observation timer samples the source's GPS timer and queues
 * TimeSynchUpdate, so the inherited clock follows the source. Shutdown must be called to detach
 * these subscriptions and the repeat.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Threaded version of the Observation sub-node.
    /// </summary>
    public class ThreadedObservation : Lorlerix.API.Observation
    {
        /// <summary>
        /// The source being mirrored. Its events drive every handler below, and its GPSTimer and
        /// Almanac are read on the thread that raises those events.
        /// </summary>
        private Lorlerix.API.IObservation observation;

        /// <summary>
        /// Queue target for every cloned update and for TimeSynchUpdate. The On* methods, and the
        /// inherited events they raise, run in its context.
        /// </summary>
        private Timer localThread;
        /// <summary>
        /// Holds the repeating TimeSynchCycle registration, which Shutdown removes.
        /// </summary>
        private Timer obsThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadedObservation"/> class.
        /// </summary>
        /// <param name="_observation">The observation.</param>
        /// <param name="observationTimer">The observation timer.</param>
        /// <param name="localTimer">The local timer.</param>
        public ThreadedObservation(Lorlerix.API.IObservation _observation, Timer observationTimer, Timer localTimer)
        {
            // Store
            localThread = localTimer;
            observation = _observation;
            obsThread = observationTimer;

            // Subscribe
            observation.AlmanacChanged += new EventHandler(HandleObservationAlmanacChanged);
            observation.GPSEphemerisChanged += new EventHandler(HandleObservationGPSEphemerisChanged);
            observation.GlonassEphemerisChanged += new EventHandler(HandleObservationGlonassEphemerisChanged);
            observation.MeasChanged += new GNSSMeasSetHandler(HandleObservationMeasReceived);
            observation.PositionReceived += new PositionHandler(HandleObservationPositionReceived);
            observation.StatusChanged += new EventHandler(HandleObservationStatusChanged);

            // A first time sample is queued at once, so the inherited clock is synchronized before
            // the first repeat fires.
            TimeSynchInfo info = new TimeSynchInfo(observation.GPSTimer.Now);

            localThread.Call<TimeSynchInfo>(TimeSynchUpdate, info);

            // Registers TimeSynchCycle to repeat on the observation timer with a period argument
            // of 5000.
            obsThread.AddRepeat(5000, TimeSynchCycle);
            // Called with null arguments, so the ValueArgs cast yields null and the else branch
            // queues a clone of the whole almanac. This seeds this copy with the source's current
            // almanac.
            HandleObservationAlmanacChanged(null, null);
        }

        /// <summary>
        /// Shutdown importance to be called to deregister.
        /// </summary>
        public void Shutdown()
        {
            // Unsubscribe
            observation.AlmanacChanged -= new EventHandler(HandleObservationAlmanacChanged);
            // Removing a new delegate detaches the handler added in the constructor, because
            // delegate equality compares the method and the target.
            observation.GPSEphemerisChanged -= new EventHandler(HandleObservationGPSEphemerisChanged);
            observation.GlonassEphemerisChanged -= new EventHandler(HandleObservationGlonassEphemerisChanged);
            observation.MeasChanged -= new GNSSMeasSetHandler(HandleObservationMeasReceived);
            observation.PositionReceived -= new PositionHandler(HandleObservationPositionReceived);
            observation.StatusChanged -= new EventHandler(HandleObservationStatusChanged);
            // Without this, the observation timer keeps calling TimeSynchCycle and reading the
            // source after shutdown.
            obsThread.Remove(TimeSynchCycle);
        }

        private void TimeSynchCycle(object sender, EventArgs args)
        {
            // Runs on the observation timer. The timer is read there, and only the resulting
            // TimeSynchInfo crosses to the local thread.
            TimeSynchInfo info = new TimeSynchInfo(observation.GPSTimer.Now);

            localThread.Call<TimeSynchInfo>(TimeSynchUpdate, info);
        }

        /// <summary>
        /// Status changes are not forwarded, because this copy raises StatusChanged itself when
        /// OnMeasReceived calls UpdateMeas.
        /// </summary>
        void HandleObservationStatusChanged(object sender, EventArgs e)
        {
        }
        void HandleObservationPositionReceived(IPosition position)
        {
            // A new Position is built so the local thread receives an instance separate from the
            // one the source raised. Features are cloned into it first, then Copy is applied from
            // the source.
            Position copy = new Position();
            foreach (IPositionFeature feature in position.Features)
            {
                // Only the first feature for each TypeID is cloned; a later feature with a TypeID
                // already present is skipped.
                if (copy.Features.Find(feature.TypeID) == null)
                    copy.AddFeature(feature.Clone());
            }
            copy.Copy(position);

            localThread.Call<Position>(OnPositionReceived, copy);
        }

        void HandleObservationMeasReceived(IGNSSMeasSet meas)
        {
            // The cast throws InvalidCastException if the set does not implement
            // IRegularClass<IGNSSMeasSet>. The clone, not the source's set, is what crosses
            // threads.
            localThread.Call<IGNSSMeasSet>(OnMeasReceived, ((IRegularClass<IGNSSMeasSet>)meas).Clone());
        }

        void HandleObservationGPSEphemerisChanged(object sender, EventArgs e)
        {
            // The whole ephemeris set is cloned, not just the satellite named in the event
            // arguments.
            localThread.Call<IGPSEphemeris>(OnGPSEphemerisUpdate, observation.GPSEphemeris.Clone());
        }

        void HandleObservationGlonassEphemerisChanged(object sender, EventArgs e)
        {
            localThread.Call<IGlonassEphemeris>(OnGlonassEphemerisUpdate, ((IRegularClass<IGlonassEphemeris>)observation.GlonassEphemeris).Clone());
        }

        /// <summary>
        /// Dispatches on the element carried in ValueArgs&lt;AlmanacElement&gt;. A GPS or GLONASS
        /// satellite, the ionosphere or the UTC part is cloned alone. An element of any other kind,
        /// or a satellite the almanac does not hold, falls through to cloning the entire almanac.
        /// </summary>
        void HandleObservationAlmanacChanged(object sender, EventArgs e)
        {
            ValueArgs<AlmanacElement> args = e as ValueArgs<AlmanacElement>;
            if (args != null)
            {
                AlmanacElement element = args.Value;
                if (element.IsGPS)
                {
                    PRN prn = element.PRN;
                    IAlmanacGPSSV sv = observation.Almanac.FindGPSSV(prn);
                    if (sv != null)
                    {
                        // The explicit type argument picks which OnAlmanacUpdate overload the
                        // method group binds to; each overload calls the matching inherited
                        // UpdateAlmanac.
                        localThread.Call<IAlmanacGPSSV>(OnAlmanacUpdate, sv.Clone());
                        return;
                    }
                }
                else if (element.IsGlonass)
                {
                    Slot slot = element.Slot;
                    IAlmanacGlonassSV sv = observation.Almanac.FindGloSV(slot);
                    if (sv != null)
                    {
                        localThread.Call<IAlmanacGlonassSV>(OnAlmanacUpdate, sv.Clone());
                        return;
                    }
                }
                else if (element.IsIono)
                {
                    IGPSIono iono = element.Iono;
                    localThread.Call<IGPSIono>(OnAlmanacUpdate, iono.Clone());
                    return;
                }
                else if (element.IsUTC)
                {
                    UTC utc = element.UTC;
                    localThread.Call<UTC>(OnAlmanacUpdate, utc.Clone());
                    return;
                }

                // full almanac
                if (observation == null || observation.Almanac == null) return;
                IAlmanac copy = observation.Almanac.Clone();
                localThread.Call<IAlmanac>(OnAlmanacUpdate, copy);
            }
            else
            {
                if (observation == null || observation.Almanac == null) return;
                IAlmanac copy = observation.Almanac.Clone();
                localThread.Call<IAlmanac>(OnAlmanacUpdate, copy);
            }
        }

        // Handlers

        void OnStatusUpdate(IConstellation update)
        {
        }

        /// <summary>
        /// Runs on the local thread. UpdateMeas clears any system whose set is null, then raises
        /// MeasChanged followed by StatusChanged.
        /// </summary>
        void OnMeasReceived(IGNSSMeasSet update)
        {
            if (update != null)
                UpdateMeas(update.GPS, update.Glonass, update.Galileo, update.Beidou, update.QZSS);
        }

        /// <summary>
        /// update has the static type IPosition, so the UpdatePosition(IPosition) overload copies
        /// it into the existing position rather than adopting the instance.
        /// </summary>
        void OnPositionReceived(IPosition update)
        {
            if (update != null)
                this.UpdatePosition(update);
        }

        void OnGPSEphemerisUpdate(IGPSEphemeris update)
        {
            if (update != null)
            {
                this.GPSEphemeris.Copy(update);
                // Listeners receive a default-constructed PRN rather than a particular satellite,
                // since the whole set was copied.
                OnEphemerisChanged(new PRN());
            }
        }
        void OnGlonassEphemerisUpdate(IGlonassEphemeris update)
        {
            if (update != null)
            {
                this.GlonassEphemeris.Copy(update);
                // As with GPS, listeners receive a default-constructed Slot after the whole
                // GLONASS set has been copied.
                OnGlonassEphemerisChanged(new Slot());
            }
        }

        void OnAlmanacUpdate(IAlmanac update)
        {
            if (update != null)
                this.UpdateAlmanac(update);
        }
        /// <summary>
        /// The single-part UpdateAlmanac overloads return false and raise nothing when the almanac
        /// rejects the update; the result is ignored here.
        /// </summary>
        void OnAlmanacUpdate(IAlmanacGPSSV update)
        {
            if (update != null)
                this.UpdateAlmanac(update);
        }
        void OnAlmanacUpdate(IAlmanacGlonassSV update)
        {
            if (update != null)
                this.UpdateAlmanac(update);
        }
        void OnAlmanacUpdate(IGPSIono update)
        {
            if (update != null)
                this.UpdateAlmanac(update);
        }
        void OnAlmanacUpdate(UTC update)
        {
            if (update != null)
                this.UpdateAlmanac(update);
        }
    }
}
