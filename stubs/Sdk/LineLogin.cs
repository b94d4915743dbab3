// Stand-in for the LINE login plugin (LineLogin): logs nobody in (the callback reports cancelled) unless a test sets LineLogin.TestUserId, which then comes back as the content; the callback runs in the frame loop.
using UnityEngine;
using SdkStandIns;

public class LineLogin : MonoBehaviour
{
	public delegate void OnLoginFinished(bool error, bool cancelled, string content);

	// Only tests set this: login then succeeds as this user.
	public static string TestUserId;

	public void StartLogin(OnLoginFinished onLoginFinished)
	{
		string userId = TestUserId;
		FrameQueue.Post(() => onLoginFinished(false, userId == null, userId));
	}
}
