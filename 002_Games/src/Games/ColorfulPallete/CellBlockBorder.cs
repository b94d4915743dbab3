/*
 * Four cell sides in clockwise order from Top, valued 0 to 3.
 */
using DataController;

namespace Games.ColorfulPallete
{
    public enum CellBlockBorder
    {
        Top, Right, Bottom, Left
    }
}
