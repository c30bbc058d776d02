/*
 * Default header markers; 11 is the header's field sizes summed (5 + 2 + 4 bytes).
 */
namespace Lorlerix.SocketComms
{
  public class TelegramHeaderConstants
  {
    public const sbyte FirstChar = 0x40;
    public const sbyte SecondChar = -87;
    public const short HeaderLength = 11;
  }

}
