/*
 * Lets an artist move its hosted controls to match a drawing origin.
 */
namespace IXMETRA.AppDefn
{
    public interface IControlContainingArtist
    {
        void SetControlPositionsFromDrawingOrigin(int x, int y);
    }

}
