/*
 * Holds a heading with a standard deviation and rotates right/forward/up offsets into
 * east/north/height grid deltas, optionally propagating covariance. Every write goes through Set,
 * which clamps a negative deviation to zero and recomputes the cached cos, sin and variance, so
 * Rotate always uses values matching the current heading.
 */
using System;

namespace IXMETRA.Coord
{  public class Gyro
  {
    public Gyro()
    {
      heading = Heading.North;
      sd = Degree.Zero;
      Calculate();
    }
    public Heading Heading
    {
      get { return heading; }
      set { Set(value, sd); }
    }
    public Degree SD              // in degrees
    {
      get { return sd; }
      set { Set(heading, value); }
    }    public void Set(Heading _heading, Degree _sd)
    {
      heading = _heading;
      sd = _sd;  // Note: Degrees
      if(sd < Degree.Zero) { sd = Degree.Zero; }
      Calculate();
    }
    
    private void Calculate()
    {
      cos = heading.Cos;
      sin = heading.Sin;
      Double sdRad = sd.AsRadian.Value;
      // Heading variance is kept in radians squared, e.g. a 1° deviation gives about 0.0003046.
      var = sdRad * sdRad;
    }
    public void Rotate(Offset offset, Grid.Delta grid)
    {
      // Example: with cos 0 and sin 1, east equals Forward and north equals minus Right.
      grid.DEast   = offset.Right* cos + offset.Forward*sin;
      grid.DNorth  = -offset.Right*sin + offset.Forward*cos;
      grid.DHeight = offset.Up;
    }public void Rotate(Offset offset, Offset.Covar offVar, Grid.Delta grid, Grid.Covar gridCovar)
    {
      Rotate(offset, grid);
      RotateVarZero(offVar, gridCovar);
      // The heading-uncertainty term is added only when var is positive. With a zero deviation,
      // the covariance is the pure rotation from RotateVarZero.
      if(var > 0)
      {
        Double forwardR = offset.Forward * cos - offset.Right*sin;
        Double upR      = offset.Forward * sin + offset.Right*cos;
        gridCovar.eastVar  += var*forwardR*forwardR;
        gridCovar.northVar += var*upR     *upR;
        gridCovar.eastNorthCovar -= var*forwardR*upR;
      }      
    }
    private void RotateVarZero(Offset.Covar offVar, Grid.Covar gridCovar)
    {
      Double cos2 = cos*cos;
      Double sin2 = sin*sin;
      Double cosSin = cos*sin;
      // Rotates the 2×2 right/forward covariance by the heading. Up variance passes through
      // unchanged, and the cross terms with up rotate like a vector.
      gridCovar.eastVar          =  offVar.rightVar*cos2   + 2*offVar.rightForwardCovar*cosSin + offVar.forwardVar*sin2;
      gridCovar.northVar         =  offVar.rightVar*sin2   - 2*offVar.rightForwardCovar*cosSin + offVar.forwardVar*cos2;
      gridCovar.eastNorthCovar   = -offVar.rightVar*cosSin + offVar.rightForwardCovar*(cos2-sin2) + offVar.forwardVar*cosSin;
      gridCovar.eastHeightCovar  = offVar.rightUpCovar*cos + offVar.forwardUpCovar*sin;
      gridCovar.northHeightCovar = -offVar.rightUpCovar*sin + offVar.forwardUpCovar*cos;
      gridCovar.heightVar = offVar.upVar;
    }
    private Heading heading;
    private Double  cos, sin;
    private Degree  sd;
    private Double  var;
  }
}
