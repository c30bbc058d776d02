namespace Lorlerix.API.Device
{
    /// <summary>
    /// A message whose validity can be checked.
    /// </summary>    
    public interface ICheckedMessage : IMessage
    {
        /// <summary>
        /// Shows whether the message is valid or not
        /// </summary>
        bool IsValid { get; }
    }
}
