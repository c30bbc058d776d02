using System;
using System.Text;

namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// GPGGA actual data: output position + mode + time
    /// </summary>
    public class GGAMessage : IMessage
    {
        /// <summary>
        /// No. digits after the decimal point for geographical values.
        /// </summary>
        public int GeogDP;

        /// <summary>
        /// No. digits after the decimal point for height.
        /// </summary>
        public int HeightDP;

        /// <summary>
        /// No. digits after the decimal point for time.
        /// </summary>
        public int TimeDP;

        /// <summary>
        /// Each value below has a "has" flag; the setters turn the flag on, and CreateTelegram
        /// writes an empty field for any value whose flag is off.
        /// </summary>
        string talker;
        bool hasPosition;
        Coord.Latitude latitude;
        Coord.Longitude longitude;
        double height;
        double geoid;
        bool hasGeoid;
        TimeOfDay time;
        bool hasTime;
        bool hasDOP;
        double dop;
        bool hasNmrSV;
        int nSV;
        int quality;
        bool hasQuality;
        int refID;
        bool hasRefID;
        bool hasAge;
        double age;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GGAMessage()
        {
            // The fields are set up only through Reset, so a new message and a reset one start in
            // the same state.
            Reset();
        }

        /// <summary>
        /// Resets attributes for reuse.
        /// </summary>
        public void Reset()
        {
            talker = string.Empty;
            hasPosition = false;
            hasGeoid = false;
            latitude = IXMETRA.Coord.Latitude.Zero;
            longitude = IXMETRA.Coord.Longitude.Zero;
            height = 0;
            geoid = 0;
            time = new TimeOfDay();

            // GeogDP goes back to 5, but HeightDP and TimeDP are left as they are, so a reused
            // message keeps its old height and time precision.
            GeogDP = 5;
            // These go through the property setters, which turn the flags on; the lines after them
            // must stay below to turn them back off.
            DOP = 0;
            NmrSV = 0;
            hasDOP = false;
            hasNmrSV = false;
            hasTime = false;
            hasQuality = false;
            hasRefID = false;
            hasAge = false;
        }

        /// <summary>
        /// Name.
        /// </summary>
        public static string Name = "GGA";

        // ----------- Talker as IMessage implementation ------------

        /// <summary>
        /// Talker string
        /// </summary>
        public string Talker
        {
            get { return talker; }
            set { talker = value; }
        }

        /// <summary>
        /// Message type
        /// </summary>
        public virtual string Type { get { return Name; } }

        /// <summary>
        /// String representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Sat-count and DOP print only when both are set, and age and reference ID only when
            // both are set, so one of a pair on its own is never shown.
            if (hasTime) sb.Append(time.ToString());
            if (hasPosition)
                sb.Append(string.Format(" {0} {1}", latitude, longitude));
            if (hasNmrSV && hasDOP)
                sb.Append(string.Format(" {0} {1}", nSV, dop));
            if (hasAge && hasRefID)
                sb.Append(string.Format(" {0} {1}", age, refID));
            return sb.ToString();
        }

        // ------------- Properties

        /// <summary>
        /// True, if latitude and longitude available.
        /// </summary>
        public bool HasPosition { get { return hasPosition; } }

        /// <summary>
        /// Latitude.
        /// </summary>
        public Coord.Latitude TheLatitude { get { return latitude; } }

        /// <summary>
        /// Longitude.
        /// </summary>
        public Coord.Longitude TheLongitude { get { return longitude; } }

        /// <summary>
        /// Height.
        /// </summary>
        public double TheHeight { get { return height; } }

        /// <summary>
        /// True, if geoid defined.
        /// </summary>
        public bool HasGeoid { get { return hasGeoid; } }

        /// <summary>
        /// Geoid, read set.
        /// </summary>
        public double Geoid
        {
            get
            {
                return geoid;
            }
            set
            {
                geoid = value;
                hasGeoid = true;
            }
        }

        /// <summary>
        /// True, if DOP is real.
        /// </summary>
        public bool HasDOP { get { return hasDOP; } }

        /// <summary>
        /// True, if a number of SV is available. 
        /// </summary>
        public bool HasNmrSV { get { return hasNmrSV; } }

        /// <summary>
        /// True, if quality factor is defined.
        /// </summary>
        public bool HasQuality { get { return hasQuality; } }

        /// <summary>
        /// A number of SV.
        /// </summary>
        public int NmrSV
        {
            get
            {
                return nSV;
            }
            set
            {
                nSV = value;
                hasNmrSV = true;
            }
        }

        /// <summary>
        /// DOP
        /// </summary>
        public double DOP
        {
            get
            {
                return dop;
            }
            set
            {
                dop = value;
                hasDOP = true;
            }
        }

        /// <summary>
        /// Quality factor
        /// </summary>
        public int Quality
        {
            get
            {
                return quality;
            }
            set
            {
                quality = value;
                hasQuality = true;
            }
        }

        /// <summary>
        /// True, if time of day is set.
        /// </summary>
        public bool HasTime { get { return hasTime; } }

        /// <summary>
        /// Time. 
        /// </summary>
        public TimeOfDay Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
                hasTime = true;
            }
        }

        /// <summary>
        /// True, if reference ID is available.
        /// </summary>
        public bool HasRefID { get { return hasRefID; } }

        /// <summary>
        /// True, if age is available.
        /// </summary>
        public bool HasAge { get { return hasAge; } }

        /// <summary>
        /// Reference ID (when using).
        /// </summary>
        public int RefID
        {
            get
            {
                return refID;
            }
            set
            {
                refID = value;
                hasRefID = true;
            }
        }

        /// <summary>
        /// Age (when using).
        /// </summary>
        public double Age
        {
            get
            {
                return age;
            }
            set
            {
                age = value;
                hasAge = true;
            }
        }

        /// <summary>
        /// Sets position.
        /// </summary>
        /// <param name="_latitude"></param>
        /// <param name="_longitude"></param>
        /// <param name="_height"></param>
        /// <param name="dp"></param>
        public void SetPosition(
            Coord.Latitude _latitude, Coord.Longitude _longitude, double _height, int dp)
        {
            GeogDP = dp;
            latitude = _latitude;
            longitude = _longitude;
            height = _height;
            hasPosition = true;
        }

        //-------------------- wireless ----------------------

        /// <summary>
        /// Creates a telegram.
        /// </summary>
        public virtual Telegram CreateTelegram()
        {
            // The fields are added in fixed order: time, lat, N/S, lon, E/W, quality, sat count,
            // DOP, height, M, geoid, M, age, reference ID. A reader finds each field by its place,
            // so the order must not change.
            Telegram telegram = new Telegram(Type, Talker, string.Empty);

            if (hasTime)
            {
                // The copy is rounded, so the stored time keeps its full precision.
                TimeOfDay time2 = time;
                time2.Round(TimeDP);
                TimeOfDay.HMS hms = time2.GetHMS();
                // Hours and minutes use two digits each, then the seconds with TimeDP decimals,
                // giving text like 123519.00.
                string format = "{0:00}{1:00}" + Utility.CreateFormatString(2, 2, TimeDP);
                string theTime =
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, format, hms.Hour, hms.Minute, hms.Second);
                telegram.AddItem(theTime);
            }
            else
                telegram.AddEmptyItem();

            if (hasPosition)
            {
                // GeogDP is passed by ref, so CalcDM can change the public field while the
                // telegram is built; lat and lon use the same, possibly changed, value.
                Degree.DM dmLAT = latitude.AsDegree.CalcDM(ref GeogDP);
                Degree.DM dmLONG = longitude.AsDegree.CalcDM(ref GeogDP);
                string format = Utility.CreateFormatString(1, 2, GeogDP);
                // Latitude has two degree digits and longitude three, so both fields keep a fixed
                // width, e.g. 4807.038 and 01131.000.
                string format2b = "{0:00}" + format;
                string format3b = "{0:000}" + format;
                string latitudeText = string.Format(System.Globalization.CultureInfo.InvariantCulture, format2b, dmLAT.Degree, dmLAT.Minute);
                string longitudeText = string.Format(System.Globalization.CultureInfo.InvariantCulture, format3b, dmLONG.Degree, dmLONG.Minute);
                telegram.AddItem(latitudeText);
                telegram.AddItem(dmLAT.IsPositive ? "N" : "S");
                telegram.AddItem(longitudeText);
                telegram.AddItem(dmLONG.IsPositive ? "E" : "W");
            }
            else
            {
                // Without a position, four empty items still hold the lat, N/S, lon and E/W
                // places.
                for (int i = 1; i < 5; i++)
                    telegram.AddEmptyItem();
            }

            if (hasQuality)
                telegram.AddItem(quality.ToString());
            else
                telegram.AddEmptyItem();

            if (hasNmrSV)
                telegram.AddItem(string.Format("{0:00}", nSV));
            else
                telegram.AddEmptyItem();

            if (hasDOP)
                telegram.AddItem("{0:f1}", dop);
            else
                telegram.AddEmptyItem();

            // Height is written only when a position is set; the geoid has its own flag but uses
            // the same HeightDP format.
            string formatHeight = Utility.CreateFormatString(0, -1, HeightDP);
            if (hasPosition)
                telegram.AddItem(formatHeight, height);
            else
                telegram.AddEmptyItem();

            // The unit letters are always written, even when the value before them is empty.
            telegram.AddItem("M");

            if (hasGeoid)
                telegram.AddItem(formatHeight, geoid);
            else
                telegram.AddEmptyItem();

            telegram.AddItem("M");

            if (hasAge)
                telegram.AddItem("{0:f1}", age);
            else
                telegram.AddEmptyItem();

            if (hasRefID)
                telegram.AddItem(string.Format("{0:0000}", refID));
            else
                telegram.AddEmptyItem();

            return telegram;
        }

        private static Selection.ISource CreateModes()
        {
            return null;
        }

        /// <summary>
        /// Modes
        /// </summary>
        public static Selection.ISource Modes = CreateModes();

        // ---------------- Building ----------------------

        /// <summary>
        /// Message builder.
        /// </summary>
        public class Builder : IMessageBuilder
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public Builder()
            {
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
            /// <returns>message or null
            /// 
            /// </returns>
            public virtual IMessage Construct(Telegram telegram)
            {
                // Eight items are enough to parse; fields past the end (height, geoid, age,
                // reference ID) are read through OKFor checks.
                if (telegram.NmrItem < 8)  // 0 - 13
                    return null;

                GGAMessage msg = new GGAMessage();
                msg.Talker = telegram.Talker;

                // position
                bool isPositionOK =
                    telegram.OKForLatitude(1) &&
                    telegram.OKForLongitude(3);
                if (isPositionOK)
                {
                    Coord.Latitude latitude = telegram.GetLatitude(1);
                    Coord.Longitude longitude = telegram.GetLongitude(3);
                    // The message keeps the larger of the lat and lon precisions, so writing it
                    // back out loses no digits of either.
                    int dpLat = telegram[1].DP;
                    int dpLong = telegram[3].DP;
                    int dpGeog = dpLat > dpLong ? dpLat : dpLong;

                    // If the height field is bad, the height stays 0 and the position is still
                    // set.
                    double height = 0;
                    int dpHeight = 0;

                    if (telegram.OKForNumber(8))
                    {
                        height = telegram.GetNumber(8); // antenna to sea level
                        dpHeight = telegram[8].DP;
                    }

                    if (telegram.OKForNumber(10))
                    {
                        // separation p WGS asl is positive
                        double geoid = telegram.GetNumber(10);
                        int dp = telegram[10].DP;
                        // Height and geoid share HeightDP, so it takes the larger precision of the
                        // two.
                        if (dp > dpHeight)
                            dpHeight = dp;
                        // The geoid is parsed only inside the position branch, so a geoid with no
                        // position is dropped.
                        msg.Geoid = geoid;
                    }

                    msg.SetPosition(latitude, longitude, height, dpGeog);
                    msg.HeightDP = dpHeight;
                }

                // time
                if (telegram.OKForNumber(0))
                {
                    // The field is hhmmss.sss; e.g. 123519.25 gives 19.25 s from the remainder mod
                    // 100, 1235 from the division, 35 min from 1235 % 100 and 12 h from 1235 /
                    // 100.
                    double time1 = telegram.GetNumber(0);
                    double dummy = Number.Modulo(time1, 100);
                    int idummy = (int)(time1 / 100);
                    int s = idummy % 100;
                    int m = idummy / 100;
                    // The hour and minute go in as m and s, in that order.
                    msg.Time = new TimeOfDay(m, s, dummy);

                    // Number of digits behind the decimal point for time
                    msg.TimeDP = telegram[0].DP;
                }

                // quality mode
                if (telegram.OKForInteger(5))
                    msg.Quality = telegram.GetInteger(5);

                // nmrSV
                if (telegram.OKForInteger(6))
                    msg.NmrSV = telegram.GetInteger(6);

                // dop
                if (telegram.OKForNumber(7))
                    msg.DOP = telegram.GetNumber(7);

                // age
                if (telegram.OKForNumber(12))
                    msg.Age = telegram.GetNumber(12);

                // reference id
                if (telegram.OKForInteger(13))
                    msg.RefID = telegram.GetInteger(13);

                return msg;
            }
        }
    }
}
