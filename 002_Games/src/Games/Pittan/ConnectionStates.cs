/*
 * Connection states valued Answer 0, Prefilled 1, Empty 2, Filled 3.
 */
using DataController;

namespace Games.Pittan
{
	public enum ConnectionStates { Answer = 0, Prefilled, Empty, Filled}
}
