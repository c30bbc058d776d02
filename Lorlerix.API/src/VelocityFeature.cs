/*
 * Carries a Velocity as a position feature with its own type identifier and a compact binary form.
 * SetVelocity, the Velocity setter, Copy and SetToDefault change the contained Velocity in place
 * and then call OnValueChanged. ReadFrom changes it in place without that call. The wire layout is
 * a boolean validity flag followed, only when valid, by speed and course as two 4-byte floats.
 */
using System;
using System.IO;
using IXMETRA;

namespace Lorlerix.API
{
	public class VelocityFeature : PositionFeature<Velocity>
    {
		public const int VelocityID = 0x67;

		public override int TypeID
		{
			get 
			{
				return VelocityID;
			}
		}

		public override string Description 
		{
			get 
			{
				return "Velocity";
			}
		}

		public VelocityFeature()
            : base(new Velocity())
        {
        }

        public VelocityFeature(IVelocity vel)
            : base(new Velocity())
        {
            SetVelocity(vel);
        }

        public void SetVelocity(IVelocity velocity)
        {
            Value.Copy(velocity);
            OnValueChanged();
        }

        public IVelocity Velocity
        {
            get 
            {
                return Value;
            }
            set
            {
                SetVelocity(value);
            }
        }

        public override IPositionFeature CreateDefault()
        {
            return new VelocityFeature();
        }

        public override IPositionFeature Clone()
        {
            return new VelocityFeature(Velocity);
        }

        public override void Copy(IPositionFeature toCopy)
        {
            VelocityFeature vel = (VelocityFeature)toCopy;
            // The argument must be a VelocityFeature; any other IPositionFeature makes the cast
            // throw InvalidCastException.
            SetVelocity(vel.Velocity);
        }

        public override void SetToDefault()
        {
            Velocity.SetToDefault();
            OnValueChanged();
        }

        public override int BytesRequired
        {
           get
           {
               int length = 1;

               if (Velocity.IsValid)
               {
                   // Two floats of 4 bytes each follow the flag, so a valid velocity needs 9 bytes
                   // and an invalid one needs 1.
                   length += 8;
               }

               return length;
           }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Velocity
                if (!reader.ReadBoolean())
                {
                    Velocity.SetToDefault();
                }
                else
                {
                    // Both floats are read before Copy runs, so a stream that ends mid-record
                    // leaves the previous velocity untouched and returns false.
                    Velocity.Copy(new Velocity(reader.ReadSingle(), new Heading(reader.ReadSingle())));
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public override void WriteTo(BinaryWriter writer)
        {
            // Velocity
            writer.Write(Velocity.IsValid);

            if (Velocity.IsValid)
            {
                // Narrowing to float loses precision. A speed of 0.1 reads back as about
                // 0.100000001 and no longer passes IsTheSameAs against the original double.
                writer.Write((float)Velocity.SpeedOverGround);
                writer.Write((float)Velocity.CourseMadeGood.Value);
            }
        }
	}
}
