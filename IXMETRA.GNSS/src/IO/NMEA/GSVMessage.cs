using System;
using System.Collections.Generic;

namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// GPGSV actual data: satellites in view
    /// </summary>
    public class GSVMessage : IMessage
    {
        string talker;
        /// <summary>
        /// Entries keep their arrival order; the indexer and IsTheSameAs compare them by position.
        /// </summary>
        List<SV> svs; // SV as PRN: 1-64 GPS, 65-96 Glonass
        double snrTotal; // sum of snr for all SVs
        double snrMin; // minimum snr
        double snrMax; // maximum snr
        int snrCount; // number of snr's
        int prnMin; // prn for minimum snr
        int prnMax; // prn for maximum snr
        /// <summary>
        /// Mode only grows as SVs are added (Empty, then GPS or Glo, then GPSGlo) and goes back
        /// only through Reset.
        /// </summary>
        ConstellationMode mode; // either GPS, Glonass or GPS + Glonass

        /// <summary>
        /// Constructor.
        /// </summary>
        public GSVMessage()
        {
            svs = new List<SV>();
            Reset();
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="message">message to be cloned</param>
        public GSVMessage(GSVMessage message)
        {
            // The SV objects are shared with the source; only the list is new.
            talker = message.Talker;
            svs = new List<SV>();
            foreach (SV sv in message.svs) svs.Add(sv);
            mode = message.mode;
            snrTotal = message.snrTotal;
            snrCount = message.snrCount;
            snrMin = message.snrMin;
            snrMax = message.snrMax;
            prnMin = message.prnMin;
            prnMax = message.prnMax;
        }
        
        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns>a clone</returns>
        public GSVMessage Clone() { return new GSVMessage(this); }

        /// <summary>
        /// True, if 2 messages are the same.
        /// </summary>
        public bool IsTheSameAs(GSVMessage msg)
        {
            // Equality looks only at the talker, the SV count, the mode and each SV in order; the
            // SNR totals are not compared.
            if (talker != msg.Talker) return false;
            int n = NmrSV;
            if (n != msg.NmrSV) return false;
            if (mode != msg.mode) return false;

            for (int i = 0; i < n; i++)
            {
                if (!svs[i].IsTheSameAs(msg[i]))
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Resets attributes for reuse.
        /// </summary>
        public void Reset()
        {
            talker = string.Empty;
            svs.Clear();
            mode = ConstellationMode.Empty;
            snrTotal = 0;
            snrCount = 0;
            snrMin = 0;
            snrMax = 0;
            prnMin = 0;
            prnMax = 0;
        }

        /// <summary>
        /// Adds a SV.
        /// </summary>
        public void AddSV(int prn)
        {
            // PRNs below 1 are silently dropped. They change neither the count nor the mode nor
            // the SNR figures.
            if (prn < 1) return;
            SV sv = new SV(prn);
            AddSV(sv);
        }

        /// <summary>
        /// Adds a SV.
        /// </summary>
        public void AddSV(int prn, double snr)
        {
            if (prn < 1) return;
            SV sv = new SV(prn, snr);
            AddSV(sv);
        }

        /// <summary>
        /// Adds a SV.
        /// </summary>
        public void AddSV(int prn, Angle elevation, Angle azimuth)
        {
            if (prn < 1) return;
            SV sv = new SV(prn, elevation, azimuth);
            AddSV(sv);
        }

        /// <summary>
        /// Adds a SV.
        /// </summary>
        public void AddSV(int prn, Angle elevation, Angle azimuth, double snr)
        {
            if (prn < 1) return;
            SV sv = new SV(prn, elevation, azimuth, snr);
            AddSV(sv);
        }


        // internal add
        void AddSV(SV sv)
        {
            // The SNR statistics are kept up to date as each SV is added, so the list is never
            // walked to find them.
            svs.Add(sv);

            // mode
            if (sv.IsGlonass)
            {
                switch (mode)
                {
                    case ConstellationMode.Empty:
                        mode = ConstellationMode.Glo; break;
                    case ConstellationMode.GPS:
                        mode = ConstellationMode.GPSGlo; break; // already existing GPS
                    default:
                        break;
                }
            }
            else
            {
                switch (mode)
                {
                    case ConstellationMode.Empty:
                        mode = ConstellationMode.GPS; break;
                    case ConstellationMode.Glo:
                        mode = ConstellationMode.GPSGlo; break; // already existing Glo
                    default:
                        break;
                }
            }

            // sum of SNR
            if (sv.HasSNR && sv.SNR > 0)
            {
                snrTotal += sv.SNR;
                // The first counted SNR sets both min and max, since their zero start value would
                // otherwise always win the minimum.
                if (snrCount == 0)
                {
                    snrMin = sv.SNR;
                    snrMax = sv.SNR;
                    prnMin = sv.PRN;
                    prnMax = sv.PRN;
                }
                else
                {
                    // Ties keep the first PRN seen, because only strictly smaller or larger values
                    // replace it.
                    if (snrMin > sv.SNR)
                    {
                        snrMin = sv.SNR;
                        prnMin = sv.PRN;
                    }
                    if (snrMax < sv.SNR)
                    {
                        snrMax = sv.SNR;
                        prnMax = sv.PRN;
                    }
                }
                snrCount++;
            }
        }

        /// <summary>
        /// Name.
        /// </summary>
        public static string Name = "GSV";

        // ----------- ITalker implementation ------------

        /// <summary>
        /// Talker string
        /// </summary>
        public virtual string Talker
        {
            get { return talker; }
            set { talker = value; }
        }

        /// <summary>
        /// Message type
        /// </summary>
        public virtual string Type { get { return Name; } }

        // ------------ Own stuff ---------------

        /// <summary>
        /// Number of SVs.
        /// </summary>
        public int NmrSV { get { return svs.Count; } }

        /// <summary>
        /// The ith SV.
        /// </summary>
        public SV this[int i]
        {
            get
            {
                return svs[i];
            }
        }

        /// <summary>
        /// Mean SNR.
        /// </summary>
        public double MeanSNR
        {
            get
            {
                // The mean is 0 when no SNR has been counted, not a division by zero.
                if (snrCount < 1) return 0;
                return snrTotal / snrCount;
            }
        }

        /// <summary>
        /// Minimum SNR.
        /// </summary>
        public double MinSNR { get { return snrMin; } }

        /// <summary>
        /// Maximum SNR.
        /// </summary>
        public double MaxSNR { get { return snrMax; } }

        /// <summary>
        /// PRN min (

        /// belongs to min snr).
        /// </summary>
        public int MinPRN { get { return prnMin; } }

        /// <summary>
        /// PRN max (

        /// belongs to max snr).
        /// </summary>
        public int MaxPRN { get { return prnMax; } }


        // ----------------- Creation of telegrams ----------------------

        /// <summary>
        /// Number of telegrams.
        /// </summary>
        public int NmrTelegram
        {
            get
            {
                // Rounds up: 0 SVs give 0 telegrams, 4 give 1, 5 give 2.
                return (NmrSV + 3) / 4; // four SVs per telegram
            }
        }

        /// <summary>
        /// Creates the ith telegram. 
        /// </summary>
        /// <returns>telegram or null in the case of a failure</returns>
        public Telegram CreateIthTelegram(int index)
        {
            int nmrTelegram = NmrTelegram;
            // Returns null for an index out of range, and always for a message with no SVs.
            if (index < 0 || index >= nmrTelegram) return null;
            int nSV = NmrSV;

            Telegram telegram = new Telegram(Type, Talker, string.Empty);
            // The header is the total telegram count, this telegram's 1-based number, and the
            // total SV count, which is what the Builder checks on each telegram.
            telegram.AddItem(nmrTelegram.ToString());
            telegram.AddItem((index + 1).ToString());
            telegram.AddItem(nSV.ToString());

            int iSVStart = index * 4;
            int iSVEnd = iSVStart + 4;
            // A telegram always has four SV slots of four fields each; a short last group is
            // filled with empty fields so the item count stays 3 + 16.
            for (int j = iSVStart; j < iSVEnd; j++)
            {
                if (j < nSV)
                {
                    SV sv = svs[j];
                    // PRN is written as stored, so a Glonass 65 goes out as 65.
                    telegram.AddItem(sv.PRN.ToString());
                    telegram.AddItem(string.Format("{0:r00}", sv.Elevation.AsDegree));
                    telegram.AddItem(string.Format("{0:r000}", sv.Azimuth.AsHeading));

                    if (sv.HasSNR)
                        telegram.AddItem(string.Format("{0:0}", sv.SNR));
                    else
                        telegram.AddEmptyItem();
                }
                else
                {
                    telegram.AddEmptyItem();
                    telegram.AddEmptyItem();
                    telegram.AddEmptyItem();
                    telegram.AddEmptyItem();
                }
            }

            return telegram;
        }

        /// <summary>
        /// Creates a telegram.
        /// </summary>
        public virtual Telegram CreateTelegram()
        {
            return new Telegram(Type, Talker, string.Empty);
        }

        /// <summary>
        /// Mode
        /// </summary>
        public ConstellationMode Mode { get { return mode; } }

        // ---------------- SV ----------------------

        /// <summary>
        /// SV.
        /// </summary>
        public class SV
        {
            int prn;

            bool hasPosition;
            Angle elevation; // 0 - 90
            Angle azimuth; // 0 - 360 (range is theoretically -180 to 180)

            bool hasSNR;
            double snr; // 0-99, null when not tracking

            bool isGlonass;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="_prn"></param>
            /// <param name="_elevation"></param>
            /// <param name="_azimuth"></param>
            /// <param name="_snr"></param>
            public SV(int _prn, Angle _elevation, Angle _azimuth, double _snr)
            {
                // Glonass is recognised by a PRN above 64; the PRN is stored as given, and
                // IsGlonass keeps the constellation.
                isGlonass = _prn > 64;
                prn = _prn;
                hasPosition = true;
                elevation = _elevation;
                azimuth = _azimuth;
                hasSNR = true;
                snr = _snr;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="_prn"></param>
            /// <param name="_elevation"></param>
            /// <param name="_azimuth"></param>
            public SV(int _prn, Angle _elevation, Angle _azimuth)
            {
                isGlonass = _prn > 64;
                prn = _prn;
                hasPosition = true;
                elevation = _elevation;
                azimuth = _azimuth;
                hasSNR = false;
                snr = 0;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="_prn"></param>
            /// <param name="_snr"></param>
            public SV(int _prn, double _snr)
            {
                isGlonass = _prn > 64;
                prn = _prn;
                hasPosition = false;
                elevation = Angle.Zero;
                azimuth = Angle.Zero;
                hasSNR = true;
                snr = _snr;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="_prn"></param>
            public SV(int _prn)
            {
                isGlonass = _prn > 64;
                prn = _prn;
                hasPosition = false;
                elevation = Angle.Zero;
                azimuth = Angle.Zero;
                hasSNR = false;
                snr = 0;
            }

            /// <summary>
            /// True, if 2 instances are the same.
            /// </summary>
            /// <param name="sv"></param>
            /// <returns></returns>
            public bool IsTheSameAs(SV sv)
            {
                if (isGlonass != sv.IsGlonass) return false;

                if (prn != sv.PRN) return false;
                if (hasPosition != sv.HasPosition) return false;
                if (hasPosition)
                {
                    // Elevation and azimuth are compared only when both have a position, and SNR
                    // only when both have one.
                    if (elevation != sv.Elevation) return false;
                    if (azimuth != sv.Azimuth) return false;
                }
                if (hasSNR != sv.HasSNR) return false;
                if (hasSNR && snr != sv.SNR) return false;

                return true;
            }

            /// <summary>
            /// PRN
            /// </summary>
            public int PRN { get { return prn; } }

            /// <summary>
            /// True, if actual position is available.
            /// </summary>
            public bool HasPosition { get { return hasPosition; } }

            /// <summary>
            /// Elevation.
            /// </summary>
            public Angle Elevation { get { return elevation; } }

            /// <summary>
            /// Azimuth.
            /// </summary>
            public Angle Azimuth { get { return azimuth; } }

            /// <summary>
            /// True, if SNR is available.
            /// </summary>
            public bool HasSNR { get { return hasSNR; } }

            /// <summary>
            /// SNR.
            /// </summary>
            public double SNR { get { return snr; } }

            /// <summary>
            /// True, if this is a Glonass SV.
            /// </summary>
            public bool IsGlonass { get { return isGlonass; } }
        }

        // --------------- Builder -------------------

        /// <summary>
        /// Message builder.
        /// </summary>
        public class Builder : IMessageBuilder
        {
            /// <summary>
            /// While a group is active, iTelegram counts the telegrams taken so far and must match
            /// each incoming telegram's number.
            /// </summary>
            int iTelegram; // index of telegram (starts with 1)
            int nTotalTelegram;
            int nTotalSV;
            GSVMessage message;

            /// <summary>
            /// Constructor.
            /// </summary>
            public Builder()
            {
                message = new GSVMessage();
                Reset();
            }

            /// <summary>
            /// Checks whether a message is accepted or not.
            /// </summary>
            /// <param name="type">based on this info</param>
            /// <returns>true, if yes

            /// </returns>
            public virtual bool Accepts(string type)
            {
                return string.Compare(type, Name, true) == 0;
            }

            /// <summary>
            /// Builds a message from an appropriate telegram.
            /// </summary>
            /// <param name="telegram">NMEA telegram</param>
            /// <returns>message or null</returns>
            public virtual IMessage Construct(Telegram telegram)
            {
                // needs at least 3 items
                int nmrItem = telegram.NmrItem;
                // Every rejected telegram calls Reset and so drops the whole group built so far;
                // the next group must start again at telegram 1.
                if (nmrItem < 3) return Reset();

                // check integers or not
                if (!telegram[0].IsInteger || !telegram[1].IsInteger || !telegram[2].IsInteger)
                    return Reset();

                // index info
                int n3 = telegram[0].Integer;
                // n3 is the total telegram count, i3 this telegram's number, and k3 the total SV
                // count.
                int i3 = telegram[1].Integer;
                int k3 = telegram[2].Integer;

                // either first time or consecutive
                if (IsActive)
                {
                    // consecutive
                    iTelegram++;
                    // checks
                    if (iTelegram != i3 ||
                        nTotalTelegram != n3 ||
                        nTotalSV != k3 ||
                        message.Talker != telegram.Talker)
                        return Reset();
                }
                else
                {
                    // first time
                    if (i3 == 1)
                    {
                        // initialize
                        iTelegram = i3;
                        // Only telegram 1 can start a group; a later telegram seen with no group
                        // active is thrown away.
                        nTotalTelegram = n3;
                        nTotalSV = k3;
                        message.Reset();
                        message.Talker = telegram.Talker;
                    }
                    else
                        return Reset();
                }


                // After the three header items the rest must be whole four-field SV groups; e.g.
                // 19 items give 4 SVs, 17 items are rejected.
                if ((nmrItem - 3) % 4 != 0)  // 4 is the no. of SV per telegram
                    return Reset();

                // add SVs

                int nSV = (nmrItem - 3) / 4; // 4 is the no. of SV per telegram

                for (int i = 0; i < nSV; i++)
                {
                    // SV groups start at items 3, 7, 11 and so on; one bad group drops the whole
                    // group of telegrams.
                    if (!AddSV(telegram, 3 + i * 4)) // 3, 7, 11, 15, ...
                        return Reset();
                }

                // finish: last telegram reached
                if (IsComplete)
                {
                    // clear status
                    iTelegram = 0;
                    // The counters are cleared so the next telegram 1 starts a new group.
                    nTotalTelegram = 0;
                    nTotalSV = 0;

                    // A clone is returned because the builder's own message is cleared and
                    // refilled on the next group.
                    return message.Clone();
                }
                else // no output just yet
                    return null;
            }

            /// <summary>
            /// Resets builder for reuse.
            /// </summary>
            public IMessage Reset()
            {
                // Always returns null, so callers can write return Reset() to reject a telegram.
                iTelegram = 0;
                nTotalTelegram = 0;
                nTotalSV = 0;

                message.Reset();

                return null;
            }

            /// <summary>
            /// SV builder.
            /// </summary>
            public bool AddSV(Telegram telegram, int iStart)
            {
                TelegramItem prn = telegram[iStart];
                TelegramItem elevation = telegram[iStart + 1];
                TelegramItem azimuth = telegram[iStart + 2];
                TelegramItem snr = telegram[iStart + 3];

                // only prn can be invalid - elevation, azimuth, snr can be empty :(
                if (prn.IsEmpty) return true;
                if (!prn.IsInteger) return false;

                int _prn = prn.Integer;

                // position or not
                bool hasPosition = false;
                Angle _elevation = Angle.Zero;
                Angle _azimuth = Angle.Zero;
                // If either angle is empty, both are treated as missing, and the one that is there
                // is ignored.
                if (elevation.IsEmpty || azimuth.IsEmpty)
                    hasPosition = false;
                else
                {
                    // A field that is there but not numeric fails the telegram; an empty one only
                    // means the value is missing.
                    if (!elevation.IsNumber || !azimuth.IsNumber) return false;
                    hasPosition = true;
                    _elevation = new Angle(new Degree(elevation.Number));
                    _azimuth = new Angle(new Degree(azimuth.Number));
                }

                // snr or not
                bool hasSNR = false;
                double _snr = 0;
                if (snr.IsEmpty)
                    hasSNR = false;
                else
                {
                    if (!snr.IsNumber) return false;
                    hasSNR = true;
                    _snr = snr.Number;
                }

                // add
                if (hasPosition && hasSNR != false)
                    message.AddSV(_prn, _elevation, _azimuth, _snr);
                else if (hasPosition)
                    message.AddSV(_prn, _elevation, _azimuth);
                else if (hasSNR)
                    message.AddSV(_prn, _snr);
                else
                    message.AddSV(_prn);

                return true;
            }

            /// <summary>
            /// True, if group of messages listening is still in the middle of the process.
            /// </summary>
            public bool IsActive { get { return nTotalTelegram > 0; } }

            /// <summary>
            /// True, if last telegram of a GSV telegram reached.
            /// </summary>
            public bool IsComplete { get { return iTelegram == nTotalTelegram; } }
        }
    }
}
