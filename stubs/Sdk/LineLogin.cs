// Stand-in for the LINE login plugin (LineLogin): logs nobody in (the callback reports cancelled) unless the environment variable SNS_ACCOUNT names the account, which then comes back as the content; the callback runs in the frame loop.
using UnityEngine;
using SdkStandIns;

public class LineLogin : MonoBehaviour
{
	public delegate void OnLoginFinished(bool error, bool cancelled, string content);

	public void StartLogin(OnLoginFinished onLoginFinished)
	{
		string userId = System.Environment.GetEnvironmentVariable("SNS_ACCOUNT");
		FrameQueue.Post(() => onLoginFinished(false, userId == null, userId));
	}
}
