namespace Lorlerix
{
    public class DataLogger_Telegrams
    {
        /// <summary>
        /// The second header of the Data Logger category
        /// </summary>
        public const sbyte Header2 = 0;
        /// <summary>
        /// This is the third header byte. Both the request and the reply use it.
        /// </summary>
        public const sbyte LogRollover = 0;
    }
}
