/*
 * Describes one colour by integer ident, name and Color, with its pen, dotted pen, brush and
 * thickness-indexed pens, plus inverse and stand-out partner colours.
 */
using System.Drawing;

namespace IXMETRA
{
    /// <summary>
    /// Description of IColour.
    /// </summary>
    public interface IColour
    {
        bool IsTheSameAs(IColour colour);
        
        int Ident { get; }
        
        string Name { get; }
        
        Color TheColour { get; }
        
        Pen Pen { get; }

        Pen DottedPen { get; }
        
        Brush Brush { get; }
        
        IColour Inverse { get; }
        
        IColour StandOut { get; }
        
        IPenList ThickPen { get; }
    }
}
