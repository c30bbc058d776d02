/*
 * Decodes a track-status log body into three DOP values and a list of per-satellite SV entries,
 * then copies those entries into measurement sets for each constellation. SetFrom must run first:
 * it takes the week and time of week from the message header and appends decoded satellites to
 * sats. Each public Get…MeasSet method stamps its set with the GPS time, clears the set's
 * satellites and hands every kept SV to the matching private Set overload. Set turns each signal
 * record into a CA or L2 measurement with the record's C/N0 as SNR, and adds elevation and azimuth
 * only for the first-frequency signal.
 */
using System;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Cracks a LorlerixTrackStat message into its log elements.
    /// </summary>
    public partial class LorlerixTrackStat : Lorlerix.API.LorlerixTrackStatInfo, IWelterexInfo
    {
        /// <summary>
        /// SetFrom accepts only messages whose GetType equals this string.
        /// </summary>
        public static string Type = "LorlerixTrackStat";
        public static int Ident = 2010;

        /// <summary>
        /// wnc and tow are filled only from the message header in SetFrom and are read only through
        /// the GPS property; tow stays in milliseconds here.
        /// </summary>
        private int wnc;
        private TypeHolder<double> tow;
        public TypeHolder<float> pdop;
        public TypeHolder<float> hdop;
        public TypeHolder<float> vdop;
        /// <summary>
        /// The Get…MeasSet methods never look at SV.system. Only PRN or slot validity and each
        /// record's signal type decide what ends up in a set, so one SV list serves every
        /// constellation.
        /// </summary>
        public System.Collections.Generic.List<SV> sats;

        public LorlerixTrackStat()
            :
            base(LorlerixTrackStat.Type)
        {
            // sats is created only here. zero clears just the DOPs, so every later SetFrom call on
            // the same instance appends to this list.
            this.sats = new System.Collections.Generic.List<SV>();
            this.zero();
        }


        /// <summary>
        /// Only the DOPs are cleared; wnc, tow, When and sats keep whatever they held.
        /// </summary>
        public void zero()
        {
            this.pdop = (float)0;
            this.hdop = (float)0;
            this.vdop = (float)0;
        }


        /// <summary>
        /// A query or a message of another type returns false before any field is touched, so the
        /// previous decode stays fully in place.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            if (message.IsQuery)
            {
                return false;
            }

            if (message.GetType() != LorlerixTrackStat.Type)
            {
                return false;
            }

            bool rc = true;
            try
            {
                Bytes data = message.Data;
                BytesReader bodyStream = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(bodyStream, IXMETRA.ByteOrder.PC);

                // The header time is stored before any body read, so it keeps the new values even
                // when a later read fails and false is returned.
                this.When = message.When;
                this.wnc = message.wnc;
                this.tow = message.tow;
                // The body starts with three DOP singles, followed by the satellite count and the
                // satellite entries.
                this.pdop = reader.ReadSingle();
                this.hdop = reader.ReadSingle();
                this.vdop = reader.ReadSingle();

                // The satellite count comes from the data itself, and the loop compares it as long
                // so a large unsigned count is not turned negative.
                UInt32 numSvs = reader.ReadULong();
                for (int i = 0; i < (long)numSvs; ++i)
                {
                    SV sv = new SV();
                    if (sv.SetFrom(reader))
                    {
                        this.sats.Add(sv);
                    }
                    else
                    {
                        // On a failed satellite entry only the DOPs are reset. Satellites added
                        // earlier stay in sats.
                        this.zero();
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Reads past the end of the data throw and end here; as with a failed SV entry,
                // only the DOPs are reset and earlier satellites stay in sats.
                rc = false;
            }
            if (!rc)
            {
                this.zero();
            }
            return rc;
        }


        /// <summary>
        /// A new GPSTime is built on every access, so it always reflects the current wnc and tow.
        /// </summary>
        public GPSTime GPS
        {
            get
            {
                // tow is in milliseconds, and GPSTime takes seconds.
                return new GPSTime(this.wnc, this.tow * 0.001);
            }
        }

	   /// <summary>
	   /// L1 C/A adds a CA measurement and the elevation/azimuth, and L2Y adds an L2 measurement.
	   /// Other signal types are ignored. An invalid PRN returns false before anything is added.
	   /// </summary>
	   private bool Set(GPSMeasSet measSet, LorlerixTrackStat.SV s)
	   {
			// The PRN is built from the low byte of satId only; the channel byte is dropped, so
			// 0x0305 gives PRN 5.
			IXMETRA.GNSS.PRN prn = new PRN((short)s.id);
			if (prn.IsValid == false)
			{
				return false;
			}

            foreach (LorlerixTrackStat.SatRecord record in s.satRecords)
            {
                // Both locals are fresh for each record, and each record adds at most one
                // measurement; signal types other than L1 C/A and L2Y fall through and add
                // nothing.
                IXMETRA.GNSS.GPSMeas l1 = null;
                IXMETRA.GNSS.GPSMeas l2 = null;
                if (record.sigType == SignalType.GPSL1CA)
                {
                    l1 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.CA);
					l1.SetSNR((float)record.cNo);
					measSet.AddElevAzi(prn, s.elevation, s.azimuth);
                }
                else if (record.sigType == SignalType.GPSL2Y)
                {
                    l2 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.L2);
					l2.SetSNR((float)record.cNo);
                }
            }
			return true;
        }

		public bool GetMeasSet(IXMETRA.GNSS.GPSMeasSet measSet)
        {
            // The time is set before the reset and comes from the last SetFrom, so calling this
            // before any decode stamps the set with the default week and time.
            measSet.SetTime(this.GPS);
            measSet.ResetSVs();
            for (int i = 0, j = this.sats.Count; i < j; ++i)
            {
                SV sat = this.sats[i];
                IXMETRA.GNSS.PRN prn = new PRN((short)sat.id);
                // The PRN is checked here and again inside Set, so invalid ids are skipped without
                // an error.
                if (prn.IsValid)
                {
                    this.Set(measSet, sat);
                }
            }
            // Returns true even when no satellite was added, and the results of Set are ignored.
            return true;
        }

        /// <summary>
        /// Unlike the other constellations, every satellite is passed on here. Slot validity is
        /// checked inside Set.
        /// </summary>
        public bool GetGlonassMeasSet(IXMETRA.GNSS.GlonassMeasSet measSet)
        {
            measSet.SetTime(this.GPS);
            measSet.ResetSVs();
            for (int i = 0, j = this.sats.Count; i < j; ++i)
            {
                SV sat = this.sats[i];
				this.Set(measSet, sat);
            }
            return true;
        }

	   private bool Set(GlonassMeasSet measSet, LorlerixTrackStat.SV s)
	   {
			// The slot number uses the same low byte of satId that the PRN overloads use.
			IXMETRA.GNSS.Slot slot = new IXMETRA.GNSS.Slot((short)s.id);
			if (slot.IsValid() == false)
			{
				return false;
			}

			// freq is declared outside the loop but is assigned in every branch that uses it
			// before AddFreq is called.
			IXMETRA.GNSS.GlonassFrequency freq = null;
			IXMETRA.GNSS.GlonassMeas meas = null;

            foreach(LorlerixTrackStat.SatRecord record in s.satRecords)
            {
                // meas is cleared for each record so a record of an unhandled signal type cannot
                // add the previous record's measurement again.
                meas = null;
                if (record.sigType == SignalType.GLOL1CA)
                {
                    freq = IXMETRA.GNSS.GlonassFrequency.CA;
                    // L1 C/A records pass the SV's channel value, while the L2 records pass 0.
                    meas = measSet.AddFreq(slot, freq, (short)s.channel);
                    measSet.AddSV(slot, s.elevation, s.azimuth);
                }
                else if (record.sigType == SignalType.GLOL2CA)
                {
                    freq = IXMETRA.GNSS.GlonassFrequency.L2;
                    // Both the GLONASS L2 C/A and L2 P records map to the same L2 frequency with
                    // channel 0.
                    meas = measSet.AddFreq(slot, freq, 0);
                }
                else if (record.sigType == SignalType.GLOL2P)
                {
                    freq = IXMETRA.GNSS.GlonassFrequency.L2;
                    meas = measSet.AddFreq(slot, freq, 0);
                }
                // A cNo of 0xFF is not stored as SNR, but the measurement is still added.
                if ((meas != null) && (record.cNo != 0xFF))
                {
                    meas.SetSNR(record.cNo);
                }
                if (meas != null)
                {
                    // Unlike the other overloads, the measurement from AddFreq is handed back to
                    // the set explicitly, after any SNR has been set on it.
                    measSet.AddMeas(meas);
                }
            }
            return true;
        }


        public bool GetGalileoMeasSet(IXMETRA.GNSS.GalileoMeasSet measset)
        {
            measset.SetTime(this.GPS);
            measset.ResetSVs();
            for (int i = 0, j = this.sats.Count; i < j; ++i)
            {
                SV sat = this.sats[i];
                // Galileo satellites use the same PRN validity check as GPS, with no offset
                // applied to the id.
                PRN prn = new PRN((short)sat.id);
                if (prn.IsValid)
                {
                    // The result is ignored, so a satellite with no E1 or E5b record adds nothing.
                    this.Set(measset, sat);
                }
            }
            return true;
        }

		private bool Set(GalileoMeasSet measSet, LorlerixTrackStat.SV s)
		{
			IXMETRA.GNSS.PRN prn = new PRN((short)s.id);
			if (prn.IsValid == false)
			{
				return false;
			}

            foreach(LorlerixTrackStat.SatRecord record in s.satRecords)
            {
                IXMETRA.GNSS.GalileoMeas l1 = null;
                IXMETRA.GNSS.GalileoMeas l2 = null;
                if (record.sigType == SignalType.GALE1)
                {
                    // Galileo E1 is stored under the CA frequency and E5b under L2.
                    l1 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.CA);
					l1.SetSNR((float)record.cNo);
					measSet.AddSV(prn, s.elevation, s.azimuth);
                }
                else if (record.sigType == SignalType.GALE5B)
                {
                    l2 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.L2);
					l2.SetSNR((float)record.cNo);
                }
            }
            return true;
        }

        public bool GetBeidouMeasSet(IXMETRA.GNSS.BeidouMeasSet measset)
        {
            measset.SetTime(this.GPS);
            measset.ResetSVs();
            for (int i = 0, j = this.sats.Count; i < j; ++i)
            {
                SV sat = this.sats[i];
                PRN prn = new PRN((short)sat.id);
                if (prn.IsValid)
                {
                    this.Set(measset, sat);
                }
            }
            return true;
        }

        private bool Set(BeidouMeasSet measSet, LorlerixTrackStat.SV s)
        {
            // An invalid PRN returns before any measurement or elevation is added for this SV.
            IXMETRA.GNSS.PRN prn = new PRN((short)s.id);
            if (prn.IsValid == false)
            {
                return false;
            }

            foreach (LorlerixTrackStat.SatRecord record in s.satRecords)
            {
                IXMETRA.GNSS.BeidouMeas l1 = null;
                IXMETRA.GNSS.BeidouMeas l2 = null;
                // Both BeiDou B1 variants go to CA, and both B2 variants go to L2.
                if (record.sigType == SignalType.BDSB1D1 ||
                    record.sigType == SignalType.BDSB1D2)
                {
                    l1 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.CA);
                    l1.SetSNR((float)record.cNo);
                    measSet.AddSV(prn, s.elevation, s.azimuth);
                }
                else if (record.sigType == SignalType.BDSB2D1 ||
                    record.sigType == SignalType.BDSB2D2)
                {
                    l2 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.L2);
                    l2.SetSNR((float)record.cNo);
                }
            }
            return true;
        }

        public bool GetQZSSMeasSet(IXMETRA.GNSS.QZSSMeasSet measset)
        {
            measset.SetTime(this.GPS);
            measset.ResetSVs();
            for (int i = 0, j = this.sats.Count; i < j; ++i)
            {
                SV sat = this.sats[i];
                // QZSS ids are shifted down by 192 before the PRN check. For example, id 193
                // becomes PRN 1.
                PRN prn = new PRN((short)sat.id - 192);
                if (prn.IsValid)
                {
                    this.Set(measset, sat);
                }
            }
            return true;
        }

        private bool Set(QZSSMeasSet measSet, LorlerixTrackStat.SV s)
        {
            // This overload and GetQZSSMeasSet must subtract the same 192 offset. If only one
            // changed, ids would pass the outer check and then be rejected here, or the other way
            // round.
            IXMETRA.GNSS.PRN prn = new PRN((short)s.id - 192);
            if (prn.IsValid == false)
            {
                return false;
            }

            foreach (LorlerixTrackStat.SatRecord record in s.satRecords)
            {
                IXMETRA.GNSS.QZSSMeas l1 = null;
                IXMETRA.GNSS.QZSSMeas l2 = null;
                if (record.sigType == SignalType.QZSSL1CA)
                {
                    l1 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.CA);
                    l1.SetSNR((float)record.cNo);
                    measSet.AddSV(prn, s.elevation, s.azimuth);
                }
                else if (record.sigType == SignalType.QZSSL2C ||
                    record.sigType == SignalType.QZSSL5)
                {
                    l2 = measSet.AddMeas(prn, IXMETRA.GNSS.GPSFreqy.L2);
                    l2.SetSNR((float)record.cNo);
                }
            }
            return true;
        }

	   /// <summary>
	   /// Utc converts through GPS on each read, so it follows the latest header time that SetFrom
	   /// stored.
	   /// </summary>
	   public DateTime Utc
	   {
		  get
		  {
			 return this.GPS.UTC;
		  }
	   }
    }
}
