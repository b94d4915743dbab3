/*
 * Arithmetic kinds with fixed values 0 to 3, None last at 3.
 */
namespace Games.GetRich
{
	public enum CalcType { Add = 0, Subtract = 1, Multiply = 2, None = 3 }
}
