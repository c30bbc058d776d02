using System;
using System.Collections.Generic;

using IXMETRA.GNSS;
using IXMETRA.IO;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel {
	/// <summary>
	/// Welterex RangeCmp2 message - observations compressed.
	/// </summary>
	public class RangeCmp2 : RangeCmp2Info, IWelterexInfo {

		/// <summary>
		/// One decoded signal of a satellite block; difference fields are relative to the
		/// satellite's base values.
		/// </summary>
		public struct sRangeRFSignal {
			public sbyte signalType;
			public bool phaseLock;
			public bool parityKnown;
			public bool codeLock;
			public TypeHolder<int> lockTime; // ms unsigned int
			public sbyte correlatorType;
			public bool primarySignal;
			public bool carrierPhaseHalfCycleAmbiguity;
			public sbyte signalStrength; // 1 dB units
			public sbyte sdPseudoRange; // pseudorange std-dev
			public sbyte sdCarrierPhase; // carrier-phase std-dev
			public TypeHolder<short> diffPseudoRange; // 2^-7 m
			public TypeHolder<int> diffPhaseRange; // 2^-11 m
			public TypeHolder<int> diffScaledDoppler; // 2^-8 Hz scaled to L1
			public double pseudoRange;
			public double carrierPhase;
			public double doppler;

			// Public Methods

			public void Reset() {
				signalType = 0;
				phaseLock = false;
				parityKnown = false;
				codeLock = false;
				lockTime = 0;
				correlatorType = 0;
				primarySignal = false;
				carrierPhaseHalfCycleAmbiguity = false;
				signalStrength = 0;
				sdPseudoRange = 0;
				sdCarrierPhase = 0;
				diffPseudoRange = 0;
				diffPhaseRange = 0;
				diffScaledDoppler = 0;
				pseudoRange = 0.0;
				carrierPhase = 0.0;
				doppler = 0.0;
			}
		}

		/// <summary>
		/// RangeCmp2 block.
		/// </summary>
		public struct sRangeRFSatellite {

			public sbyte svChannelNumber;
			/// <summary>
			/// SVID meaning depends on constellationID, as listed.
			/// </summary>
			public sbyte SVID; // prn-1 GPS, slot+37 Glonass, slot - SBAS, slot-133 Galileo
			public sbyte frequencyNumber; // GLO+7
			public sbyte constellationID;
			public TypeHolder<int> basePseudoRange; // 1 m unsigned umask 29 bits
			public TypeHolder<int> baseDoppler; // 1 Hz scaled to L1 umask 21 bits
			public List<sRangeRFSignal> signals;

			// Public Methods

			public void Reset() {
				svChannelNumber = 0;
				SVID = 0;
				frequencyNumber = 0;
				constellationID = 0;
				basePseudoRange = 0;
				baseDoppler = 0;
				signals = new List<sRangeRFSignal>();
			}
		}

		/// <summary>
		/// Reads little-endian bit fields: each field starts at the lowest unread bit of the
		/// current byte and continues into higher bytes.
		/// </summary>
		public class BitReader {
			private List<byte> list;
			private int pos;
			/// <summary>
			/// Number of bits already taken from the byte at pos.
			/// </summary>
			private ushort bitsIn;

			public BitReader(byte[] bytes) {
				list = new List<byte>(bytes);
				pos = 0;
			}

			public TypeHolder<int> getBits(ushort bits) {
				TypeHolder<int> ret = 0;

				int sofar = 0;

				// A partially consumed byte contributes its remaining high bits first, as the low
				// bits of the result.
				if (bitsIn > 0) {
					ret |= list[pos] >> bitsIn;
					if (bitsIn + bits >= 8) {
						ret &= getU1Mask((ushort)(8 - bitsIn));
						++pos;
						sofar += 8 - bitsIn;
						bitsIn = 0;
					}
					else {
						ret &= getU1Mask(bits);
						sofar = bits;
						bitsIn += bits;
					}
				}

				while (bits - sofar >= 8) {
					ret |= (list[pos] << sofar);
					++pos;
					sofar += 8;
				}

				if (bits - sofar != 0) {
					ret |= (list[pos] << sofar);
					// The mask trims the bits of the last byte that belong to the next field;
					// bitsIn records how many of that byte are used.
					ret &= getI4Mask(bits);
					bitsIn = (ushort)(bits - sofar);
				}

				return ret;
			}

			/// <summary>
			/// Advances without reading; bytes crossed are not checked against the buffer length.
			/// </summary>
			public void skipBits(ushort bits) {
				bitsIn += bits;
				while (bitsIn >= 8) {
					++pos;
					bitsIn -= 8;
				}
			}

			/// <summary>
			/// True only when reading ends exactly on a byte boundary at the buffer end; a trailing
			/// partial byte keeps the outer loop going until an index error.
			/// </summary>
			public bool end() {
				return pos == list.Count;
			}

			private byte getU1Mask(ushort size) {
				byte ret = 0;
				for (uint i = 0; i < size; i++) {
					ret <<= 1;
					ret |= 1;
				}
				return ret;
			}

			private TypeHolder<int> getI4Mask(ushort size) {
				TypeHolder<int> ret = 0;
				for (ushort i = 0; i < size; i++) {
					ret <<= 1;
					ret |= 1;
				}
				return ret;
			}
		}

		public class SV {

			public sRangeRFSatellite local;

			public SV() {
			}

			public virtual bool SetFrom(sRangeRFSatellite sat) {
				try {
					local = sat;
				}
				catch (Exception) {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Type.
		/// </summary>
		public static string type = "RangeCmp2";
		/// <summary>
		/// Identifier.
		/// </summary>
		public static int Ident = 1273;

		private int wnc;
		private TypeHolder<double> tow;
		private uint obs;
		private bool isL1Primary;
		private bool isValid;

		private List<SV> sv;

		// Public Methods

		public RangeCmp2()
			: base(type) {
			sv = new List<SV>();
			Zero();
		}

		public void Zero() {
			isValid = false;
			sv.Clear();
		}

		public virtual bool SetFrom(Message message) {
			Zero();

			if (message.IsQuery)
				return false;
			if (message.GetType() != "RangeCmp2")
				return false;

			bool ok = true;
			try {
				OrderedBinaryReader reader = message.Reader;

				When = message.When;
				wnc = message.wnc;
				tow = (double)message.tow;

				// Here the first field is the byte length of the compressed data, not a record
				// count.
				obs = reader.ReadULong();
				List<sRangeRFSatellite> records = new List<sRangeRFSatellite>();

				BitReader bitReader = new BitReader(reader.ReadBytes((int)obs));

				// Blocks are decoded until the buffer is used up; an overrun throws, and the catch
				// below clears everything decoded so far.
				while (!bitReader.end()) {
					sRangeRFSatellite s = new sRangeRFSatellite();
					s.Reset();

					s.svChannelNumber = (sbyte)bitReader.getBits(8);
					s.SVID = (sbyte)bitReader.getBits(8);
					// The 4-bit field stores frequency number + 7, so a raw 0 gives -7 and raw 13
					// gives 6.
					s.frequencyNumber = (sbyte)((int)bitReader.getBits(4) - 7); // GLO
					s.constellationID = (sbyte)bitReader.getBits(5);

					bitReader.skipBits(1); // reserved

					s.basePseudoRange = bitReader.getBits(29);
					// Shifting the 29-bit field to the top of the int and back with a logical
					// shift keeps it unsigned: raw 0x1FFFFFFF stays positive.
					s.basePseudoRange = (int)s.basePseudoRange << 3;
					s.basePseudoRange = (int)((uint)(int)s.basePseudoRange >> 3); // zero fill

					s.baseDoppler = bitReader.getBits(21);
					// Sign extension for the 21-bit Doppler, using 32 - 21 = 11.
					s.baseDoppler = (int)s.baseDoppler << 11;
					s.baseDoppler = (int)s.baseDoppler >> 11; // sign extend

					// signals for each satellite
					int signalCount = (int)bitReader.getBits(4);

					for (int i = 0; i < signalCount; ++i) {

						sRangeRFSignal signal = new sRangeRFSignal();
						signal.Reset();

						signal.signalType = (sbyte)bitReader.getBits(5);
						signal.phaseLock = ((int)bitReader.getBits(1) == 1 ? true : false);
						signal.parityKnown = ((int)bitReader.getBits(1) == 1 ? true : false);
						signal.codeLock = ((int)bitReader.getBits(1) == 1 ? true : false);

						signal.lockTime = bitReader.getBits(17);

						signal.correlatorType = (sbyte)bitReader.getBits(4);

						signal.primarySignal = ((int)bitReader.getBits(1) == 1 ? true : false);
						signal.carrierPhaseHalfCycleAmbiguity = ((int)bitReader.getBits(1) == 1 ? true : false);

						bitReader.skipBits(1); // reserved

						// The 5-bit strength field carries an offset of 20, giving 20..51 dB.
						signal.signalStrength = (sbyte)((int)bitReader.getBits(5) + 20);

						signal.sdPseudoRange = (sbyte)bitReader.getBits(4);
						signal.sdCarrierPhase = (sbyte)bitReader.getBits(4);

						// The 14-bit pseudorange difference and 20-bit phase difference are
						// signed and are sign extended.
						signal.diffPseudoRange = (short)(((int)bitReader.getBits(14) << 18) >> 18);
						// umask for diffPseudoRange is 2^-7 m
						signal.diffPhaseRange = ((int)bitReader.getBits(20) << 12) >> 12;
						signal.diffScaledDoppler = bitReader.getBits(17);
						signal.diffScaledDoppler = (int)signal.diffScaledDoppler << 15;
						signal.diffScaledDoppler = (int)signal.diffScaledDoppler >> 15; // sign extend

						// basePseudoRange is in whole metres and the differences are scaled to metres
						// before they are added.
						signal.pseudoRange = (int)s.basePseudoRange + ((short)signal.diffPseudoRange * (1.0 / 128.0));
						signal.carrierPhase = (int)s.basePseudoRange + ((int)signal.diffPhaseRange / 2048.0);
						// The base Doppler in Hz and the scaled difference are summed, then divided
						// by the L1 scale factor before the sign flip.
						signal.doppler = -(((int)s.baseDoppler + (int)signal.diffScaledDoppler * (1.0 / 256.0)) / getL1ScaleFactor(s.constellationID, signal.signalType));

						s.signals.Add(signal);
					}

					records.Add(s);
				}

				foreach (sRangeRFSatellite r in records) {
					SV local = new SV();
					if (local.SetFrom(r))
						sv.Add(local);
					else {
						Zero();
						return false;
					}
				}
			}
			catch (Exception) {
				ok = false;
			}

			if (!ok)
				Zero();

			return ok;
		}

		/// <summary>
		/// GetMeasSet method
		/// </summary>
		public IGPSMeasSet GetMeasSet() {
			GPSMeasSet ret = new GPSMeasSet();

			if (!GetMeasSet(ret))
				return null;

			return ret;
		}

		/// <summary>
		/// GetMeasSet method
		/// </summary>
		public bool GetMeasSet(GPSMeasSet measSet) {
			measSet.SetTime(GPS);
			measSet.ResetSVs();

			int n = sv.Count;
			for (int i = 0; i < n; i++) {
				SV s = sv[i];
				PRN prn = new PRN(s.local.SVID);
				if (prn.IsValid)
					Set(measSet, s);
			}

			return true;
		}

		/// <summary>
		/// GetMeasSet method
		/// </summary>
		public IGlonassMeasSet GetGlonassMeasSet() {
			GlonassMeasSet ret = new GlonassMeasSet();

			if (!GetGlonassMeasSet(ret))
				return null;

			return ret;
		}

		/// <summary>
		/// GetMeasSet method
		/// </summary>
		public bool GetGlonassMeasSet(GlonassMeasSet measSet) {
			measSet.SetTime(GPS);
			measSet.ResetSVs();

			int n = sv.Count;
			for (int i = 0; i < n; i++) {
				SV s = sv[i];
				Set(measSet, s);
			}

			return true;
		}

		/// <summary>
		/// GPS
		/// </summary>
		public GPSTime GPS {
			get { return new GPSTime(wnc, (double)tow * 0.001); }
		}

		// Private Methods

		private bool Set(GPSMeasSet measSet, SV s) {
			// Only constellation 0 goes to the GPS set; other blocks return false and are skipped.
			if (s.local.constellationID != 0)
				return false;

			PRN prn = new PRN(s.local.SVID);

			foreach (var signal in s.local.signals) {
				// Signal type 1 goes to C/A; any other GPS signal type, including unknown ones, is
				// stored as L2.
				if (signal.signalType == 1) {
					isL1Primary = signal.primarySignal;
					GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.CA);
					// signalStrength is an sbyte, so it can never equal 255 and SNR is always set.
					if (signal.signalStrength != 255)
						meas.SetSNR(signal.signalStrength);
					if ((int)signal.lockTime != 255) {
						meas.SetLockTime((int)signal.lockTime);
						meas.SetCycleSlip((int)signal.lockTime == 0 ? CycleSlip.UNKNOWN : CycleSlip.KNOWN);
					}
				}
				else {
					GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.L2);
					if (signal.signalStrength != 255)
						meas.SetSNR(signal.signalStrength);
					if ((int)signal.lockTime != 255) {
						meas.SetLockTime((int)signal.lockTime);
						meas.SetCycleSlip((int)signal.lockTime == 0 ? CycleSlip.UNKNOWN : CycleSlip.KNOWN);
					}
				}
			}
			return true;
		}

		private bool Set(GlonassMeasSet measSet, SV s) {
			if (s.local.constellationID != 1)
				return false;

			// As in RangeCmp, the 37 offset is taken off SVID here.
			Slot slot = new Slot((sbyte)(s.local.SVID - 37));

			if (!slot.IsValid())
				return false;

			foreach (var signal in s.local.signals) {
				if (signal.signalType == 1) {
					isL1Primary = signal.primarySignal;
				}

				int channel = s.local.svChannelNumber;
				GlonassFrequency freq = null;
				GlonassMeas meas = null;

				switch ((uint)signal.signalType) {
					case 0x01:
						freq = GlonassFrequency.CA;
						meas = measSet.AddFreq(slot, freq, channel);
						break;

					case 0x03:
						freq = GlonassFrequency.L2;
						meas = measSet.AddFreq(slot, freq, 0);
						break;

					case 0x04:
						freq = GlonassFrequency.L2;
						meas = measSet.AddFreq(slot, freq, 0);
						break;

					default:
						// An unrecognised signal type stops processing of the rest of this
						// satellite's signals.
						return false;
				}

				if (meas != null && signal.signalStrength != 255)
					meas.SetSNR(signal.signalStrength);

				if (meas != null)
					measSet.AddMeas(meas);

				// All Glonass L1, L2 should have the same lock time, dont add to meas
			}
			return true;
		}

		/// <summary>
		/// Ratio of L1 frequency to the signal's frequency; for example GPS L2P is 1540/1200, about
		/// 1.283. Unlisted pairs fall back to 1.0.
		/// </summary>
		private double getL1ScaleFactor(sbyte constellation, sbyte signal) {
			// source: OEM6 Manual, RANGECMP2 Message

			switch (constellation) {
				// GPS
				case 0:
					switch (signal) {
						case 1: return (154.0 / 154.0);    // L1CA
						case 4:
						case 5: return (1540.0 / 1200.0);  // L2P D, P (120/154)
						case 7: return (1540.0 / 1150.0);  // L2 C/A or L2CM
					}
					break;

				// GLO
				case 1:
					switch (signal) {
						case 1: return (9.0 / 9.0);     // L1CA
						case 3:
						case 4: return (9.0 / 7.0);     // L2P C, (L2CA 7/9)
					}
					break;

				// GAL
				case 2:
					switch (signal) {
						case 1: return (154.0 / 154.0);     // E1BC
						case 2: return (1540.0 / 1150.0);   // E5a
					}
					break;

				// BDS
				case 5:
					switch (signal) {
						case 1: return (154.0 / 154.0);     // L1
						case 2: return (1540.0 / 1150.0);   // L2
						case 3: return (1540.0 / 1180.0);   // L5 I
						case 4: return 4.0;                 // L1C
					}
					break;

				// QZSS
				case 6:
					switch (signal) {
						case 1:
						case 2: return (154.0 / 154.0);    // L1 C/A or L1C D, L1C (D+P)
						case 3:
						case 4: return 1.2932203389830508; // LDC
					}
					break;

				// IRNSS
				case 7:
					switch (signal) {
						case 1: return (154.0 / 154.0);    // L5
						case 3: return (1540.0 / 1200.0);  // L5 SPS
						case 4: return (154.0 / 115.0);    // L5 RS
					}
					break;

				default:
					// error
					break;
			}

			// We should not get to here, but let's put in a safety factor
			return 1.0;
		}
	}
}
