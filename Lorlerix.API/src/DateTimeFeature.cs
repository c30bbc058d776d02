using System;

namespace Lorlerix.API
{
    /// <summary>
    /// Represents a DateTime feature for a position
    /// </summary>
    public class DateTimeFeature :  NamedPositionFeature<DateTime>
    {
       #region Constructor

        /// <summary>
        /// Constructs a DateTimeFeature with the id and description
        /// </summary>
        /// <param name="ident">The Id of the DateTimeFeature</param>
        /// <param name="desc">The Description of the Feature</param>
        public DateTimeFeature(int ident, string desc) : base(ident,desc,DateTime.MinValue)
        {
        }

        /// <summary>
        /// Constructs a DateTimeFeature with the id, description and time
        /// </summary>
        /// <param name="ident">The Id of the DateTimeFeature</param>
        /// <param name="desc">The Description of the Feature</param>
        /// <param name="time">The time</param>
        public DateTimeFeature(int ident, string desc, DateTime time) : base(ident,desc,time)
        {
        }
        #endregion

        #region IDateTimeFeature Members

        /// <summary>
        /// Sets the DateTime value
        /// </summary>
        /// <param name="time">The new value of the feature</param>
        public void SetTime(DateTime time)
        {
            // Setting the same time again returns early, so an unchanged value is never
            // reassigned.
            if (time.Equals(this.Value)) return;

            this.Value = time;
        }

        /// <summary>
        /// Reads and writes go through SetTime, so the equality check also applies to property
        /// assignments.
        /// </summary>
        public DateTime Time
        {
       	    get { return this.Value; }
       	    set { this.SetTime(value); }
        }
        #endregion

        #region IPositionFeature Members

        public override IPositionFeature CreateDefault()
        {
            return new DateTimeFeature(this.TypeID, this.Description);
        }

        public override IPositionFeature Clone()
        {
            return new DateTimeFeature(this.TypeID, this.Description, this.Time);
        }

        /// <summary>
        /// A feature of a different class makes the cast throw InvalidCastException, which the
        /// catch for the feature's own exception type does not handle.
        /// </summary>
        public override void Copy(IPositionFeature toCopy)
        {
            try
            {
                DateTimeFeature obj;
                obj = (DateTimeFeature)toCopy;
                this.SetTime(obj.Time);
            }
            catch(PositionFeature<DateTime>.Exception)
            {}
        }

        public override void SetToDefault()
        {
            // DateTime.MinValue is the default that the two-argument constructor also uses.
            this.SetTime(DateTime.MinValue);
        }

        public override int BytesRequired
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// The eight bytes are a UTC file time, the same encoding WriteTo produces.
        /// </summary>
        public override bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                long fileTime = reader.ReadInt64();
                // FromFileTimeUtc throws for a negative value, and that exception is not the one
                // caught below.
                DateTime time = DateTime.FromFileTimeUtc(fileTime);
                this.Value = time;
                return true;
            }
            catch(PositionFeature<DateTime>.Exception)
            {
                return false;
            }

         }

        /// <summary>
        /// Always writes exactly eight bytes, which matches BytesRequired.
        /// </summary>
        public override void WriteTo(System.IO.BinaryWriter writer)
        {
            long fileTime = 0;
            try
            {
                // ToFileTimeUtc throws for times before 1601; a value such as DateTime.MinValue
                // therefore raises an ArgumentOutOfRangeException, which is caught below.
                fileTime = this.Value.ToFileTimeUtc();
            }
            catch (PositionFeature<DateTime>.Exception){}
            catch (ArgumentOutOfRangeException){}
            // The zero start value is written only if the conversion threw one of the caught
            // exception types.
            writer.Write(fileTime);
        }
        #endregion


    }
}
