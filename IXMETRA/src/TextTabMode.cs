/*
 * Left, Centre, Right or Point alignment of text at a tab.
 */
namespace IXMETRA
{
    public enum TextTabMode
    {
        Left,
        Centre,
        Right,
        Point
    }
}
