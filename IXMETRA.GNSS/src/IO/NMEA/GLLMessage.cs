/*
 * Models a position fix with optional time, latitude and longitude, height, geoid separation,
 * quality, satellite count, DOP, correction age and reference ID, each guarded by its own
 * has-flag. Setting a property or calling SetPosition raises that flag. CreateTelegram writes a
 * fixed 14-item layout in which every absent field becomes an empty item, so later fields keep
 * their positions. The nested Builder reads the same positions back and records the decimal places
 * it finds in GeogDP, HeightDP and TimeDP. CreateTelegram formats numbers from those counts, so a
 * parsed message is rewritten at matching precision.
 */
using System;
using System.Text;
using System.Globalization;

namespace IXMETRA.IO.NMEA
{
   public class GLLMessage : IMessage
   {
      // static members
      public static string Name = "GLL";
      public static IXMETRA.Selection.ISource Modes = CreateModes();

      // contructor
      public GLLMessage()
      {
            this.Reset();
      }

      public void Reset()
      {
         this.talker = String.Empty;

         this.hasPosition = false;
         this.hasGeoid = false;

         this.latitude = IXMETRA.Coord.Latitude.Zero;
         this.longitude = IXMETRA.Coord.Longitude.Zero;
         this.height = 0.0;
         this.geoid = 0.0;

         this.time = new IXMETRA.TimeOfDay();

         // Default decimal-place count used when formatting latitude and longitude.
         this.GeogDP = 5;

         // DOP and NmrSV are set through their properties, whose setters raise hasDOP and
         // hasNmrSV; the flags are cleared afterwards, so those lines must stay after these.
         this.DOP = 0.0;
         this.NmrSV = 0;

         this.hasDOP = false;
         this.hasNmrSV = false;
         this.hasTime = false;
      }

      public string Talker
      {
         get { return this.talker; }
         set { this.talker = value; }
      }

      public virtual string Type
      {
         get { return GLLMessage.Name; }
      }

      /// <summary>
      /// Appends only the parts whose flags are set; satellites and DOP appear only together, as do
      /// age and reference ID, and each part after the time starts with a space.
      /// </summary>
      public override string ToString()
      {
         StringBuilder builder = new StringBuilder();

         if (this.hasTime)
         {
            builder.Append(this.time.ToString());
         }

         if (this.hasPosition)
         {
            builder.Append(String.Format(" {0} {1}", this.latitude, this.longitude));
         }

         if (this.hasNmrSV && this.hasDOP)
         {
            builder.Append(String.Format(" {0} {1}", this.nSV, this.dop));
         }

         if (this.hasAge && this.hasRefID)
         {
            builder.Append(String.Format(" {0} {1}", this.age, this.refID));
         }

         return builder.ToString();
      }

      public bool HasPosition
      {
         get { return this.hasPosition; }
      }

      public IXMETRA.Coord.Latitude TheLatitude
      {
         get { return this.latitude; }
      }

      public IXMETRA.Coord.Longitude TheLongitude
      {
         get { return this.longitude; }
      }

      public double TheHeight
      {
         get { return this.height; }
      }

      public bool HasGeoid
      {
         get { return this.hasGeoid; }
      }

      public double Geoid
      {
         get { return this.geoid; }
         set { this.geoid = value;  this.hasGeoid = true; }
      }

      public bool HasDOP
      {
         get { return this.hasDOP; }
      }

      public bool HasNmrSV
      {
         get { return this.hasNmrSV; }
      }

      public bool HasQuality
      {
         get { return this.hasQuality; }
      }

      public int NmrSV
      {
         get { return this.nSV; }
         set { this.nSV = value;  this.hasNmrSV = true; }
      }

      public double DOP
      {
         get { return this.dop; }
         set { this.dop = value;  this.hasDOP = true; }
      }

      public int Quality
      {
         get { return this.quality; }
         set { this.quality = value;  this.hasQuality = true; }
      }

      public bool HasTime
      {
         get { return this.hasTime; }
      }

      public IXMETRA.TimeOfDay Time
      {
         get { return this.time; }
         set { this.time = value;  this.hasTime = true; }
      }

      public bool HasRefID
      {
         get { return this.hasRefID; }
      }

      public bool HasAge
      {
         get { return this.hasAge; }
      }

      public int RefID
      {
         get { return this.refID; }
         set { this.refID = value;  this.hasRefID = true; }
      }

      public double Age
      {
         get { return this.age; }
         set { this.age = value; this.hasAge = true; }
      }

      /// <summary>
      /// Sets the position and its decimal-place count together; height is stored with the
      /// position, so HasPosition also decides whether height is written.
      /// </summary>
      public void SetPosition(IXMETRA.Coord.Latitude _latitude, IXMETRA.Coord.Longitude _longitude, double _height, int dp)
      {
         this.GeogDP = dp;
         this.latitude = _latitude;
         this.longitude = _longitude;
         this.height = _height;
         this.hasPosition = true;
      }

      public virtual Telegram CreateTelegram()
      {
         Telegram telegram = new Telegram(this.Type, this.Talker, String.Empty);

         if (this.hasTime)
         {
            // get time of day, round to decimal places
            IXMETRA.TimeOfDay time = this.time;
            // Rounds to TimeDP places before taking hours, minutes and seconds, so the printed
            // fields come from the rounded value.
            time.Round(this.TimeDP);

            // get resulting hour, minute, second and decimal seconds.
            IXMETRA.TimeOfDay.HMS hms = time.GetHMS();

            // Hours and minutes take two digits each, so 12:35:19.5 starts as 1235, followed by
            // seconds in the format built from TimeDP.
            string format = "{0:00}{1:00}" + Utility.CreateFormatString(2, 2, this.TimeDP);
            string text = String.Format(CultureInfo.InvariantCulture, format, hms.Hour, hms.Minute, hms.Second);
            telegram.AddItem(text);
         }
         else
         {
            telegram.AddEmptyItem();
         }

         if (this.hasPosition)
         {
            // calculate the format needed for the decimal places
            IXMETRA.Degree latDegree = this.latitude.AsDegree;
            // GeogDP is passed by ref, so CalcDM may change it; the minutes format below is built
            // from whatever value both calls leave.
            Degree.DM latDM = latDegree.CalcDM(ref this.GeogDP);
            Degree.DM lonDM = this.longitude.AsDegree.CalcDM(ref this.GeogDP);

            string formSeconds = Utility.CreateFormatString(1, 2, this.GeogDP);
            string formDM = "{0:00}" + formSeconds;
            // Longitude degrees take three digits and latitude degrees two, so 7 degrees becomes
            // 007 for longitude and 07 for latitude.
            string formLON = "{0:000}" + formSeconds;

            string text;
            text = String.Format(CultureInfo.InvariantCulture, formDM, latDM.Degree, latDM.Minute);
            telegram.AddItem(text);
            telegram.AddItem(latDM.IsPositive ? "N" : "S");

            text = String.Format(CultureInfo.InvariantCulture, formLON, lonDM.Degree, lonDM.Minute);
            telegram.AddItem(text);
            telegram.AddItem(lonDM.IsPositive ? "E" : "W");
         }
         else
         {
            // Four empty items stand in for latitude, its hemisphere, longitude and its
            // hemisphere, which keeps quality at item 5.
            for (int j = 1; j < 5; ++j)
            {
               telegram.AddEmptyItem();
            }
         }

         if (this.hasQuality)
         {
            telegram.AddItem(this.quality.ToString());
         }
         else
         {
            telegram.AddEmptyItem();
         }

         if (this.hasNmrSV)
         {
            telegram.AddItem(this.nSV.ToString());
         }
         else
         {
            telegram.AddEmptyItem();
         }

         if (this.hasDOP)
         {
            // DOP and age are always written with one decimal place, whatever the stored
            // decimal-place fields hold.
            telegram.AddItem("{0:f1}", this.dop);
         }
         else
         {
            telegram.AddEmptyItem();
         }

         // One height format, built from HeightDP, serves both height and geoid, and each is
         // followed by the unit M.
         string hgtForm = Utility.CreateFormatString(0, -1, this.HeightDP);

         // Height is written only with a position, since it has no flag of its own.
         if (this.hasPosition)
         {
            telegram.AddItem(hgtForm, this.height);
            telegram.AddItem("M");
         }
         else
         {
            telegram.AddEmptyItem();
            telegram.AddEmptyItem();
         }

         if (this.hasGeoid)
         {
            telegram.AddItem(hgtForm, this.geoid);
            telegram.AddItem("M");
         }
         else
         {
            telegram.AddEmptyItem();
            telegram.AddEmptyItem();
         }

         if (this.hasAge)
         {
            telegram.AddItem("{0:f1}", this.age);
         }
         else
         {
            telegram.AddEmptyItem();
         }

         if (this.hasRefID)
         {
            // The reference ID is zero-padded to four digits, so 23 becomes 0023.
            telegram.AddItem(String.Format("{0:0000}", this.refID));
         }
         else
         {
            telegram.AddEmptyItem();
         }

         return telegram;
      }

      public int GeogDP;
      public int HeightDP;
      public int TimeDP;

      private string talker;

      private bool hasPosition;
      private IXMETRA.Coord.Latitude latitude;
      private IXMETRA.Coord.Longitude longitude;
      private double height;

      private double geoid;
      private bool hasGeoid;

      private IXMETRA.TimeOfDay time;
      private bool hasTime;

      private bool hasDOP;
      private double dop;

      private bool hasNmrSV;
      private int nSV;

      private int quality;
      private bool hasQuality;

      private int refID;
      private bool hasRefID;

      private bool hasAge;
      private double age;

      private static IXMETRA.Selection.ISource CreateModes()
      {
         return null;
      }

      public class Builder : IMessageBuilder
      {
         public Builder()
         { }

         public virtual bool Accepts(string type)
         {
            return String.Compare(type, GLLMessage.Name, true) == 0;
         }

         public virtual IMessage Construct(Telegram telegram)
         {
            // A telegram with fewer than 8 items is rejected outright; later optional items such
            // as height or geoid are checked one by one.
            if (telegram.NmrItem < 8)
               return null;

            GLLMessage message = new GLLMessage();
            message.Talker = telegram.Talker;

            // The position is taken only when both latitude (item 1) and longitude (item 3) parse,
            // and height and geoid are read only inside this branch.
            if (telegram.OKForLatitude(1) && telegram.OKForLongitude(3))
            {
               IXMETRA.Coord.Latitude lat = telegram.GetLatitude(1);
               IXMETRA.Coord.Longitude lon = telegram.GetLongitude(3);

               int latDP = telegram[1].DP;
               int lonDP = telegram[3].DP;
               // The larger of the two decimal counts is kept, so 4 and 5 give 5, and neither
               // coordinate is written back with less precision than it arrived with.
               int dpDP = latDP > lonDP ? latDP : lonDP;

               // A missing height still yields a position, with height 0 and no decimal places.
               double hgt = 0.0;
               int hgtDP = 0;

               if (telegram.OKForNumber(8))
               {
                  hgt = telegram.GetNumber(8);
                  hgtDP = telegram[8].DP;
               }

               if (telegram.OKForNumber(10))
               {
                  double geoid = telegram.GetNumber(10);
                  int dp = telegram[10].DP;
                  // Height and geoid share one decimal count, the larger of the two.
                  if (dp > hgtDP)
                     hgtDP = dp;

                  message.Geoid = geoid;
               }

               message.SetPosition(lat, lon, hgt, dpDP);
               message.HeightDP = hgtDP;
            }

            // Item 0 is hhmmss with optional fractional seconds. For 123519.5, integer division by
            // 100 gives 1235, so minutes are 35 and hours 12, and the seconds come from
            // Number.Modulo of the value by 100.
            if (telegram.OKForNumber(0))
            {
               double item = telegram.GetNumber(0);
               double seconds = IXMETRA.Number.Modulo(item, 100.0);
               int minutes = (int) (item / 100.0);
               int mins = minutes % 100;
               int houres = minutes / 100;
               message.Time = new IXMETRA.TimeOfDay(houres, mins, seconds);
               // Keeps the input's decimal places so the time is written back at the same
               // precision.
               message.TimeDP = telegram[0].DP;
            }

            // Each remaining item is optional and read only if it parses: quality at 5, satellites
            // at 6, DOP at 7, age at 12 and reference ID at 13.
            if (telegram.OKForInteger(5))
            {
              message.Quality = telegram.GetInteger(5);
            }

            if (telegram.OKForInteger(6))
            {
               message.NmrSV = telegram.GetInteger(6);
            }

            if (telegram.OKForNumber(7))
            {
               message.DOP = telegram.GetNumber(7);
            }

            if (telegram.OKForNumber(12))
            {
               message.Age = telegram.GetNumber(12);
            }

            if (telegram.OKForInteger(13))
            {
               message.RefID = telegram.GetInteger(13);
            }

            // Returned even when no field parsed, in which case only the talker is set.
            return message;
         }
      }
   }
}
