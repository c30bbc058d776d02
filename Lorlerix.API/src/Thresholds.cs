/*
 * Holds three numeric levels named warning, error and limit, with a change-detecting Update and a
 * formatted ToString; Max reads and writes the same field as Limit.
 */
using IXMETRA;
using System.Text;


namespace Lorlerix.API
{
    // The thresholds for the warning/error thresholds.
    // 
    public class Thresholds
    {
        double warning;
        double error;
        double limit;

        public Thresholds(double _warning, double _error, double _limit)
        {
            // Fields start at 0.0, so the constructor's Update sets any nonzero argument.
            Update(_warning, _error, _limit);
        }
        /// <summary>
        /// Each differing value is copied and the result is true if any changed; e.g. (60, 90, 120)
        /// updated to (60, 90, 600) changes only limit and returns true.
        /// </summary>
        public bool Update(double _warning, double _error, double _limit)
        {
            bool bChanged = false;

            if (warning != _warning)
            {
                bChanged = true;
                warning = _warning;
            }

            if (error != _error)
            {
                bChanged = true;
                error = _error;
            }

            if (limit != _limit)
            {
                bChanged = true;
                limit = _limit;
            }

            return bChanged;
        }

        public double Warning
        {
            get { return warning; }
            set { warning = value; }
        }

        public double Error
        {
            get { return error; }
            set { error = value; }
        }

        public double Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        public double Max    // Maximum value
        {
            get { return limit; }
            set { limit = value; }
        }

		public override string  ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Warning Level: ");
			// One decimal place, so 600 prints as 600.0.
			sb.AppendFormat("{0:0.0}", warning);
			sb.Append(", Error Level: ");
			sb.AppendFormat("{0:0.0}", error);
			sb.Append(", Limit Level: ");
			sb.AppendFormat("{0:0.0}", limit);
			return sb.ToString();
		}

    } // End of Class Thresholds
}
