/*
 * Parameterless callback for player exit, shaped like OnNameExit.
 */
namespace Monster.UserSettings
{
	public delegate void OnPlayerExit();
}
