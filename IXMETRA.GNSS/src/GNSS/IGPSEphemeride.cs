/*
 * One GPS satellite's broadcast ephemeris record: orbit terms, clock terms Af0 to Af2, issue
 * numbers IODE and IODC, and reference times ToA, ToE and ToC, along with status fields and text
 * descriptions, with the raw form also available through ICD.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSEphemeride : IRegularClass<IGPSEphemeride>, ICloneable, IFlattenable
    {
        PRN PRN { get; }
        GPSTime ToA { get; }
        GPSEphemerideICD ICD { get; }
        int IODE { get; }
        double Crs { get; }
        SAngle DeltaN { get; }
        SAngle M0 { get; }
        SAngle Cuc { get; }
        double E { get; }
        SAngle Cus { get; }
        double RootA { get; }
        GPSTime ToE { get; }
        SAngle Cic { get; }
        SAngle Omega0 { get; }
        SAngle Cis { get; }
        SAngle I0 { get; }
        double Crc { get; }
        SAngle Omega { get; }
        SAngle OmegaDot { get; }
        SAngle IDot { get; }
        int IODC { get; }
        double Tgd { get; }
        GPSTime ToC { get; }
        double Af2 { get; }
        double Af1 { get; }
        double Af0 { get; }
        /// <summary>
        /// Each of the seven optional fields from URA to AlertFlag is paired with a Has property
        /// below, which says whether that field holds a value; for example, URA goes with HasURA
        /// and HasL2PData goes with HasHasL2PData.
        /// </summary>
        byte URA { get; }
        byte Health { get; }
        byte FitInterval { get; }
        byte L2Codes { get; }
        bool HasL2PData { get; }
        int ASFlag { get; }
        int AlertFlag { get; }
        bool HasURA { get; }
        bool HasHealth { get; }
        bool HasFitInterval { get; }
        bool HasL2Codes { get; }
        bool HasHasL2PData { get; }
        bool HasASFlag { get; }
        bool HasAlertFlag { get; }
        double Accuracy { get; }
        /// <summary>
        /// Each Desc property gives text for the field that matches it by name, for example
        /// FitIntervalDesc for FitInterval.
        /// </summary>
        string AccuracyDesc { get; }
        string FitIntervalDesc { get; }
        string CurveFitDesc { get; }
        string L2CodesDesc { get; }
        string HasL2PDataDesc { get; }
        string HealthDesc { get; }
        string ASDesc { get; }
        string AlertDesc { get; }
    }
}
