/*
 * Cell fill states, separating Filled from PreFilled and Unused from Empty.
 */
namespace Games.ColorfulPallete
{
    public enum CellBlockState { Unused, Empty, Filled, PreFilled }
}
