using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// Satellite Observation information provided by lower interface.
    /// </summary>
    public class Observation : IObservation
    {
        /// <summary>
        /// The whole observation state lives here. Each Update method changes one part and then
        /// raises the matching event on the caller's thread.
        /// </summary>
        private GPSEphemeris ephemeris;
        private GlonassEphemeris gloEphemeris;
        private Almanac almanac;
        private GNSSMeasSet measSet;
        private Position position;
        private IGPSTimer timer;

        /// <summary>
        /// The events are private fields with public add and remove wrappers, so only this class
        /// and its subclasses can raise them.
        /// </summary>
        private event EventHandler ephemerisChanged;
        private event EventHandler gloEphemerisChanged;
        private event EventHandler almanacChanged;
        private event GNSSMeasSetHandler measChanged;
        private event PositionHandler positionReceived;
        private TimeSynch timeSynch;
        private event EventHandler statusChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Observation"/> class.
        /// </summary>
        public Observation()
        {
            ephemeris = new GPSEphemeris();
            gloEphemeris = new GlonassEphemeris();
            almanac = new Almanac();
            measSet = new GNSSMeasSet();
            position = new Position();
            timeSynch = new TimeSynch();
            // Until a valid time synch arrives, GPSTimer reports the shared GPSTime.Timer.
            timer = GPSTime.Timer;
        }
        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="ephemeride">The ephemeride.</param>
        /// <returns></returns>
        public bool UpdateEphemeris(IGPSEphemeride ephemeride)
        {
            // The event is raised only when the ephemeris accepted the change; a rejected update
            // returns false and stays silent.
            if (!ephemeris.Update(ephemeride))
                return false;
            OnEphemerisChanged(ephemeride.PRN);
            return true;
        }
        /// <summary>
        /// Updates the glonass ephemeris.
        /// </summary>
        /// <param name="gloEphemeride">The glo ephemeride.</param>
        /// <returns></returns>
        public bool UpdateGlonassEphemeris(IGlonassEphemeride gloEphemeride)
        {
            if (!gloEphemeris.Update(gloEphemeride))
                return false;
            OnGlonassEphemerisChanged(gloEphemeride.Slot);
            return true;
        }

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="almanacIn">The almanac in.</param>
        /// <returns></returns>
        public bool UpdateAlmanac(IAlmanac almanacIn)
        {
            // The whole almanac is copied in, so the event sent is the All element and never names
            // one satellite.
            almanac.Copy(almanacIn);
            OnAlmanacChanged();
            return true;
        }
        /// <summary>
        /// Updates the specified almanac SV.
        /// </summary>
        /// <param name="almanacSV">The almanac SV.</param>
        /// <returns></returns>
        public bool UpdateAlmanac(IAlmanacGPSSV almanacSV)
        {
            // A PRN-scoped event is raised, so a listener can update that one satellite instead of
            // reloading the whole almanac.
            if (!almanac.UpdateSV(almanacSV)) 
                return false;
            OnAlmanacChanged(almanacSV.PRN);
            return true;
        }
        /// <summary>
        /// Updates the specified gloAlmanacSV.
        /// </summary>
        /// <param name="gloAlmanacSV">The gloAlmanacSV.</param>
        /// <returns></returns>
        public bool UpdateAlmanac(IAlmanacGlonassSV gloAlmanacSV)
        {
            if (!almanac.UpdateGlonassSV(gloAlmanacSV)) 
                return false;
            OnAlmanacChanged(gloAlmanacSV.Slot);
            return true;
        }

        /// <summary>
        /// Updates the gps iono.
        /// </summary>
        /// <param name="iono">The iono.</param>
        /// <returns></returns>
        public bool UpdateAlmanac(IGPSIono iono)
        {
            if (!almanac.UpdateIono(iono)) 
                return false;
            // Iono and UTC updates get their own element kind, so listeners can tell them apart
            // from satellite entries.
            OnAlmanacChanged(new AlmanacElement(iono));
            return true;
        }

        /// <summary>
        /// Updates the GPS UTC.
        /// </summary>
        /// <param name="utc">The UTC.</param>
        /// <returns></returns>
        public bool UpdateAlmanac(UTC utc) 
        {
            if (!almanac.UpdateUTC(utc)) 
                return false;
            OnAlmanacChanged(new AlmanacElement(utc));
            return true;
        }

        /// <summary>
        /// Updates the GNSS measurements.
        /// </summary>
        /// <param name="meas">The measurements.</param>
        /// <returns></returns>
        public bool UpdateGNSSMeas(IGNSSMeasSet meas)
        {
            return UpdateMeas(meas.GPS, meas.Glonass, meas.Galileo, meas.Beidou, meas.QZSS);
        }

        /// <summary>
        /// Updates the GPS measurements.
        /// </summary>
        /// <param name="meas">The measurements.</param>
        /// <returns></returns>
        public bool UpdateGPSMeas(IGPSMeasSet meas)
        {
            // A GPS-only set clears any stored GLONASS measurements, because a null set means that
            // constellation is absent.
            return UpdateMeas(meas, null);
        }

        /// <summary>
        /// Updates the meas.
        /// </summary>
        /// <param name="gpsMeas">The GPS meas.</param>
        /// <param name="gloMeas">The GLO meas.</param>
        /// <returns></returns>
        public bool UpdateMeas(IGPSMeasSet gpsMeas, IGlonassMeasSet gloMeas)
        {
            // A null constellation clears its old data, so measSet always holds only the latest
            // epoch and never mixes epochs.
            if (gpsMeas != null)
                measSet.Update(gpsMeas);
            else
                measSet.ClearGPS();

            if (gloMeas != null)
                measSet.Update(gloMeas);
            else
                measSet.ClearGlonass();

            OnMeasChanged();
            // Status is the same measSet object, so every measurement update also raises
            // StatusChanged.
            OnStatusChanged();
            return true;
        }

        /// <summary>
        /// Updates the meas.
        /// </summary>
        /// <param name="gpsMeas">The GPS meas.</param>
        /// <param name="gloMeas">The GLO meas.</param>
        /// <param name="galMeas">The GAL meas.</param>
        /// <param name="bdsMeas">The BDS meas.</param>
        /// <param name="qzssMeas">The QZSS meas.</param>
        /// <returns></returns>
        public bool UpdateMeas(IGPSMeasSet gpsMeas, IGlonassMeasSet gloMeas, IGalileoMeasSet galMeas, IBeidouMeasSet bdsMeas, IQZSSMeasSet qzssMeas)
        {
            // This overload covers five constellations. Each null argument clears its
            // constellation, so the Galileo, BeiDou and QZSS parts are always reset too.
            if (gpsMeas != null)
                measSet.Update(gpsMeas);
            else
                measSet.ClearGPS();

            if (gloMeas != null)
                measSet.Update(gloMeas);
            else
                measSet.ClearGlonass();

            if (galMeas != null)
                measSet.Update(galMeas);
            else
                measSet.ClearGalileo();

            if (bdsMeas != null)
                measSet.Update(bdsMeas);
            else
                measSet.ClearBeidou();

            if (qzssMeas != null)
                measSet.Update(qzssMeas);
            else
                measSet.ClearQZSS();

            OnMeasChanged();
            OnStatusChanged();
            return true;
        }

        /// <summary>
        /// Updates the SV usage.
        /// </summary>
        /// <param name="gpsSVUsed">The GPS SV used.</param>
        /// <param name="gloSVUsed">The GLO SV used.</param>
        public void UpdateSVUsage(IEnumerable<int> gpsSVUsed, IEnumerable<int> gloSVUsed)
        {
            // This only ever sets IsUsed to true, never back to false; flags start cleared because
            // each measurement update replaces the set.
            int gpsIdx;
            GPSMeasSV gpsSV;

            foreach (int i in gpsSVUsed)
            {
                // A satellite not found in the current measurements returns -1 and is skipped, so
                // a used-list that includes such a PRN is harmless.
                gpsIdx = measSet.GPS.Find(new PRN(i));
                if (gpsIdx != -1)
                {
                    gpsSV = measSet.GPS.SV.GetSV(gpsIdx) as GPSMeasSV;
                    gpsSV.IsUsed = true;
                }
            }
            int gloIdx;
            GlonassMeasSV gloSV;

            foreach (int i in gloSVUsed)
            {
                gloIdx = measSet.Glonass.Find(new Slot(i));
                if (gloIdx != -1)
                {
                    gloSV = measSet.Glonass.SV.GetSV(gloIdx) as GlonassMeasSV;
                    gloSV.IsUsed = true;
                }
            }
        }

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="positionIn">The position in.</param>
        /// <returns></returns>
        public bool UpdatePosition(IPosition positionIn)
        {
            position.Copy(positionIn);
            OnPositionChanged();
            return true;
        }

        /// <summary>
        /// Updatess the specified position in.
        /// </summary>
        /// <param name="positionIn">The position in.</param>
        /// <returns></returns>
        public bool UpdatePosition(Position positionIn)
        {
            // The caller's instance is stored by reference, not copied, so later changes the
            // caller makes to it show up here.
            position = positionIn;
            // The stored position's constellation is overwritten with the current measurement
            // status, so it matches the last measurement epoch.
            position.Constellation.Copy(Status);
            OnPositionChanged();
            return true;
        }

        /// <summary>
        /// Called when [almanac changed].
        /// </summary>
        /// <param name="element">The element.</param>
        protected void OnAlmanacChanged(AlmanacElement element)
        {
            // Each raise checks for null so that an event with no subscribers does nothing.
            if (almanacChanged != null)
                almanacChanged(this, new ValueArgs<AlmanacElement>(element));
        }

        /// <summary>
        /// Called when [almanac changed].
        /// </summary>
        public void OnAlmanacChanged()
        {
            OnAlmanacChanged(new AlmanacElement(AlmanacElementType.All));
        }

        /// <summary>
        /// Called when [almanac changed].
        /// </summary>
        /// <param name="prn">The PRN.</param>
        protected void OnAlmanacChanged(PRN prn)
        {
            OnAlmanacChanged(new AlmanacElement(prn));
        }

        /// <summary>
        /// Called when [almanac changed].
        /// </summary>
        /// <param name="slot">The slot.</param>
        protected void OnAlmanacChanged(Slot slot)
        {
            OnAlmanacChanged(new AlmanacElement(slot));
        }

        /// <summary>
        /// Called when [ephemeris changed].
        /// </summary>
        /// <param name="prn">The PRN.</param>
        protected void OnEphemerisChanged(PRN prn)
        {
            if (ephemerisChanged != null)
                ephemerisChanged(this, new ValueArgs<PRN>(prn));
        }

        /// <summary>
        /// Called when [glonass ephemeris changed].
        /// </summary>
        /// <param name="slot">The slot.</param>
        protected void OnGlonassEphemerisChanged(Slot slot)
        {
            if (gloEphemerisChanged != null)
                gloEphemerisChanged(this, new ValueArgs<Slot>(slot));
        }

        /// <summary>
        /// Called when [meas changed].
        /// </summary>
        protected void OnMeasChanged()
        {
            if (measChanged != null)
                measChanged(measSet);
        }
        /// <summary>
        /// Called when [position changed].
        /// </summary>
        protected void OnPositionChanged()
        {
            if (positionReceived != null)
                positionReceived(position);
        }
        /// <summary>
        /// Called when [status changed].
        /// </summary>
        protected void OnStatusChanged()
        {
            if (statusChanged != null)
                statusChanged(this, EventArgs.Empty);
        }

        #region IObservation Members

        public IGPSEphemeris GPSEphemeris
        {
            get { return ephemeris; }
        }

        public IGlonassEphemeris GlonassEphemeris
        {
            get { return gloEphemeris; }
        }

        public IAlmanac Almanac
        {
            get { return almanac; }
        }

        public IGNSSMeasSet Meas
        {
            get { return measSet; }
        }

        public IPosition Position
        {
            get { return position; }
        }

        /// <summary>
        /// Status and Meas return the same object, so the constellation status always matches the
        /// latest measurements.
        /// </summary>
        public IConstellation Status
        {
            get { return measSet; }
        }

        public IGPSTimer GPSTimer
        {
            get { return timer; }
        }

        public event EventHandler GPSEphemerisChanged
        {
            add
            {
                ephemerisChanged += value;
            }
            remove
            {
                ephemerisChanged -= value;
            }
        }

        public event EventHandler GlonassEphemerisChanged
        {
            add
            {
                gloEphemerisChanged += value;
            }
            remove
            {
                gloEphemerisChanged -= value;
            }
        }

        public event EventHandler AlmanacChanged
        {
            add
            {
                almanacChanged += value;
            }
            remove
            {
                almanacChanged -= value;
            }
        }

        public event GNSSMeasSetHandler MeasChanged
        {
            add
            {
                measChanged += value;
            }
            remove
            {
                measChanged -= value;
            }
        }

        public event PositionHandler PositionReceived
        {
            add
            {
                positionReceived += value;
            }
            remove
            {
                positionReceived -= value;
            }
        }

        public event EventHandler StatusChanged
        {
            add
            {
                statusChanged += value;
            }
            remove
            {
                statusChanged -= value;
            }
        }

        /// <summary>
        /// Inits from ALF.
        /// </summary>
        /// <param name="path">The path.</param>
        public void InitFromALF(string path)
        {
        }

        /// <summary>
        /// Resets the almanac.
        /// </summary>
        public void ResetAlmanac()
        {
            almanac.Reset();
            OnAlmanacChanged();
        }

        /// <summary>
        /// Saves the almanac.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SaveAlmanac(string path)
        {
            // FileMode.Create truncates an existing file, so a save always replaces the previous
            // almanac in full.
            using (FileStream stream = new FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                // PC byte order must match the order LoadAlmanac reads with, or a saved file will
                // not load back correctly.
                OrderedBinaryWriter dataWriter = new OrderedBinaryWriter(stream, ByteOrder.PC);
                Almanac.WriteTo(dataWriter);
                // The writer is flushed while the stream is still open, so buffered bytes reach
                // the file before the using block disposes the stream.
                dataWriter.Flush();
            }
        }

        /// <summary>
        /// Loads the almanac.
        /// </summary>
        /// <param name="path">The path.</param>
        public void LoadAlmanac(string path)
        {
            using (FileStream stream = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                OrderedBinaryReader dataReader = new OrderedBinaryReader(stream, ByteOrder.PC);
                // If ReadFrom throws, no change event is raised; the almanac may hold whatever was
                // read before the failure.
                almanac.ReadFrom(dataReader);

                OnAlmanacChanged();
            }
        }

        /// <summary>
        /// Loads the default almanac.
        /// </summary>
        public void LoadDefaultAlmanac()
        {
            almanac.LoadDefault();
            OnAlmanacChanged();
        }

        public void TimeSynchUpdate(TimeSynchInfo info)
        {
            timeSynch.Update(info);
            // The timer switches to the synched clock only while timeSynch is valid and otherwise
            // falls back to GPSTime.Timer, so GPSTimer is never null.
            if (timeSynch.IsValid)
                timer = timeSynch;
            else
                timer = GPSTime.Timer;
        }

        #endregion


    }
}
