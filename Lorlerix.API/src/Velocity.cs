/*
 * Holds a speed over ground and a course made good together with a validity flag. Reset and
 * SetToDefault give an invalid velocity with zero speed heading North. Set and the two-argument
 * constructor store both values and mark the result valid, even when the speed is zero. Equality
 * through IEquatable delegates to IsTheSameAs, and Invalid exposes one shared default instance.
 */
using System;
using IXMETRA;

namespace Lorlerix.API
{
    public class Velocity : IVelocity
    {
        public Velocity()
        {
            Reset();
        }

        public Velocity(double _speedOverGround, Heading _courseMadeGood)
        {
            Set(_speedOverGround, _courseMadeGood);
        }

        public Velocity(IVelocity vely)
        {
            // Copies the validity flag along with both values; a null argument throws when its
            // properties are read.
            Copy(vely);
        }

        public IVelocity CreateDefault()
        {
            return new Velocity();
        }

        public IVelocity Clone()
        {
            return new Velocity(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        bool IEquatable<IVelocity>.Equals(IVelocity vely)
        {
            return IsTheSameAs(vely);
        }

        public void Copy(IVelocity vely)
        {
            isValid = vely.IsValid;
            speedOverGround = vely.SpeedOverGround;
            courseMadeGood = vely.CourseMadeGood;
        }

        public void SetToDefault()
        {
            Reset();
        }

        public void Reset()
        {
            isValid = false;
            speedOverGround = 0.0;
            courseMadeGood = Heading.North;
        }

        public void Set(double _speedOverGround, Heading _courseMadeGood)
        {
            isValid = true;
            speedOverGround = _speedOverGround;
            courseMadeGood = _courseMadeGood;
        }

        /// <summary>
        /// All three parts must match exactly, doubles included. Velocity(0, Heading.North) differs
        /// from new Velocity() because only the first is valid, and a NaN speed never matches,
        /// since NaN != NaN is true.
        /// </summary>
        public bool IsTheSameAs(IVelocity velocity)
        {
            if (velocity.IsValid != isValid)
                return false;

            if (velocity.SpeedOverGround != speedOverGround)
                return false;

            if (velocity.CourseMadeGood != courseMadeGood)
                return false;

            return true;
        }

        public bool IsValid
        {
            get 
            {
                return isValid;
            }
        }

        public double SpeedOverGround
        {
            get 
            {
                return speedOverGround;
            }
        }

        public Heading CourseMadeGood
        {
            get 
            {
                return courseMadeGood;
            }
        }

        public static IVelocity Invalid
        {
            get 
            {
                return invalid;
            }
        }

        /// <summary>
        /// Created once when the class is initialised, and the same instance is returned by Invalid
        /// to every caller.
        /// </summary>
        private static Velocity invalid = new Velocity();

        private bool isValid;
        private double speedOverGround;
        private Heading courseMadeGood;
    }
}
