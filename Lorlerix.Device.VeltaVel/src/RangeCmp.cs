/*
 * Decodes a compressed range message into per-satellite records and feeds them to GPS and GLONASS
 * measurement sets. SetFrom reads a record count, then each SV reads 24 raw bytes through
 * sRangeRF, which unpacks tracking status, Doppler, slot, lock time and C/No from fixed bit
 * positions. GetMeasSet and GetGlonassMeasSet stamp the set with the stored week and time, then
 * pass each record to a Set overload that picks the frequency from chTrkStat bits.
 */
using System;
using System.Collections.Generic;

using IXMETRA.GNSS;
using IXMETRA.IO;

using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel {
	/// <summary>
	/// Welterex RangeCmp message - observations compressed.
	/// </summary>
	public class RangeCmp : RangeCmpInfo, IWelterexInfo {

		/// <summary>
		/// RangeCmp block.
		/// </summary>
		public struct sRangeRF {

			public byte prnSlot;
			public TypeHolder<double> psr;
			public TypeHolder<double> psrStd;
			public TypeHolder<double> adr;
			public TypeHolder<float> adrStd;
			public TypeHolder<float> dopp;
			public byte cNo;
			public TypeHolder<float> lockTime;
			public uint chTrkStat;

			// Public Methods

			public void Reset() {
				chTrkStat = 0;
				dopp = 0.0f;
				psr = 0.0;
				adr = 0.0;
				psrStd = 0.0;
				adrStd = 0.0f;
				prnSlot = 0;
				lockTime = 0.0f;
				cNo = 0;
			}

			public bool SetFrom(OrderedBinaryReader reader) {

				// Reset runs first, so psr, adr, psrStd and adrStd, which the decoder does not
				// assign, read as zero afterwards.
				Reset();
				byte[] buffer = new byte[NO_OF_RANGE_RECORDS];

				try {
					// All 24 bytes are read before decoding, so a short stream throws here and
					// SetFrom returns false.
					for (int index = 0; index < NO_OF_RANGE_RECORDS; index++)
						buffer[index] = reader.ReadByte();

					decompressRRFBytes(
						buffer, ref chTrkStat, ref dopp, ref psr, ref adr,
						ref psrStd, ref adrStd, ref prnSlot, ref lockTime, ref cNo
					);
				}
				catch (Exception) {
					return false;
				}

				return true;
			}

			public void decompressRRFBytes(
				byte[] local,
				ref uint chTrkStat,
				ref TypeHolder<float> dopp,
				ref TypeHolder<double> psr,
				ref TypeHolder<double> adr,
				ref TypeHolder<double> psrStd,
				ref TypeHolder<float> adrStd,
				ref byte prnSlot,
				ref TypeHolder<float> lockTime,
				ref byte cNo
			) {
				// Bytes 0 to 3 are little endian; the uint cast keeps the same 32 bits even when
				// byte 3 has its top bit set.
				long tmp = (
					(local[3] << 24) | (local[2] << 16) |
					(local[1] << 8) | local[0]
				);
				chTrkStat = (uint)tmp;

				tmp = (
					(local[7] << 24) | (local[6] << 16) |
					(local[5] << 8) | local[4]
				);
				// Keeps a 28-bit two's-complement value with bit 27 as sign: raw 0x0FFFFF00 masks
				// to 268435200, has bit 27 set, minus 0x10000000 gives -256, and /256 yields -1.0.
				tmp = tmp & 268435455;
				if ((tmp & 0x08000000) != 0)
					tmp -= 0x10000000;
				dopp.Value = (Convert.ToSingle(tmp) / 256.0f);

				tmp = local[17];
				prnSlot = (byte)tmp;

				// Bytes 18 to 20 give 24 bits, of which the low 21 are kept in units of 1/32; a
				// raw 64 gives 2.0.
				tmp = (local[20] << 16) | (local[19] << 8) | local[18];
				tmp = tmp & 2097151;
				lockTime.Value = (Convert.ToSingle(tmp) / 32.0f);

				// Byte 20 also feeds lock time; bits 5 to 9 give 0 to 31, offset by 20. Example:
				// 0x0140 is 320, >>5 is 10, so cNo is 30.
				tmp = (local[21] << 8) | local[20];
				tmp = ((tmp & 1023) >> 5);
				cNo = (byte)(tmp + 20);
			}

			public void calculateADR(uint tmp, ref TypeHolder<double> adr, TypeHolder<double> psr) {
				adr = Convert.ToDouble(tmp) / 256.0;
			}
		}

		public class SV {
			/// <summary>
			/// local is a field, not a property, so local.SetFrom changes the stored struct rather
			/// than a copy.
			/// </summary>
			public sRangeRF local;

			public SV() {
			}

			/// <summary>
			/// Returns false when the inner read fails; sRangeRF.SetFrom reports failure by
			/// return value rather than by throwing.
			/// </summary>
			public virtual bool SetFrom(OrderedBinaryReader reader) {
				try {
					if (!local.SetFrom(reader))
						return false;
				}
				catch (Exception) {
					return false;
				}
				return true;
			}

			// Public Methods

			public SignalType FindFreq(GPSFreqy freq) {

				// not error
				if ((local.chTrkStat & 0x00070000) == 0) {

					// Reached only when bits 16 to 18 are clear; bits 21 to 25 carry the signal
					// code, and the freq argument is not consulted.
					switch ((local.chTrkStat & 0x03E00000) >> 21) {
						case 0x00: return SignalType.GPSL1CA; // 0
						case 0x05: return SignalType.GPSL2P;  // 5
						case 0x09: return SignalType.GPSL2P;  // 9
						case 0x0E: return SignalType.GPSL5;   // 14
						case 0x11: return SignalType.GPSL2C;  // 17
						default: return SignalType.UNKNOWN;
					}

				}
				return SignalType.UNKNOWN;
			}

			public SignalType FindFreq(GlonassFrequency freq) {

				if ((local.chTrkStat & 0x00070000) == 1) {

					switch (local.chTrkStat & 0x03E00000) {
						case 0x00-0: return SignalType.GLOL1CA; // 0
						case 0x01-0: return SignalType.GLOL2CA; // 1
						case 0x05-0: return SignalType.GLOL2P;  // 5
						default: return SignalType.UNKNOWN;
					}

				}
				return SignalType.UNKNOWN;
			}

		}

		private const int NO_OF_RANGE_RECORDS = 24;
		/// <summary>
		/// Type.
		/// </summary>
		public static string type = "RangeCmp";
		/// <summary>
		/// Identifier.
		/// </summary>
		public static int Ident = 140;

		private int wnc;
		private TypeHolder<double> tow;
		private uint obs;
		/// <summary>
		/// Rewritten from bit 27 by each Set call, so it reflects only the last record handled.
		/// </summary>
		private bool isL1Primary;

		private List<SV> sv;

		// Public Methods

		public RangeCmp()
			: base(type) {
			sv = new List<SV>();
			Zero();
		}

		public void Zero() {
			sv.Clear();
		}

		public virtual bool SetFrom(Message message) {

			// Zero runs before the checks so a rejected or failed message leaves no records from
			// an earlier call.
			Zero();

			if (message.IsQuery)
				return false;
			if (message.GetType() != "RangeCmp")
				return false;

			bool ok = true;
			try {
				OrderedBinaryReader reader = message.Reader;

				When = message.When;
				wnc = message.wnc;
				tow = (double)message.tow;

				// Any record that fails to read clears the whole list and returns false.
				obs = reader.ReadULong();

				for (uint num = 0; num < obs; num++) {

					SV local = new SV();
					if (local.SetFrom(reader))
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
				PRN prn = new PRN(s.local.prnSlot);
				// Records whose prnSlot does not form a valid PRN are skipped.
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
			// tow is scaled by 0.001; a tow of 345600000 gives 345600.0.
			get { return new GPSTime(wnc, (double)tow * 0.001); }
		}

		private bool Set(GPSMeasSet measSet, SV s) {
			PRN prn = new PRN(s.local.prnSlot);

			// A set bit 27 sends the record to L1 C/A, a clear one to L2; in both cases FindFreq
			// only has to recognise the code.
			if ((s.local.chTrkStat & 0x08000000) == 0x08000000)
				isL1Primary = true;
			else isL1Primary = false;

			if (isL1Primary) {
				SignalType l1 = s.FindFreq(GPSFreqy.CA);

				if (l1 != SignalType.UNKNOWN) {
					GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.CA);

					if (s.local.cNo != 255)
						meas.SetSNR(s.local.cNo);

					if ((float)s.local.lockTime != 255) {
						meas.SetLockTime(s.local.lockTime);
						// A zero lock time is reported as an unknown cycle slip, any other value
						// as known.
						meas.SetCycleSlip((float)s.local.lockTime == 0 ? CycleSlip.UNKNOWN : CycleSlip.KNOWN);
					}
				}
			}
			else {
				SignalType l2 = s.FindFreq(GPSFreqy.L2);

				if (l2 != SignalType.UNKNOWN && !isL1Primary) {
					GPSMeas meas = measSet.AddMeas(prn, GPSFreqy.L2);

					if (s.local.cNo != 255)
						meas.SetSNR(s.local.cNo);

					if ((float)s.local.lockTime != 255) {
						meas.SetLockTime(s.local.lockTime);
						meas.SetCycleSlip((float)s.local.lockTime == 0 ? CycleSlip.UNKNOWN : CycleSlip.KNOWN);
					}
				}
			}

			return true;
		}

		private bool Set(GlonassMeasSet measSet, SV s) {
			// Slots are stored offset by 37, so prnSlot 38 gives slot 1; an invalid slot adds
			// nothing.
			Slot slot = new Slot(s.local.prnSlot - 37);

			if (!slot.IsValid())
				return false;

			if ((s.local.chTrkStat & 0x08000000) == 0x08000000)
				isL1Primary = true;
			else isL1Primary = false;

			SignalType index = (SignalType)((s.local.chTrkStat & 0x03E00000) >> 21);
			// Masks bits 4 to 9 and shifts by 5; only the L1 C/A case passes this channel, the L2
			// cases pass 0.
			int channel = ((int)s.local.chTrkStat & 0x000003F0) >> 5;

			GlonassFrequency freq = null;
			GlonassMeas meas = null;

			// Code 0 maps to L1 C/A, codes 1 and 5 to L2; any other code returns false without
			// touching the set.
			switch ((uint)index) {
				case 0x00:
					freq = GlonassFrequency.CA;
					meas = measSet.AddFreq(slot, freq, channel);
					break;

				case 0x01:
					freq = GlonassFrequency.L2;
					meas = measSet.AddFreq(slot, freq, 0);
					break;

				case 0x05:
					freq = GlonassFrequency.L2;
					meas = measSet.AddFreq(slot, freq, 0);
					break;

				default:
					return false;
			}

			if (meas != null && s.local.cNo != 255)
				meas.SetSNR(s.local.cNo);

			if(meas != null)
				measSet.AddMeas(meas);

			// All Glonass L1, L2 should have the same lock time, dont add to meas
			return true;
		}
	}
}
