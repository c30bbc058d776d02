using System.Linq;
using IXMETRA.GNSS;

namespace IXMETRA.GNSS
{
    public class Ephemeris_ut
    {
        /// <summary>
        /// Builds the orbit for PRN 3 from fixed broadcast values, then checks the position to
        /// within 1 mm per axis and the clock to within 1 mm of range.
        /// </summary>
        public static void CalculatePosnTest()
        {
            // This truncated pi turns the semicircle values below into radians. Cuc through Cis
            // are already in radians and are not multiplied by it.
            double pi = 3.1415926535898;

            // these are the doubles fed into the Q120 producer
            GPSEphemeride orb = new GPSEphemeride();

            orb.PRN = new PRN(3);
            orb.ToA.SetTo(1185, 250410.00);                                 // GPS date taken from PRN 3 NAV message (actually on simulator date)
            orb.IODC = 202;

            // ToC and ToE are week 1185, second 252000, so the query at 250412 s falls 1588 s before
            // them.
            orb.ToC = new GPSTime(1185, 252000.00);
            orb.Tgd = -4.1909516e-09;
            orb.Af2 = 0.0;
            orb.Af1 = 3.1832315e-12;
            orb.Af0 = 6.5968372e-05;

            orb.IODE = 202;
            orb.ToE = new GPSTime(1185, 252000.00);
            orb.RootA = 5153.710401535034;
            orb.E = 0.0035506283165887;
            orb.M0 = SAngle.FromRadians(pi * 0.025805986486375332);
            orb.Omega0 = SAngle.FromRadians(pi * -0.5958844888955355);
            orb.I0 = SAngle.FromRadians(pi * 0.2966626728884876);
            orb.Omega = SAngle.FromRadians(pi * 0.1512760785408318);

            orb.DeltaN = SAngle.FromRadians(pi * 1.7181492e-09);
            orb.OmegaDot = SAngle.FromRadians(pi * -2.7447413e-09);
            orb.IDot = SAngle.FromRadians(pi * 5.5251803e-11);

            orb.Crc = 245.06250;
            orb.Crs = 79.78125;
            orb.Cuc = SAngle.FromRadians(4.1536987e-06);
            orb.Cus = SAngle.FromRadians(5.9679151e-06);
            orb.Cic = SAngle.FromRadians(-1.4901161e-08);
            orb.Cis = SAngle.FromRadians(7.4505806e-09);


            // set up a query time within calibration range ... 
            GPSTime query = new GPSTime(1185 /*GPS week*/, 250412.000 /*GPS time of eceipt*/);	// just a couple of seconds after TOE

            // get the values over in GL requirement
            GPSEphemeride.Result result = new GPSEphemeride.Result();
            orb.CalculatePosn(query, result);



            // checks the values here,
            AssertInt(result.IODE, orb.IODE);

            AssertDouble(result.Posn.X, 11939599.375738107000000, 0.001);
            AssertDouble(result.Posn.Y, -22634592.521141157000000, 0.001);
            AssertDouble(result.Posn.Z, 6757405.432973552500000, 0.001);

            // Clock is in seconds, and multiplying by light speed gives metres; 19775.67 m is
            // about 65.96 microseconds.
            AssertDouble(result.Clock * GPSTime.LightSpeed, 19775.671756724640000, 0.001);
        }

        static private bool AssertInt(int value, int truth)
        {
            if (truth != value)
                throw new System.Exception("expected " + truth + " but got " + value);
            return true;
        }

        /// <summary>
        /// The window is inclusive: a value passes when truth - tol &lt;= value &lt;= truth + tol.
        /// </summary>
        static private bool AssertDouble(double value, double truth, double tol)
        {
            double diff = value - truth;
            bool ok = (diff <= tol) && (diff >= -tol);
            if (!ok)
                throw new System.Exception("expected " + truth + " +/- " + tol + " but got " + value);
            return ok;
        }

    }
}
