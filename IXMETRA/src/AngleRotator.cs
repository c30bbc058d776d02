/*
 * Rotates 2D points by a fixed angle whose cosine and sine are cached by Set, which every
 * constructor calls. Rotate turns a point by the negative of the angle, and RotateBack undoes it.
 */
using System.Drawing;

namespace IXMETRA
{
  public class AngleRotator
  {
    public AngleRotator() { Set(SAngle.Zero); }
    public AngleRotator(Angle angle) { Set(angle); }
    public AngleRotator(SAngle sAngle) { Set(sAngle); }

    public void Set(Angle angle) { cosA = angle.Cos; sinA = angle.Sin; }
    public void Set(SAngle sAngle) { this.cosA = sAngle.Cos; sinA = sAngle.Sin; }

    /// <summary>
    /// x and y are passed by value first, so both results use the original coordinates although
    /// they are written back into the same variables.
    /// </summary>
    public void Rotate(ref double x, ref double y) { Rotate(x, y, ref x, ref y); }
    public void Rotate(double x, double y, ref double resX, ref double resY)
    {
      resX = RotateX(x, y);
      resY = RotateY(x, y);
    }

    public void RotateBack(ref double x, ref double y) { RotateBack(x, y, ref x, ref y); }
    public void RotateBack(double x, double y, ref double resX, ref double resY)
    {
      resX = RotateBackX(x, y);
      resY = RotateBackY(x, y);
    }

    /// <summary>
    /// With 90°, (1, 0) rotates to about (0, -1); RotateBack returns (1, 0).
    /// </summary>
    public double RotateX(double x, double y) { return cosA * x + sinA * y; }
    public double RotateY(double x, double y) { return -sinA * x + cosA * y; }

    public double RotateBackX(double x, double y) { return cosA * x - sinA * y; }
    public double RotateBackY(double x, double y) { return sinA * x + cosA * y; }

    public PointF RotateToPoint(double x, double y)
    {
      double resX = 0.0;
      double resY = 0.0;
      Rotate(x, y, ref resX, ref resY);
      return new PointF((float)resX, (float)resY);
    }

    #region -------------------------------- PRIVATE AREA ---------------------------------------
    private double cosA;
    private double sinA;
    #endregion
  }
}
