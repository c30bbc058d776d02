/*
 * Describes a callback with no parameters that returns a Color when invoked.
 */
using System.Drawing;

namespace Lorlerix.Mmi
{
    public delegate Color GetColorDelegate();
}
