/*
 * Four sauce patterns and Empty; Count's value, 5, equals the members before it.
 */
namespace Games.ColorfulPallete
{
    public enum CellBlockPattern
    { 
        Ketchup, Mayonnaise, Soysauce, Wasabi, Empty, Count
    }
}
