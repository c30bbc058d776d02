namespace Lorlerix.API.Logging
{
    public enum LoggerMessage
    {
        /// <summary>
        /// The numbers are not contiguous: 5 to 10 are unused. Keep the values as they are.
        /// </summary>
        StayAlive = 1,          // Logger stay alive message
        RequestStatic = 2,      // Request for the static data
        StaticData = 3,         // Static data
        LiveData = 4,           // Live repeat data
        RequestDefinitions = 11, // Request for the list definitions
        Definitions = 12        // List definitions
    }
}
