using System;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// <para>The DiffInfoFeature implementation - holds a diff info value</para>
    /// </summary>
    public class DiffInfoFeature : RegularPositionFeature<DiffInfo>
    {
            /// <summary> 
            /// The Differential Information ID
            /// </summary>            
            public const int DIFFINFO_ID = 108;

            /// <summary> 
            /// The Differential Information Description
            /// </summary>            
            public const string DIFFINFO_DESC = "Differential Information"; 
 
            /// <summary>
            /// Default constructor - initalises an empty DiffInfo value
            /// </summary>
            public DiffInfoFeature() : base(DIFFINFO_ID, DIFFINFO_DESC) { }

            /// <summary>
            /// DiffInfo constructor - copies the given value
            /// </summary>
            /// <param name="di">The Value to copy</param>
            /// <exception cref="DiffInfo.Exception">
            /// Thrown if the value is incorrect. Currently cannot be thrown.
            /// </exception>
            public DiffInfoFeature(DiffInfo di) : base(DIFFINFO_ID, DIFFINFO_DESC)
            {
                // The value is set after the base has been built with the fixed id and
                // description.
                SetValue(di);
            }

            /// <summary>
            /// DiffInfo constructor - copies the given value
            /// </summary>
            /// <param name="diff">The Value to copy</param>
            /// <exception cref="DiffInfo.Exception">
            /// Thrown if the value is incorrect. Currently cannot be thrown.
            /// </exception>
            public DiffInfoFeature(DiffInfoFeature diff)
                : base(DIFFINFO_ID, DIFFINFO_DESC, diff)
            {
            }

            /// <summary>Creates a default instance of the feature</summary>
            /// <returns>The newly constructed feature instance</returns>
            public override IPositionFeature CreateDefault()
            {
                // The default instance has the same id and description as every DiffInfoFeature.
                return new DiffInfoFeature();
            }

            /// <summary>Creates a copy of the feature</summary>
            /// <returns>The newly constructed feature instance</returns>
            /// <remarks>
            /// This method clones an existing instance,
            /// and sets it to the given DiffInfo value. The new instance will have the same
            /// typeID and description as this instance.
            /// </remarks>
            public override IPositionFeature Clone()
            {
                // Cloning uses the copy constructor, so the clone keeps DIFFINFO_ID and the
                // description.
                return new DiffInfoFeature(this);
            }
     
       
    }

}
