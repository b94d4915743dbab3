// Stand-in for UTNotifications (UTNotifications.Manager): keeps the badge in memory; no notification ever arrives; once initialised it reports a device token through OnSendRegistrationId in the frame loop.
using System.Collections.Generic;
using SdkStandIns;

namespace UTNotifications
{
	// Never made: no notification arrives.
	public class ReceivedNotification { }

	public class Manager
	{
		public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
		public delegate void OnNotificationClickedHandler(ReceivedNotification notification);
		public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

		public const string DeviceToken = "stand-in-device-token";

		public static Manager Instance { get; } = new Manager();

		public event OnSendRegistrationIdHandler OnSendRegistrationId;
		public event OnNotificationClickedHandler OnNotificationClicked;
		public event OnNotificationsReceivedHandler OnNotificationsReceived;

		int badge;

		// Registers when asked to enable at start; the token goes to the handlers subscribed by the next frame.
		public bool Initialize(bool enableOnStartup, int showPermissionsDialog, bool openFirstNotificationOnLaunch)
		{
			if (enableOnStartup)
			{
				FrameQueue.Post(() =>
				{
					if (OnSendRegistrationId != null) OnSendRegistrationId("stand-in", DeviceToken);
				});
			}
			return true;
		}

		public int GetBadge() { return badge; }
		public void SetBadge(int value) { badge = value; }
		public void HideAllNotifications() { }
		public void CancelAllNotifications() { }
	}
}
