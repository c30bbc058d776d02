namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// A LORLERIX station
    /// </summary>
    class Station
    {
        /// <summary>
        /// Creates a station of the specified ID
        /// </summary>
        /// <param name="id">The ID of the station</param>
        /// <param name="selected">Whether the station is selected</param>
        public Station(int id, bool selected)
        {
            // ID and Selected are fixed when the object is built and cannot change later.
            this.ID = id;
            this.Selected = selected;
        }

        /// <summary>
        /// The ID of the station
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Whether the station is selected
        /// </summary>
        public bool Selected { get; private set; }
    }
}
