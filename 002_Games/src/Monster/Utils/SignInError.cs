/*
 * Four sign-in error cases, valued HasSns 0 through NoMigrate 3.
 */
namespace Monster.Utils
{
	public enum SignInError
	{
		HasSns,
		NoSns,
		WrongDetails,
		NoMigrate
	}
}
