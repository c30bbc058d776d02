namespace IXMETRA.GNSS
{
/// <summary>
/// Method prototype for Beidou measurement set event.
/// </summary>
//\[getstart]BeidouMeasSetHandler <<<<<<<<<
//\[getstart]BeidouMeasurementMask <<<<<<<<
public delegate void BeidouMeasSetHandler(IBeidouMeasSet bdsMeas);
//\[end]BeidouMeasurementMask
//\[end]BeidouMeasSetHandler <<<<<<<<<
}
