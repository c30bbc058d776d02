/*
 * Computes Glonass satellite positions for a slot and time, filling a caller-supplied
 * GlonassEphemeride.Result and returning a bool; CalculationAvailable and CanCalcWith report
 * whether computing can proceed.
 */
namespace IXMETRA.GNSS
{
    public interface IGlonassCalculator
    {
        IGlonassCalculator Clone();
        bool CalculationAvailable();
        bool CalculatePosn(Slot slot, GPSTime when, GlonassEphemeride.Result result);
        bool CalculateSecondPosn(Slot slot, GPSTime when, GlonassEphemeride.Result result);
        bool CanCalcWith(Slot slot, int tb, bool isChange);
    }
}
