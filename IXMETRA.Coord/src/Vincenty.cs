namespace IXMETRA.Coord
{
	/// <summary>
	/// Algorithm for geodesic computations
	/// </summary>
	public class Vincenty
	{
        /// <summary>
        /// Direct solution: position reached from a start along a heading and distance
        /// </summary>
        /// <param name="spheroid">Mathematical model of the Earth</param>
        /// <param name="geog">Start position</param>
        /// <param name="delta">Heading, distance and height change</param>
        /// <param name="result">End position</param>
        /// <param name="reverse">Back-azimuth at the end position</param>
        public static void Direct(Spheroid spheroid, Geog geog, Geog.Delta delta, Geog result, Angle reverse)
        {
            double a = spheroid.SemiMajor; 
            double b = spheroid.SemiMinor; 
            double f = spheroid.Flattening;
            double _aa = a*a;
            double _bb = b*b;

            Angle alpha1 = geog.Phi;
            Angle beta = delta.Heading;
            double s = delta.Distance;
            double cosb = beta.Cos;
            double sinb = beta.Sin;

            // Reduced latitude: tan u = (1 - f) tan phi. At the poles tan phi becomes very large,
            // but ArcTan still returns about ±90°.
            double _uu = (1.0-f)*alpha1.Tan;
            Angle u1 = Angle.ArcTan(_uu);
            double cosu1 = u1.Cos;
            double sinu1 = u1.Sin;

            // Angular distance on the auxiliary sphere from the equator to the start point along
            // the heading; dividing by cosb fails at a heading of exactly 90°.
            Angle _temp = Angle.ArcTan(_uu/cosb);
            double _x = cosu1*sinb;
            Angle _alpha = Angle.ArcSin(_x);
            double cosa = _alpha.Cos;
            double cosasq = cosa*cosa;
            double _eps = cosasq * (_aa-_bb)/_bb;

            double _a1 = 1.0 + _eps/16384.0*(4096.0+_eps*(-768.0+_eps*(320.0-175.0*_eps)));
            double _b1 = _eps/1024.0*(256.0+_eps*(-128.0+_eps*(74.0-47.0*_eps)));

            Angle _sig_g = Angle.Zero;
            // The first guess treats the line as a sphere arc of radius b times A; the loop then
            // refines the arc length.
            Angle _sig_try = new Angle (new Radian(s / (b*_a1)));
            Angle _sig = _sig_try.Clone();
            Angle convTol = new Angle(new Radian(1.0e-12));

            int _it = 0;

            double _cos2p, cossig, sinsig, sinsqsig, _cos2psqr, _delsig;
            Angle _csig, _temp2;
            do
            {
                cossig = _sig.Cos;
                sinsig = _sig.Sin;
                sinsqsig = sinsig*sinsig;
                _temp2 = _temp + 0.5*_sig;
                _cos2p = (2.0*_temp2).Cos;
                _cos2psqr = _cos2p*_cos2p;
                _delsig = _b1 * sinsig*(_cos2p + _b1*0.25 * (cossig * (-1.0 + 2.0*_cos2psqr) - ((1.0/6.0)*_b1) * _cos2p * (-3.0+4.0*sinsqsig) * (-3.0+4.0*_cos2psqr)));

                _csig = _sig_try + new Angle(new Radian(_delsig));
                _sig_g = _csig - _sig;
                _sig = _csig;
                _it++;
                // Only the size of the step matters for convergence; there is no iteration cap, so
                // the loop relies on this series converging.
                if (_sig_g < Angle.Zero) { _sig_g = -_sig_g; }
            } while (_sig_g > convTol);

            double _aa1 = sinu1*sinsig - cosu1*cossig*cosb;
            double _aa2 = sinu1*cossig + cosu1*sinsig*cosb;
            double _bb1 = Number.Root(_x*_x+_aa1*_aa1);

            Angle _lat2 = Angle.ArcTan(_aa2, ((1.0-f)*_bb1));
            Angle _angl = Angle.ArcTan(sinsig*sinb, cosu1*cossig-sinu1*sinsig*cosb);

            double _c = (f/16.0)*cosasq*(4.0+f*(4.0-3.0*cosasq));
            Angle _omega = new Angle(new Radian(_c*sinsig*(_cos2p+_c*cossig*(-1.0+2.0*_cos2psqr))));

            Angle _k = _angl - (1.0-_c)*f*_x*(_sig+_omega);

            Angle _tx = Angle.ArcTan(_x, -sinu1*sinsig+cosu1*cossig*cosb);

            // Eqn 6
            result.Phi = _lat2;                                         // Latitude of Point B
            // The longitude is not normalised, so the result can fall outside ±180°.
            result.Lambda = geog.Longitude.AsAngle + _k;                // Longitude of Point B
            result.Height = geog.Height + delta.DHeight;
            reverse.Set(_tx + Angle.D180);                              // Back-azimith of Point B
        }

		
		public static void Inverse(Spheroid spheroid, Geog one, Geog two, Geog.Delta delta)
		{
			double a = spheroid.SemiMajor;
			double b = spheroid.SemiMinor;
			double f = spheroid.Flattening;
			double _aa = a*a;
			double _bb = b*b;

			Angle alpha1 = one.Phi;
			Angle alpha2 = two.Phi;

			// Eqn 2
			double _uu1 = (1.0-f)*alpha1.Tan;
			Angle u1 = Angle.ArcTan(_uu1);
			double cosU1 = u1.Cos;
			double sinU1 = u1.Sin;

			double _uu2 = (1.0-f)*alpha2.Tan;
			Angle u2 = Angle.ArcTan(_uu2);
			double cosU2 = u2.Cos;
			double sinU2 = u2.Sin;

			// Eqn 3
			Angle dl1 = two.Lambda - one.Lambda;// Difference in longitude in radians
			// The loop starts from the plain longitude difference and refines it. Coincident
			// points give sinsig of 0 and are returned as a zero-length line.
			Angle dl = dl1.Clone();

			// Iterate to convergence of lambda
			Angle convTol = new Angle(new Radian(1.0e-12));
			Angle convTry = Angle.Zero;
			int iterations = 0;

			double sinlam, coslam, sinsig, cossig, _sinb, _tanb, _sinalpha, cost2, _oldSig;
			Angle _a, _sigta;
			do
			{
				sinlam = dl.Sin;
				coslam = dl.Cos;
				_sinb = cosU2*sinlam;
				_tanb = (cosU1*sinU2)-(sinU1*cosU2*coslam);
				sinsig = Number.Root(_sinb*_sinb + _tanb*_tanb);
				cossig = sinU1*sinU2+cosU1*cosU2*coslam;
				if (sinsig == 0.0 && cossig > 0.0) { delta.Set(Angle.Zero, 0.0, two.Height - one.Height); delta.SetReverse(Angle.D180); return; }
				_a = Angle.ArcTan(sinsig, cossig);
				// For two points on the equator, cost2 is 0 and _oldSig below is taken as 0
				// instead of dividing by cost2.
				_sinalpha = cosU1*cosU2*sinlam/sinsig;
				cost2 = 1.0-_sinalpha*_sinalpha;
				_oldSig = (cost2 != 0.0) ? cossig-2.0*(sinU1*sinU2/cost2) : 0.0;
				double _oldSigSq = _oldSig*_oldSig;
				double _c = (f/16.0)*cost2*(4.0+f*(4.0-3.0*cost2));
				
				Angle _d = new Angle(new Radian(_c*sinsig*(_oldSig+_c*cossig*(-1.0+2.0*_oldSigSq))));
				// Iterates the longitude on the auxiliary sphere until it changes by no more than
				// 1e-12 rad, at most 100 times; near-antipodal points may not converge and then
				// take the last estimate.
				_sigta = dl1 + (1.0-_c)*f*_sinalpha*(_a+_d);
				convTry = _sigta - dl;
				dl = _sigta;
				if (convTry < Angle.Zero) { convTry = -convTry; }
			} while (convTry > convTol && ++iterations < 100);

			// Eqn 7
			double uu = cost2 * (_aa-_bb)/_bb;
			double _A = 1.0 + (uu/16384.0)*(4096.0+uu*(-768.0+uu*(320.0-175.0*uu)));
			double _B = (uu/1024.0) * (256.0+uu*(-128.0+uu*(74.0-47.0*uu)));
			double _sinSqSig = sinsig*sinsig;

			// Eqn 6
			Angle _delSig = new Angle(new Radian(_B*sinsig*(_oldSig+0.25*_B*(cossig*(-1.0+2.0*_oldSig*_oldSig) - 0.16666666666666666*_B*_oldSig*(-3.0+4.0*_sinSqSig)*(-3.0+4.0*_oldSig*_oldSig)))));
			Angle _ss = _a-_delSig;

			// Length of the line
			double s = b*_A*(_ss.AsRadian.Value);	// only the value, to Radians

			// Azimuth
			Angle _alph1 = Angle.ArcTan(cosU2*sinlam, cosU1*sinU2-sinU1*cosU2*coslam);

			// Reverse Azimuth
			Angle _alph2 = Angle.ArcTan(cosU1*sinlam, -sinU1*cosU2+cosU1*sinU2*coslam);
			// The height change is carried into the delta so that Direct, given this delta,
			// reproduces the end height.
			delta.Set(_alph1, s, two.Height - one.Height);

			// The azimuth continued past the end point is turned by 180° to give the bearing back
			// toward the start.
			_alph2 += Angle.D180;
			delta.SetReverse(_alph2);
		}
	}
}
