using System;
using System.IO;
using IXMETRA.IO;
using static IXMETRA.Coord.Grid;
using IXMETRA.LinearAlgebra;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// The DOP class implements the functionality provided by the Dilution of Precision calculations.
	/// </summary>
	public class DOP: IRegularClass<DOP>, ICloneable, IFlattenable
	{
		/// <summary>
		/// The DOP source
		/// </summary>
		private DOPSource source;

		/// <summary>
		/// Geometric Dilution of Precision.
		/// </summary> 
		private double	gdop;

		/// <summary>
		/// Position Dilution of Precision.
		/// </summary> 
		private double	pdop;

		/// <summary>
		/// Horizontal Dilution of Precision.
		/// </summary> 
		private double	hdop;

		/// <summary>
		/// East Dilution of Precision.
		/// </summary> 
		private double	edop;

		/// <summary>
		/// North Dilution of Precision.
		/// </summary> 
		private double	ndop;

		/// <summary>
		/// Vertical Dilution of Precision.
		/// </summary> 
		private double	vdop;

		/// <summary>
		/// Time Dilution of Precision.
		/// </summary> 
		private double	tdop;

		/// <summary>
		/// Construct an empty DOP object
		/// </summary>
		public DOP() 
		{
			Reset();
		}

		/// <summary>
		/// Construct a DOP object from constellaion data
		/// </summary>
		/// <param name="constel">The constellation</param>
		/// <param name="incGlonass">Use Glonass constellaion too if enough SVs are available</param>
		public DOP(Constellation constel, bool incGlonass) 
		{
			Set(constel, incGlonass);
		}

		/// <summary>
		/// Construct a DOP object from constellaion data
		/// </summary>
		/// <param name="constel">The constellation</param>
		public DOP(Constellation constel) 
		{
			Set(constel, true);
		}

		/// <summary>
		/// Construct a DOP object from error variance data
		/// </summary>
		/// <param name="eVar">East error variance</param>
		/// <param name="nVar">North error variance</param>
		/// <param name="uVar">Vertical error variance</param>
		/// <param name="tVar">Time error variance</param>
		public DOP(double eVar, double nVar, double uVar, double tVar) 
		{
			Set(eVar, nVar, uVar, tVar);
		}

		/// <summary>
		/// Copy a DOP object from another
		/// </summary>
		/// <param name="dop">The object to copy</param>
		public DOP(DOP dop) 
		{
			Copy(dop);
		}

		#region ICloneable and IRegularClass Members

		/// <summary>
		/// Create a new default DOP
		/// </summary>
		/// <returns>The created object</returns>
		public DOP CreateDefault() 
		{
			return new DOP();
		}

		/// <summary>
		/// Clone a DOP
		/// </summary>
		/// <returns>The cloned object</returns>
		public DOP Clone() 
		{
			return new DOP(this);
		}

		/// <summary>
		/// Set this DOP to the default state
		/// </summary>
		public void SetToDefault()
		{
			Reset();
		}

		/// <summary>
		/// Create a copy from the given information.
		/// </summary>
		/// <param name="dop">The information to use</param>
		public void Copy(DOP dop) 
		{
			source = dop.source;
			gdop = dop.gdop;
			pdop = dop.pdop;
			hdop = dop.hdop;
			edop = dop.edop;
			ndop = dop.ndop;
			vdop = dop.vdop;
			tdop = dop.tdop;
		}

		/// <summary>
		/// Clone this DOP
		/// </summary>
		/// <returns>The new object</returns>
		object ICloneable.Clone() 
		{
			return Clone();
		}

		#endregion

		#region Public members

		/// <summary>
		/// Reset the object to an empty DOP state
		/// </summary>
		public void Reset() 
		{
			source = DOPSource.NotSet;
			gdop = 0.0;
			pdop = 0.0;
			hdop = 0.0;
			edop = 0.0;
			ndop = 0.0;
			vdop = 0.0;
			tdop = 0.0;
		}
		#endregion

		#region IFlattenable Members

		/// <summary>
		/// How many bytes will be required to send this item
		/// </summary>
		/// <returns>The required count</returns>
		public int BytesRequired {

			get {
				// There is one byte for the source. A single-value source adds one 4-byte float,
				// and the full sets add seven floats, which is 29 bytes in total. This must stay
				// in step with WriteTo.
				int	nmr = 1;
				switch (source) {
				case IXMETRA.GNSS.DOPSource.PDOP:
				case IXMETRA.GNSS.DOPSource.HDOP:
					nmr += 4;
					break;
				case IXMETRA.GNSS.DOPSource.Variances:
				case IXMETRA.GNSS.DOPSource.All:
					nmr += 7 * 4;
					break;
				}
				return nmr;
			}
		}

		public bool Decode(Bytes bytes) 
		{

			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public Bytes Encode() 
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		/// <summary>
		/// Update this item from a binary stream
		/// </summary>
		/// <param name="reader">The stream containing the binary representation of the DOP</param>
		public bool ReadFrom(BinaryReader reader) 
		{
			try {
				// The source byte decides how many floats follow. An unrecognised value resets
				// everything to NotSet and still returns true.
				source = (DOPSource)reader.ReadByte();
				switch (source) {
				case IXMETRA.GNSS.DOPSource.HDOP:
					{
						// Only one value is stored for HDOP or PDOP, so the others are derived
						// again through Set. They are not read from the stream.
						double read = (double)reader.ReadSingle();
						Set(read, true);
						break;
					}
				case IXMETRA.GNSS.DOPSource.PDOP:
					{
						double read = (double)reader.ReadSingle();
						Set(read, false);
						break;
					}
				case IXMETRA.GNSS.DOPSource.Variances:
				case IXMETRA.GNSS.DOPSource.All:
					{
						// The read order must match the write order in WriteTo: G, P, H, E, N, V,
						// T.
						gdop = (double)reader.ReadSingle();
						pdop = (double)reader.ReadSingle();
						hdop = (double)reader.ReadSingle();
						edop = (double)reader.ReadSingle();
						ndop = (double)reader.ReadSingle();
						vdop = (double)reader.ReadSingle();
						tdop = (double)reader.ReadSingle();
						break;
					}
				default:
					Reset();
					break;
				}
			}
			catch (Exception) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Write this object to a binary stream
		/// </summary>
		/// <param name="writer">The stream to which to write the representation</param>
		public void WriteTo(BinaryWriter writer) 
		{
			writer.Write((byte)source);
			switch (source) {
			case IXMETRA.GNSS.DOPSource.HDOP:
				// Values are written as single-precision floats, so a round trip loses precision
				// relative to the stored doubles.
				writer.Write((float)hdop);
				break;
			case IXMETRA.GNSS.DOPSource.PDOP:
				writer.Write((float)pdop);
				break;
			case IXMETRA.GNSS.DOPSource.Variances:
			case IXMETRA.GNSS.DOPSource.All:
				{
					writer.Write((float)gdop);
					writer.Write((float)pdop);
					writer.Write((float)hdop);
					writer.Write((float)edop);
					writer.Write((float)ndop);
					writer.Write((float)vdop);
					writer.Write((float)tdop);
					break;
				}
			}
		}
		#endregion

		#region IDOP Members

		/// <summary>
		/// Calculate DOP values from the constellation given
		/// </summary>
		/// <param name="constel">The constellation</param>
		/// <param name="incGlonass">Use Glonass constellation too if enough SVs are available</param>
		/// <returns>True if the DOPs could be calculated</returns>
		public bool Set(Constellation constel, bool incGlonass)
 	 	 {
			int gpsSV = constel.GPS.NmrSV;
			int gloSV = constel.Glonass.NmrSV;

			if (incGlonass) {
				// GLONASS is only used with at least two of its satellites. Otherwise the GPS-only
				// solution is used.
				if (gloSV < 2) {
					incGlonass = false;
				}
			}
			int	useSV = 0;

			if (incGlonass) {
				// With GLONASS there are five unknowns: east, north, up and one clock per system.
				// Five satellites is therefore the minimum, against four for GPS alone.
				if (gpsSV + gloSV < 5) {
					Reset();
					return false;
				}
				// gpsSV can be zero here when GLONASS alone supplies five satellites. The GPS
				// clock column is then all zero.
				useSV = gpsSV + gloSV;
			}
			else {
				if (gpsSV < 4) {
					Reset();
					return false;
				}
				useSV = gpsSV;
			}

			Matrix	XAM = new Matrix(useSV, incGlonass ? 5 : 4);
			// Load up the matrix.
			for (int i = 0; i < gpsSV; i++) {
				IGPSSVInfo	sat = constel.GPS.GetSV(i);
				// Calculate DOP unit vector
				Polar	dopp = new Polar();
				dopp.elevation = sat.Elev;
				dopp.azimuth = sat.Azi;
				// A range of 1.0 makes each row a unit line-of-sight vector in east, north and up.
				dopp.range = 1.0;
				Delta	dopd = new Delta(dopp);

				XAM[i, 0] = dopd.dEast;
				XAM[i, 1] = dopd.dNorth;
				XAM[i, 2] = dopd.dHeight;
				// Each row gets 1.0 only in its own system's clock column, so the two receiver
				// clock offsets are solved separately.
				XAM[i, 3] = 1.0;
				if (incGlonass) {
					XAM[i, 4] = 0.0;
				}
			}
			if (incGlonass) {
				for (int j = 0; j < gloSV; j++) {
					IGlonassSVInfo	sat = constel.Glonass.GetSV(j);
					// Calculate DOP unit vector
					Polar	dopp = new Polar();
					dopp.elevation = sat.Elev;
					dopp.azimuth = sat.Azi;
					dopp.range = 1.0;
					Delta	dopd = new Delta(dopp);
					// GLONASS rows follow directly after the GPS rows.
					int i = gpsSV + j;
					XAM[i, 0] = dopd.dEast;
					XAM[i, 1] = dopd.dNorth;
					XAM[i, 2] = dopd.dHeight;
					XAM[i, 3] = 0.0;
					XAM[i, 4] = 1.0;
				}
			}
			// The inverse of AᵀA is the covariance matrix. Its diagonal holds the east, north, up
			// and clock variances in that order.
			Matrix	XAM1 = XAM.Transpose() * XAM;
			Matrix	XAM2 = XAM1.Inverse();
			// A singular geometry, such as satellites in a line, gives no inverse. The DOPs are
			// then cleared and false is returned.
			if (XAM2.IsNull) {
				Reset();
				return false;
			}
			double	tVar = XAM2[3, 3];
			if (incGlonass) {
				// Both clock variances are added into a single time variance.
				tVar += XAM2[4, 4];
			}
			Set(XAM2[0, 0],	XAM2[1, 1], XAM2[2, 2], tVar);
			return true;
		}

		/// <summary>
		/// Calculate DOP values from the constellation given
		/// </summary>
		/// <param name="constel">The constellation</param>
		/// <returns>True if the DOPs could be calculated</returns>
		public bool Set( Constellation constel) {
			return Set(constel, true);
		}

		/// <summary>
		/// Calculate DOPs from a single value
		/// </summary>
		/// <param name="dop">Single DOP value</param>
		/// <param name="isHDOP">True if HDOP was provided</param>
		public void Set(double dop, bool isHDOP) 
		{
			// HDOP and VDOP are assumed equal, east and north are assumed equal, and TDOP is fixed
			// at 1.0. With Root2 as √2, an HDOP of 1.0 gives a PDOP of about 1.41 and an EDOP and
			// NDOP of about 0.71.
			if (isHDOP) {
				source = DOPSource.HDOP;
				hdop = dop;
				vdop = dop;
				pdop = dop * Number.Root2;
				edop = dop / Number.Root2;
				ndop = edop;
				tdop = 1.0;
				gdop = Number.Pythag(tdop, pdop);
			}
			else {
				source = DOPSource.PDOP;
				// Here HDOP and VDOP are PDOP/√2. A PDOP of 2.0 gives an HDOP and VDOP of about
				// 1.41 and an EDOP and NDOP of about 1.0.
				hdop = dop / Number.Root2;
				vdop = hdop;
				pdop = dop;
				edop = hdop / Number.Root2;
				ndop = edop;
				tdop = 1.0;
				gdop = Number.Pythag(tdop, pdop);
			}
		}

		/// <summary>
		/// Calculate DOPs from the four variances.
		/// </summary>
		/// <param name="eVar">East variance</param>
		/// <param name="nVar">North variance</param>
		/// <param name="uVar">Up variance</param>
		/// <param name="tVar">Time variance</param>
		public void Set(double eVar, double nVar, double uVar, double tVar) 
		{
			// Each DOP is the root of the summed variances of its components. Taking Root as a
			// square root, eVar = nVar = 1, uVar = 2 and tVar = 0.5 give HDOP ≈ 1.41, PDOP = 2 and
			// GDOP ≈ 2.12.
			gdop = Number.Root(eVar + nVar + uVar + tVar);
			pdop = Number.Root(eVar + nVar + uVar);
			hdop = Number.Root(eVar + nVar);
			edop = Number.Root(eVar);
			ndop = Number.Root(nVar);
			vdop = Number.Root(uVar);
			tdop = Number.Root(tVar);
			source = DOPSource.Variances;
		}

		/// <summary>
		/// Set all the DOP values
		/// </summary>
		/// <param name="_gdop">Geometrical DOP</param>
		/// <param name="_pdop">Position DOP</param>
		/// <param name="_hdop">Horizontal DOP</param>
		/// <param name="_vdop">Vertical DOP</param>
		/// <param name="_tdop">Time DOP</param>
		public void Set(double _gdop, double _pdop, double _hdop, double _vdop, double _tdop) {
			gdop = _gdop;
			pdop = _pdop;
			hdop = _hdop;
			vdop = _vdop;
			tdop = _tdop;
			edop = hdop / Number.Root2;
			ndop = edop;
			source = DOPSource.All;
		}
		#endregion
	
		#region Glonass IDOP members

		/// <summary>
		/// Determine whether any DOPs are valid
		/// </summary>
		public bool IsValid {

			get {
				// Only the source marks validity. All values are 0.0 while it is NotSet.
				return source != DOPSource.NotSet;
			}
		}

		/// <summary>
		/// Determine which kind of DOPs these are
		/// </summary>
		public DOPSource Source {
			get {
				return source;
			}
		}

		/// <summary>
		/// Obtain GDOP, the geometrical DOP
		/// </summary>
		public double GDOP {
			get {
				return gdop;
			}
		}

		/// <summary>
		/// Obtain PDOP, the Position DOP
		/// </summary>
		public double PDOP {
			get {
				return pdop;
			}
		}

		/// <summary>
		/// Obtain HDOP, the Horizontal DOP
		/// </summary>
		public double HDOP {
			get {
				return hdop;
			}
		}

		/// <summary>
		/// Obtain EDOP, the East component of HDOP
		/// </summary>
		public double EDOP {
			get {
				return edop;
			}
		}

		/// <summary>
		/// Obtain NDOP, the North component of HDOP
		/// </summary>
		public double NDOP {
			get {
				return ndop;
			}
		}

		/// <summary>
		/// Obtain VDOP, the Vertical DOP
		/// </summary>
		public double VDOP {
			get {
				return vdop;
			}
		}

		/// <summary>
		/// Obtain TDOP, the TIme DOP
		/// </summary>
		public double TDOP {
			get {
				return tdop;
			}
		}
		#endregion
	}
}
