/*
 * Models the NMEA GST sentence of pseudorange error statistics: a time of day, an RMS value, an
 * error ellipse given by semi-major axis, semi-minor axis and orientation, and standard deviations
 * of latitude, longitude and height. Each value setter also sets a bit in the available mask.
 * CreateTelegram walks the fields in a fixed order, writing a formatted number for each set bit
 * and an empty item otherwise. The nested Builder reverses this, turning an eight-item Telegram
 * into a message and setting only the fields that were present, while the per-group decimal-place
 * counts keep the precision that was read.
 */
using System;

using IXMETRA;

namespace IXMETRA.IO.NMEA
{
    public class GSTMessage : IMessage
    {
        private string talker;

        /// <summary>
        /// This is a GSTAvailable bitmask. Setters add bits, Reset clears them, and Copy overwrites
        /// the whole mask.
        /// </summary>
        private GSTAvailable available;

        private TimeOfDay  time;
        /// <summary>
        /// The ...DP fields hold output decimal places. ellipseDP is shared by both ellipse axes,
        /// and geogDP by both the latitude and longitude deviations.
        /// </summary>
        private int        timeDP;
        private double     rms;
        private int        rmsDP;
        private double     semiMajor;
        private double     semiMinor;
        private int        ellipseDP;
        private Heading    orientation;
        private int        orientDP;
        private double     sdLatitude;
        private double     sdLongitude;
        private int        geogDP;
        private double     sdHeight;
        private int        heightDP;

        public GSTMessage()
        {
            Reset();
        }

        public GSTMessage(GSTMessage message)
        {
            Copy(message);
        }

        public GSTMessage      Clone()
        {
           return new GSTMessage(this);
        }
     
        /// <summary>
        /// Restores the empty state: no availability bits, zero values, a north heading and two
        /// decimal places for every group.
        /// </summary>
        public void Reset()
        {
            talker = string.Empty;
            available  = GSTAvailable.None;
            time = new TimeOfDay();
            timeDP = 2;
            rms = 0.0;
            rmsDP = 2;
            semiMajor = 0.0;
            semiMinor = 0.0;
            ellipseDP = 2;
            orientation = Heading.North;
            orientDP = 2;
            sdLatitude = 0.0;
            sdLongitude = 0.0;
            geogDP = 2;
            sdHeight = 0.0;
            heightDP = 2;
        }

        /// <summary>
        /// Copies every field, including the availability mask and the decimal places, so the copy
        /// writes the same telegram as the source.
        /// </summary>
        public void Copy(GSTMessage gst)
        {
            this.talker      = gst.talker;
            this.available   = gst.available;
            this.time        = gst.time;
            this.timeDP      = gst.timeDP;
            this.rms         = gst.rms;
            this.rmsDP       = gst.rmsDP;
            this.semiMajor   = gst.semiMajor;
            this.semiMinor   = gst.semiMinor;
            this.ellipseDP   = gst.ellipseDP;
            this.orientation = gst.orientation;;
            this.orientDP    = gst.orientDP;
            this.sdLatitude  = gst.sdLatitude;
            this.sdLongitude = gst.sdLongitude;
            this.geogDP      = gst.geogDP;
            this.sdHeight    = gst.sdHeight;
            this.heightDP    = gst.heightDP;
        }

        /// <summary>
        /// Compares only the talker and the stored values; availability bits and decimal places are
        /// ignored. So an unset RMS (0.0 after Reset) equals one explicitly set to 0.0, and 1.5
        /// kept with 1 or with 3 decimals compares equal.
        /// </summary>
        public bool IsTheSameAs(GSTMessage gst)
        {
            if (Utility.Compare(talker,gst.talker) != 0)
            {
               return false;
            }

            if (time != gst.time)
            {
               return false;
            }

            if (rms != gst.rms)
            {
               return false;
            }

            if (semiMajor != gst.semiMajor)
            {
               return false;
            }

            if (semiMinor != gst.semiMinor)
            {
               return false;
            }

            if (orientation != gst.orientation)
            {
               return false;
            }

            if (sdLatitude != gst.sdLatitude)
            {
               return false;
            }

            if (sdLongitude != gst.sdLongitude)
            {
               return false;
            }

            if (sdHeight != gst.sdHeight)
            {
               return false;
            }

            return true;
        }

        public virtual string         Talker
        {
           get
           {
               return talker;
           }

           set
           {
               talker = value;
           }
        }        

        public virtual string         Type
        {
           get
           {
               return Name;
           }
        }

        /// <summary>
        /// Emits exactly eight items in the order Builder.Construct reads them: time, RMS,
        /// semi-major, semi-minor, orientation, latitude SD, longitude SD and height SD. A missing
        /// value becomes an empty item so that later positions never shift.
        /// </summary>
        public virtual Telegram       CreateTelegram()
        {
            Telegram gst = new Telegram(Type,Talker,string.Empty);

            if ((available & GSTAvailable.Time) == GSTAvailable.Time)
            {
               TimeOfDay t = time;
               // Rounding happens before GetHMS so that the hour, minute and second parts all come
               // from the same rounded time.
               t.Round(timeDP);

               TimeOfDay.HMS hms = t.GetHMS();

               // Hours and minutes are zero-padded to two digits each and followed by the seconds
               // format. InvariantCulture keeps the decimal separator a point whatever the
               // machine's culture.
               string sTime = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00}{1:00}" +
                                            Utility.CreateFormatString(2,2,timeDP,true),
                                            hms.Hour,hms.Minute,hms.Second);
               gst.AddItem(sTime);
            }
            else
            {
               gst.AddEmptyItem();
            }

            if ((available & GSTAvailable.RMS) == GSTAvailable.RMS)
            {
               gst.AddItem(Utility.CreateFormatString(0,rmsDP), rms);
            }
            else
            {
               gst.AddEmptyItem();
            }

            if ((available & GSTAvailable.SemiMajor) == GSTAvailable.SemiMajor)
            {
               gst.AddItem(Utility.CreateFormatString(0,ellipseDP), semiMajor); 
            }
            else
            {
               gst.AddEmptyItem();
            }

            if ((available & GSTAvailable.SemiMinor) == GSTAvailable.SemiMinor)
            {
               gst.AddItem(Utility.CreateFormatString(0,ellipseDP), semiMinor); 
            }
            else
            {
               gst.AddEmptyItem();
            }

            if ((available & GSTAvailable.Orientation) == GSTAvailable.Orientation)
            {
               // The heading is written through its Value property with orientDP decimals.
               gst.AddItem(Utility.CreateFormatString(0,orientDP), orientation.Value); 
            }
            else
            {
               gst.AddEmptyItem();
            }

            if ((available & GSTAvailable.SDLatitude) == GSTAvailable.SDLatitude)
            {
               gst.AddItem(Utility.CreateFormatString(0,geogDP), sdLatitude); 
            }
            else
            {
               gst.AddEmptyItem();
            }

            if ((available & GSTAvailable.SDLongitude) == GSTAvailable.SDLongitude)
            {
               gst.AddItem(Utility.CreateFormatString(0,geogDP), sdLongitude); 
            }
            else
            {
               gst.AddEmptyItem();
            }

            if ((available & GSTAvailable.SDHeight) == GSTAvailable.SDHeight)
            {
               gst.AddItem(Utility.CreateFormatString(0,heightDP), sdHeight); 
            }
            else
            {
               gst.AddEmptyItem();
            }

            return gst;
        }

        /// <summary>
        /// Read-only, so bits can be added only through the value setters.
        /// </summary>
        public GSTAvailable Available
        {
           get
           {
               return available;
           }
        }

        public TimeOfDay     Time
        {
           get
           {
               return time;
           }

           set
           {
               time = value;
               available |= GSTAvailable.Time;
           }
        }

        /// <summary>
        /// DP setters change output precision only and never mark a value as available.
        /// </summary>
        public int           TimeDP
        {
           get
           {
               return timeDP;
           }

           set
           {
               timeDP = value;
           }
        }

        public double        RMS
        {
           get
           {
               return rms;
           }

           set
           {
               rms = value;
               available |= GSTAvailable.RMS;
           }
        }

        public int           RMSDP
        {
           get
           {
               return rmsDP;
           }

           set
           {
               rmsDP = value;
           }
        }
        
        public double        SemiMajor
        {
           get
           {
               return semiMajor;
           }

           set
           {
               semiMajor = value;
               available |= GSTAvailable.SemiMajor;
           }
        }

        public double        SemiMinor
        {
           get
           {
               return semiMinor;
           }

           set
           {
               semiMinor = value;
               available |= GSTAvailable.SemiMinor;
           }
        }

        public Heading       Orientation
        {
           get
           {
               return orientation;
           }
    
           set
           {
               orientation = value;
               available |= GSTAvailable.Orientation;
           }
        }

        public int           EllipseDP
        {
           get
           {
               return ellipseDP;
           }

           set
           {
               ellipseDP = value;
           }
        }


        public int           OrientDP
        {
           get
           {
               return orientDP;
           }

           set
           {
               orientDP = value;
           }
        }

        public double        LatitudeSD
        {
           get
           {
               return sdLatitude;
           }

           set
           {
               sdLatitude = value;
               available |= GSTAvailable.SDLatitude;
           }
        }

        public double        LongitudeSD
        {
           get
           {
               return sdLongitude;
           }

           set
           {
               sdLongitude = value;
               available |= GSTAvailable.SDLongitude;
           }
        }

        public double        HeightSD
        {
           get
           {
               return sdHeight;
           }

           set
           {
               sdHeight = value;
               available |= GSTAvailable.SDHeight;
           }
        }

        public int           GeogDP
        {
           get
           {
               return geogDP;
           }

           set
           {
               geogDP = value;
           }
        }

        public int           HeightDP
        {
           get
           {
               return heightDP;
           }

           set
           {
               heightDP = value;
           }
        }

        #region static members

        /// <summary>
        /// This name serves both as Type and as the key that Builder.Accepts matches.
        /// </summary>
        public static string    Name = "GST";

        #endregion
        
        #region Return message builder

        public class Builder : IMessageBuilder
        {
           public Builder()
           {
           }

           public IMessage  Reset()
           {
               return null;
           }
        
           public virtual bool     Accepts(string type)
           {
               // The match ignores case, so both "gst" and "GST" are accepted.
               return string.Compare(type,GSTMessage.Name,true) == 0;
           }

           public virtual IMessage Construct(Telegram telegram)
           {
               // Exactly eight items are required, and any other count returns null without
               // partial parsing.
               if (telegram.NmrItem != 8)
               {
                  return null;
               }

               GSTMessage gst = new GSTMessage();

               gst.Talker = telegram.Talker;

               // The time item must hold a number. Unlike the later items, an empty time also
               // rejects the telegram.
               if (!telegram.OKForNumber(0))
               {
                  return null;
               }

               gst.TimeDP = telegram[0].DP;

               double d = telegram[0].Number;

               // Splits hhmmss.ss arithmetically. For example, 123456.78 gives hour 12, remainder
               // 3456.78, minute 34 and seconds 56.78, subject to floating-point rounding.
               int hour = (int) (d / 10000.0);
               d -= hour * 10000;
               int min  = (int) (d / 100.0);
               double sec = d - min * 100;

               gst.Time = new TimeOfDay(hour,min,sec);

               // Each remaining item follows one rule: a number sets the value through its
               // property, which also sets its availability bit; an empty item leaves it unset;
               // anything else rejects the whole telegram.
               int i = 1;

               // RMS
               if (telegram.OKForNumber(i))
               {
                  gst.RMS = telegram[i].Number; 
                  // The nested class may write private fields directly, and DP assignments like
                  // this one do not touch availability.
                  gst.rmsDP = telegram[i].DP;
               }
               else if (!telegram.IsEmpty(i))
               {
                  return null;
               }

               i++;
               // ellipseDP starts at 0 and takes the larger DP of the two axes, so 1.5 and 0.25
               // give 2 and both axes are written with enough decimals. If both items are empty it
               // stays 0 rather than Reset's 2.
               gst.ellipseDP = 0;

               // Semi-major
               if (telegram.OKForNumber(i))
               {
                  gst.SemiMajor = telegram[i].Number;
                  if (telegram[i].DP > gst.ellipseDP)
                  {
                     gst.ellipseDP = telegram[i].DP;
                  }
               }
               else if (!telegram.IsEmpty(i))
               {
                  return null;
               }

               i++;

               // Semi-minor
               if (telegram.OKForNumber(i))
               {
                  gst.SemiMinor = telegram[i].Number;
                  if (telegram[i].DP > gst.ellipseDP)
                  {
                     gst.ellipseDP = telegram[i].DP;
                  }
               }
               else if (!telegram.IsEmpty(i))
               {
                  return null;
               }

               i++;

               // Orientation
               if (telegram.OKForNumber(i))
               {
                  // The raw number is wrapped in a Heading before being stored as the orientation.
                  gst.Orientation = new Heading(telegram[i].Number);
                  gst.orientDP = telegram[i].DP;
               }
               else if (!telegram.IsEmpty(i))
               {
                  return null;
               }

               i++;
               // geogDP is shared in the same way by the latitude and longitude deviations,
               // starting from 0.
               gst.geogDP = 0;

               // Latitude SD
               if (telegram.OKForNumber(i))
               {
                  gst.LatitudeSD = telegram[i].Number;
                  if (telegram[i].DP > gst.geogDP)
                  {
                     gst.geogDP = telegram[i].DP;
                  }
               }
               else if (!telegram.IsEmpty(i))
               {
                  return null;
               }

               i++;

               // Longitude SD
               if (telegram.OKForNumber(i))
               {
                  gst.LongitudeSD = telegram[i].Number;
                  if (telegram[i].DP > gst.geogDP)
                  {
                     gst.geogDP = telegram[i].DP;
                  }
               }
               else if (!telegram.IsEmpty(i))
               {
                  return null;
               }

               i++;

               // Height SD
               if (telegram.OKForNumber(i))
               {
                  gst.HeightSD = telegram[i].Number;
                  // Height SD keeps its own DP, shared with no other field.
                  gst.heightDP = telegram[i].DP;
               }
               else if (!telegram.IsEmpty(i))
               {
                  return null;
               }
               
               // Reaching this point means every one of the eight items was either numeric or
               // empty.
               return gst;
           }
        }

        #endregion

    }
}
