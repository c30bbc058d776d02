namespace Lorlerix.API.CorrectionDevice{
    /// <summary>
    /// Keys to used in the Extras dictionary of the ILBandMessage.
    /// It is safe to assume that these keys will always be used.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public static class ExtrasKeys{
        /// <summary>
        /// Station ID.
        /// </summary>
        public const string StationID = "stationid";
        /// <summary>
        /// Station name.
        /// </summary>
        public const string StationName = "stationname";
        /// <summary>
        /// WER.
        /// </summary>
        public const string WER = "wer";
        /// <summary>
        /// Frequency.
        /// </summary>
        public const string Frequency = "frequency";
        /// <summary>
        /// Frequency, second line.
        /// </summary>
        public const string Frequency2 = "frequency2";
        /// <summary>
        /// Bitrate.
        /// </summary>
        public const string BitRate = "bitrate";
        /// <summary>
        /// Distance.
        /// </summary>
        public const string Distance = "distance";
        /// <summary>
        /// Health.
        /// </summary>
        public const string Health = "health";
        /// <summary>
        /// The status line, on some devices.
        /// </summary>
        public const string Status = "status";
        /// <summary>
        /// Latitude.
        /// </summary>
        public const string Latitude = "latitude";
        /// <summary>
        /// Longitude.
        /// </summary>
        public const string Longitude = "longitude";
        /// <summary>
        /// Datum.
        /// </summary>
        public const string Datum = "datum";
        /// <summary>
        /// Region ID.
        /// </summary>
        public const string RegionID = "regionid";
        /// <summary>
        /// The channel name.
        /// </summary>
        public const string ChannelName = "channelname";
        /// <summary>
        /// Whether the channel is enabled.
        /// </summary>
        public const string ChannelEnabled = "channelenabled";
        /// <summary>
        /// Channel add.
        /// </summary>
        public const string ChannelAdd = "channeladd";
        /// <summary>
        /// Channel delete.
        /// </summary>
        public const string ChannelDelete = "channeldelete";
    }

}
