// Stand-in for UniVersionManager: answers the app version "1.0.0" and that this is not an Amazon build.
public static class UniVersionManager
{
	public static string GetVersion() { return "1.0.0"; }
	public static bool IsAmazon() { return false; }
}
