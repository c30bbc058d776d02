/*
 * Pairs a measured value with its standard deviation, where any negative deviation is stored as -1
 * to mean unknown. Sums and differences combine both deviations through Number.Pythag, and scaling
 * multiplies the deviation by the factor's magnitude. The value serialises to twelve bytes, an
 * eight-byte double followed by a four-byte float, in ByteOrder.PC order.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
	public struct QValue : IRegularClass<QValue>, ICloneable, IFlattenable
	{
		public QValue(double _value)
		{
			this.value = _value;
			this.sd = -1.0;
		}
		
		public QValue(double _value,double _sd)
		{
			this.value = _value;
			this.sd = _sd < 0.0 ? -1.0 : _sd;
		}
		
		public QValue(QValue q)
		{
			this.value = q.value;
			this.sd = q.sd < 0.0 ? -1.0 : q.sd;
		}
		
		public static QValue CreatePerfect(double value)
		{
			return new QValue(value,0.0);
		}
		
		public static QValue CreateValueOnly(double value)
		{
			return new QValue(value,-1.0);
		}
		
		public static QValue FromSD(double value,double sd)
		{
			return new QValue(value,sd);
		}
		
		/// <summary>
		/// A negative variance gives an unknown deviation.
		/// </summary>
		public static QValue FromVariance(double value,double var)
		{
			return new QValue(value,var >= 0.0 ? Number.Root(var) : -1.0);
		}
		
		public void Copy(QValue q)
		{
			this.value = q.value;
			this.sd = q.sd;
		}
		
		public QValue Clone()
		{
			return new QValue(this);
		}
		
		object ICloneable.Clone()
		{
			return Clone();
		}
		
		public void SetToDefault()
		{
			Reset();
		}
		
		/// <summary>
		/// new QValue() has value 0 and deviation 0, so it counts as valid, unlike Reset and
		/// Default, which use -1.
		/// </summary>
		public QValue CreateDefault()
		{
			return new QValue();
		}
		
		public static QValue Default
		{
			get
			{
				return defValue;
			}
		}
		
		private static QValue defValue = new QValue(0.0);
		
		public int BytesRequired
		{
			get { return 12; }
		}
		
		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream,ByteOrder.PC);
			return ReadFrom(reader);
		}
		
		public IXMETRA.IO.Bytes Encode()
		{
			IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream,ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}
		
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				double _value = reader.ReadDouble();
				// The deviation travels as a float, so it loses precision; -1 survives the round
				// trip.
				float _sd = reader.ReadSingle();
				Set(_value,_sd);
			}
			catch (Exception) {
				// On a short or failed read the struct is left unchanged and false is returned.
				return false;
			}
			
			return true;
		}
		
		public void WriteTo(BinaryWriter writer)
		{
			writer.Write(value);
			writer.Write((float)sd);
		}
		
		public static QValue operator -(QValue value)
		{
			return new QValue(-value.value,value.sd);
		}
		
		public static QValue operator +(QValue one,QValue two)
		{
			return new QValue(one.Value+two.Value,AddSDs(one.SD,two.SD));
		}
		
		public static QValue operator -(QValue one,QValue two)
		{
			return new QValue(one.Value-two.Value,AddSDs(one.SD,two.SD));
		}
		
		/// <summary>
		/// For example, value 2 with deviation 0.5, times -3, gives -6 with deviation 1.5. Negation
		/// keeps the deviation as it is.
		/// </summary>
		public static QValue operator *(QValue q,double factor)
		{
			return new QValue(q.value*factor,q.sd*PosFactor(factor));
		}
		
		public static QValue operator /(QValue q,double factor)
		{
			return new QValue(q.value/factor,q.sd/PosFactor(factor));
		}
		
		public static QValue operator *(double factor,QValue q)
		{
			return new QValue(q.value*factor,q.sd*PosFactor(factor));
		}
		
		private static double PosFactor(double f)
		{
			if (f < 0.0)
				return -f;
			return f;
		}
		
		private static double AddSDs(double sd1,double sd2)
		{
			// An unknown deviation on either side makes the result unknown.
			if (sd1 < 0.0 || sd2 < 0.0)
				return -1.0;
			return Number.Pythag(sd1,sd2);
		}
		
		/// <summary>
		/// Valid means the deviation is known, including a perfect value with deviation 0.
		/// </summary>
		public bool IsValid
		{
			get { return (sd >= 0.0); }
		}
		
		public void Reset()
		{
			value = 0.0;
			sd = -1.0;
		}
		
		private void ResetSD()
		{
			sd = -1.0;
		}
		
		public void Set(double _value,double _sd)
		{
			this.value = _value;
			this.sd = _sd < 0.0 ? -1.0 : _sd;
		}
		
		public void Negate()
		{
			value = -value;
		}
		
		public void Add(QValue q)
		{
			value += q.value;
			sd = AddSDs(sd,q.sd);
		}
		
		public void Times(double factor)
		{
			Set(value*factor,sd*PosFactor(factor));
		}
		
		public double Value
		{
			get { return value; }
		}
		
		public double Variance
		{
			// An unknown deviation stays -1 rather than squaring to 1.
			get { return sd < 0.0 ? -1.0 : sd*sd; }
		}
		
		public double SD
		{
			get { return sd; }
		}
		
		private double value;
		private double sd;
	}
}
