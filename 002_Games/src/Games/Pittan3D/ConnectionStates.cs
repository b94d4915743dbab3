/*
 * Same four states and values as Pittan's ConnectionStates, declared in this namespace.
 */
namespace Games.Pittan3D
{
	public enum ConnectionStates { Answer = 0, Prefilled, Empty, Filled}
}
