namespace IXMETRA.GNSS
{
/// <summary>
/// Method prototype for a event raised when a measurement set has been invalidated.
/// </summary>
//\[getstart]GNSSMeasSetHandler <<<<<<<<<
public delegate void GNSSMeasSetHandler(IGNSSMeasSet meas);
//\[end] <<<<<<<<<
}
