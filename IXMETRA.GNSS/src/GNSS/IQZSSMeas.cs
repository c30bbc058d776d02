/*
 * One QZSS measurement for one PRN on one frequency. Each optional quantity has its own Has flag
 * saying whether that value is present: SNR, range, phase, cycle slip, Doppler, smoothed range and
 * lock time.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IQZSSMeas : IFlattenable, IRegularClass<IQZSSMeas>, ICloneable
    {
        PRN PRN { get; }
        GPSFreqy Freqy { get; }
        bool IsNull { get; }
        bool HasSNR { get; }
        double SNR { get; }
        bool HasRange { get; }
        QValue Range { get; }
        bool HasPhase { get; }
        QValue Phase { get; }
        bool HasCycleSlip { get; }
        CycleSlip CycleSlip { get; }
        bool HasDoppler { get; }
        QValue Doppler { get; }
        bool HasSmoothRange { get; }
        QValue SmoothRange { get; }
        bool HasLockTime { get; }
        double LockTime { get; }
    }
}
