// Stand-in for UniVersionManager: answers the app version from UniVersionManager.Version ("1.0.0" unless set) and that this is not an Amazon build.
public static class UniVersionManager
{
	public static string Version = "1.0.0";

	public static string GetVersion() { return Version; }
	public static bool IsAmazon() { return false; }
}
