/*
 * Callbacks reporting how many lives or users were added.
 */
namespace Monster.IAP
{
	public delegate void OnAddLives(int lives);
	public delegate void OnAddUsers(int users);
}
