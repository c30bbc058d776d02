namespace IXMETRA.GNSS
{
/// <summary>
/// Method prototype for Galileo measurement set event.
/// </summary>
//\[getstart]GalileoMeasSetHandler <<<<<<<<<
//\[getstart]GalileoMeasurementMask <<<<<<<<
public delegate void GalileoMeasSetHandler(IGalileoMeasSet galMeas);
//\[end]GalileoMeasurementMask
//\[end]GalileoMeasSetHandler <<<<<<<<<
}
