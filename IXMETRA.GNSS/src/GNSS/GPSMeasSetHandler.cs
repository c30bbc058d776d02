namespace IXMETRA.GNSS
{
/// <summary>
/// Method prototype for GPS measurement set event.
/// </summary>
//\[getstart]GPSMeasSetHandler <<<<<<<<<
//\[getstart]GPSMeasurementMask <<<<<<<<
public delegate void GPSMeasSetHandler(IGPSMeasSet gpsMeas);
//\[end]GPSMeasurementMask
//\[end]GPSMeasSetHandler <<<<<<<<<
}
