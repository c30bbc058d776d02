namespace IXMETRA.GNSS
{
/// <summary>
/// Method prototype for Glonass measurement set event.
/// </summary>
//\[getstart]GlonassMeasSetHandler <<<<<<<<<
//\[getstart]GlonassMeasurementMask <<<<<<<<
public delegate void GlonassMeasSetHandler(IGlonassMeasSVList gloMeas);
//\[end]GlonassMeasurementMask
//\[end]GlonassMeasSetHandler <<<<<<<<<
}
