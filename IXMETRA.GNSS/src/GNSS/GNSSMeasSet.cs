/*
 * Bundles one measurement set per satellite system (GPS, Glonass, Galileo, Beidou and QZSS) and
 * passes each operation to all five in that fixed order. The five sets are created once in Init
 * and kept for the object's whole life; Copy, Reset and the Clear methods change them in place.
 * The binary form is the five sets written back to back, so WriteTo, ReadFrom and BytesRequired
 * must list them in the same order. Through the IConstellation interface it exposes each system's
 * satellite info set and reports no other systems.
 */
using System;
using System.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// GNSSMeasSet contains a set of satellite measurements for
	/// observation data.
	/// </summary>
	public class GNSSMeasSet : IGNSSMeasSet
	{
		private GPSMeasSet gps;
		private GlonassMeasSet glonass;
		private GalileoMeasSet galileo;
		private BeidouMeasSet beidou;
		private QZSSMeasSet qzss;

		public GNSSMeasSet()
		{
			Init();
		}

		public GNSSMeasSet(IGNSSMeasSet measSet)
		{
			this.Init();
			this.Copy(measSet);
		}


		private void Init()
		{
			gps = new GPSMeasSet();
			glonass = new GlonassMeasSet();
			galileo = new GalileoMeasSet();
			beidou = new BeidouMeasSet();
			qzss = new QZSSMeasSet();
		}

		public void Reset()
		{
			gps.Reset();
			glonass.Reset();
			galileo.Reset();
			beidou.Reset();
			qzss.Reset();
		}

		public IGPSMeasSet GPS
		{
			get { return gps; }
		}

		public IGlonassMeasSet Glonass
		{
			get { return glonass; }
		}

		public IGalileoMeasSet Galileo
		{
			get { return galileo; }
		}

		public IBeidouMeasSet Beidou
		{
			get { return beidou; }
		}

		public IQZSSMeasSet QZSS
		{
			get { return qzss; }
		}

		public void Copy(IGNSSMeasSet meas)
		{
			// Only parts that are the concrete set classes are copied; any other implementation,
			// or null, leaves this object's matching part as it was rather than clearing it.
			GPSMeasSet meas_gps = meas.GPS as GPSMeasSet;
			GlonassMeasSet meas_glonass = meas.Glonass as GlonassMeasSet;
			GalileoMeasSet meas_galileo = meas.Galileo as GalileoMeasSet;
			BeidouMeasSet meas_beidou = meas.Beidou as BeidouMeasSet;
			QZSSMeasSet meas_qzss = meas.QZSS as QZSSMeasSet;

			if (meas_gps != null)
				this.gps.Copy(meas_gps);
			if (meas_glonass != null)
				this.glonass.Copy(meas_glonass);
			if (meas_galileo != null)
				this.galileo.Copy(meas_galileo);
			if (meas_beidou != null)
				this.beidou.Copy(meas_beidou);
			if (meas_qzss != null)
				this.qzss.Copy(meas_qzss);
		}

		void IRegularClass<IConstellation>.Copy(IConstellation toCopy)
		{
			// Input that is not a measurement set is ignored without error.
			IGNSSMeasSet _meas = toCopy as IGNSSMeasSet;
			if (_meas != null)
				this.Copy(_meas);
		}

		/// <summary>
		/// Makes a copy of this measurement set
		/// </summary>
		/// <returns>a new, independent MeasSet</returns>
		public IGNSSMeasSet Clone()
		{
			return new GNSSMeasSet(this);
		}

		IConstellation IRegularClass<IConstellation>.Clone()
		{
			return new GNSSMeasSet(this);
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public void SetToDefault()
		{
			this.Reset();
		}

		public IGNSSMeasSet CreateDefault()
		{
			return new GNSSMeasSet();
		}

		IConstellation IRegularClass<IConstellation>.CreateDefault()
		{
			return new GNSSMeasSet();
		}

		public int BytesRequired
		{
			get
			{
				return gps.BytesRequired
					+ glonass.BytesRequired
					+ galileo.BytesRequired
					+ beidou.BytesRequired
					+ qzss.BytesRequired;
			}
		}

		public void WriteTo(BinaryWriter writer)
		{
			gps.WriteTo(writer);
			glonass.WriteTo(writer);
			galileo.WriteTo(writer);
			beidou.WriteTo(writer);
			qzss.WriteTo(writer);
		}

		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				GNSSMeasSet tmp = new GNSSMeasSet();
				// Reads into a fresh set so that a failed read leaves this one unchanged; the ||
				// chain stops at the first system that fails, and the systems after it are not
				// read.
				if (!tmp.gps.ReadFrom(reader)
					|| !tmp.glonass.ReadFrom(reader)
					|| !tmp.galileo.ReadFrom(reader)
					|| !tmp.beidou.ReadFrom(reader)
					|| !tmp.qzss.ReadFrom(reader))
					return false;

				this.Copy(tmp);
				return true;
			}
			catch (Exception)
			{
				// An exception from the reader, such as running out of data, is reported as false
				// like any other read failure.
				return false;
			}
		}

		public bool Decode(IO.Bytes bytes)
		{
			Stream stream = new IO.BytesReader(bytes);
			IO.OrderedBinaryReader reader = new IO.OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public IO.Bytes Encode()
		{
			IO.Bytes bytes = new IO.Bytes();
			bytes.Capacity = this.BytesRequired;
			Stream stream = new IO.BytesWriter(bytes);
			IO.OrderedBinaryWriter writer = new IO.OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		IGPSSVInfoSet IConstellation.GPS
		{
			get { return this.gps.SV; }
		}
		IGlonassSVInfoSet IConstellation.Glonass
		{
			get { return this.glonass.SV; }
		}
		IGalileoSVInfoSet IConstellation.Galileo
		{
			get { return this.galileo.SV; }
		}
		IBeidouSVInfoSet IConstellation.Beidou
		{
			get { return this.beidou.SV; }
		}
		IQZSSSVInfoSet IConstellation.QZSS
		{
			get { return this.qzss.SV; }
		}
		SVInfoSet<int> IConstellation.Other
		{
			// This set holds no systems beyond the five, so there is no Other collection.
			get { return null; }
		}

		/// <summary>
		/// Each Clear method resets one system only.
		/// </summary>
		public void ClearGPS()
		{
			this.gps.Reset();
		}
		public void ClearGlonass()
		{
			this.glonass.Reset();
		}
		public void ClearGalileo()
		{
			this.galileo.Reset();
		}
		public void ClearBeidou()
		{
			this.beidou.Reset();
		}
		public void ClearQZSS()
		{
			this.qzss.Reset();
		}

		/// <summary>
		/// Each Update overload passes the incoming set to the matching system's UpdateMeasSet and
		/// leaves the other four systems untouched.
		/// </summary>
		public void Update(IGPSMeasSet meas)
		{
			gps.UpdateMeasSet(meas);
		}
		public void Update(IGlonassMeasSet meas)
		{
			glonass.UpdateMeasSet(meas);
		}
		public void Update(IGalileoMeasSet meas)
		{
			galileo.UpdateMeasSet(meas);
		}
		public void Update(IBeidouMeasSet meas)
		{
			beidou.UpdateMeasSet(meas);
		}
		public void Update(IQZSSMeasSet meas)
		{
			qzss.UpdateMeasSet(meas);
		}
	}
}
