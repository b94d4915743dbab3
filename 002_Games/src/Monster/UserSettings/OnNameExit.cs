/*
 * Parameterless callback invoked on leaving name entry.
 */
namespace Monster.UserSettings
{
	public delegate void OnNameExit();
}
