// Stand-in for Google Sign-In for Unity (namespace Google): signs nobody in (the task comes back cancelled) unless the environment variable SNS_ACCOUNT names the account; ContinueWith runs in the frame loop.
using System;
using System.Threading;
using System.Threading.Tasks;
using SdkStandIns;

namespace Google
{
	// Read by the game's own FutureAPIImpl<T>.
	public enum GoogleSignInStatusCode { Success }

	public class GoogleSignInConfiguration
	{
		public bool RequestIdToken;
		public string WebClientId;
	}

	public class GoogleSignInUser
	{
		public string UserId { get; }
		internal GoogleSignInUser(string userId) { UserId = userId; }
	}

	public class GoogleSignIn
	{
		public static GoogleSignInConfiguration Configuration { get; set; }
		public static GoogleSignIn DefaultInstance { get; } = new GoogleSignIn();

		public SignInTask SignIn()
		{
			string account = Environment.GetEnvironmentVariable("SNS_ACCOUNT");
			return new SignInTask(account == null ? null : new GoogleSignInUser(account));
		}
	}

	// A finished sign-in: completed with the user, or cancelled when there is none.
	public class SignInTask : Task<GoogleSignInUser>
	{
		internal SignInTask(GoogleSignInUser user) : base(() => user, new CancellationToken(user == null))
		{
			if (user != null) RunSynchronously();
		}

		// The continuation runs in a coming frame, where the game's code may touch the scene.
		public new Task ContinueWith(Action<Task<GoogleSignInUser>> continuation)
		{
			TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
			FrameQueue.Post(() =>
			{
				try { continuation(this); }
				catch (Exception e) { done.SetException(e); throw; }
				done.SetResult(true);
			});
			return done.Task;
		}
	}
}
