/*
 * Names the key codes that menus compare against a key event's KeyCode; ENTER is an alias of OK.
 */
namespace Lorlerix.Mmi.BaseClasses
{
    public enum KEY : byte
    {
        OK = 13,
        ENTER = OK,
        UP = 38,
        DOWN = 40,
        LEFT = 37,
        RIGHT = 39,
        BACK = 27,
        HOME = 9,
        PLUS = 33,
        MINUS = 34,
        EXIT = 65,
    }
}
