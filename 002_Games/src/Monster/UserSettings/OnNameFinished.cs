/*
 * Callback receiving the entered name string when name entry finishes.
 */
namespace Monster.UserSettings
{
	public delegate void OnNameFinished(string name);
}
