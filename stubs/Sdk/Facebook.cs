// Stand-in for the Facebook SDK for Unity (Facebook.Unity): initialises at once and logs nobody in (the login comes back cancelled) unless the environment variable SNS_ACCOUNT names the account; callbacks run in the frame loop.
using System.Collections.Generic;
using SdkStandIns;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult { }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; }
		internal AccessToken(string userId) { UserId = userId; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete)
		{
			FrameQueue.Post(() =>
			{
				IsInitialized = true;
				if (onInitComplete != null) onInitComplete();
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string userId = System.Environment.GetEnvironmentVariable("SNS_ACCOUNT");
			FrameQueue.Post(() =>
			{
				AccessToken.CurrentAccessToken = userId == null ? null : new AccessToken(userId);
				if (callback != null) callback(new LoginResult());
			});
		}

		class LoginResult : ILoginResult { }
	}
}
