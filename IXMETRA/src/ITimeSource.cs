using System;

namespace IXMETRA
{

/// <summary>
/// Source of the current time and conversion between age in milliseconds and date/time.
/// </summary>
public interface ITimeSource
{
    /// <summary>
    /// Age in milliseconds. ConvertToDateTime and ConvertToMS map between this scale and DateTime,
    /// in opposite directions.
    /// </summary>
    double   AgeMS { get; }
    DateTime Now   { get; }

    DateTime ConvertToDateTime(double ageMS);
    double   ConvertToMS(DateTime when);

    /// <summary>
    /// Raised by implementers; the event arguments carry no data.
    /// </summary>
    event EventHandler CalcInfo;
}

}
