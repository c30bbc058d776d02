using System.Drawing;

namespace IXMETRA.AppDefn
{
    /// <summary>
    /// A callback that takes one value.
    /// </summary>
    public delegate void Callback<T>(T t);

    /// <summary>
    /// Specifies a custom drawn control. A custom drawn control is one where
    /// the drawing algorithm is conducted in a separate class, rather than
    /// within the control itself.
    /// </summary>

    public interface IArtist
    {
        //// query and specify drawing area
        bool NeedsCalculation { get;}
        /// <summary>
        /// Read NeedsCalculation first and call Calculate when it is set.
        /// </summary>
        Size ViewSize         { get;}

        //// calculate the minimum image in the available area
        Size Calculate(Graphics g, Size available);

        //// draw the image
        void Draw(Graphics g);

        /// <summary>
        /// Draws a scaled-down image into the given rectangle.
        /// </summary>
        void DrawThumbnail(Graphics g, Rectangle rect);
    }
}
