/*
 * A delegate type that takes a single message string and returns nothing.
 */
namespace Lorlerix.API.NMEAFilter
{
    public delegate void NMEAMessageHandler(string msg);
}
