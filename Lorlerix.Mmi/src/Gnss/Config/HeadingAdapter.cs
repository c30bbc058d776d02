using System;
using IXMETRA;

namespace Lorlerix.Mmi.Gnss.Config
{
    /// <summary>
    /// The heading offset being edited on the heading screen: its size and its sign apart, as the
    /// offset widget shows them.
    /// </summary>
    public class HeadingAdapter
    {
        public Degree HeadingOffset { get; set; }

        public bool HeadingIsNegative { get; set; }
    }
}
