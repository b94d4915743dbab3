using System;
using System.Collections;
using System.Collections.Generic;
using Monster.HTTP;
using UnityEngine;
using UTNotifications;

namespace Monster.Utils
{
    public class PushNotifications : Singleton<PushNotifications>
    {
        private static string token = "token";
        private static string provider = "ios";

        private bool android = false;

        /// <summary>
        /// Stores the choice as the text of a bool, which OnEnable reads back with
        /// Convert.ToBoolean.
        /// </summary>
        public void ToggleNotifications(bool on)
        {
            PlayerPrefs.SetString(Constants.ENABLE_NOTIFICATIONS, on.ToString());
            if(on)
            {
                OnEnable();
            } else
            {
                StartCoroutine(RemoveToken());
            }
        }

        /// <summary>
        /// Also run by Unity when the component is enabled. Notifications are on by default until
        /// turned off. Each run adds the handlers again; the registration handler is taken off
        /// first, so turning them on again sends the token once.
        /// </summary>
        private void OnEnable()
        {
            // Sets the provider before the opt-out check, so RemoveToken always sends the right
            // provider.
            provider = Application.platform != RuntimePlatform.Android ? "ios" : (UniVersionManager.IsAmazon() ? "amazon" : "android");

            if(!Convert.ToBoolean(PlayerPrefs.GetString(Constants.ENABLE_NOTIFICATIONS, "true")))
            {
                return;
            }

            /* c# code to start the notification manager */
            Debug.Log("Push Notifications: Starting...");
            var manager = UTNotifications.Manager.Instance;

            var enableOnStartupIfApplicable = true;
            var showPermissionsDialog = 0;
            var openFirstNotificationOnLaunch = false;

            bool success = manager.Initialize(enableOnStartupIfApplicable, showPermissionsDialog, openFirstNotificationOnLaunch);

            manager.SetBadge(UTNotifications.Manager.Instance.GetBadge());

            /* Register code delegates/listeners */
            manager.OnSendRegistrationId -= SendRegistrationId;
            manager.OnSendRegistrationId += SendRegistrationId; //Triggered once you get the necessary registration ids from the providers. You can send it to your server.
            manager.OnNotificationClicked += OnNotificationClicked; //Triggered when you click on a notification.
            manager.OnNotificationsReceived += OnNotificationsReceived; //Triggered when you receive one or several notifications. Will detect all notifications regardless of the app being closed, paused, or open.
        }

        private void SendRegistrationId(string providerName, string registrationId)
        {
            token = registrationId;
            StartCoroutine(SendToken());
        }

        private IEnumerator SendToken()
        {
            var manager = Singleton<WWWManager>.Instance;
            var data = new Dictionary<string, string>
            {
                { "token",  token },
                { "provider", provider }
            };
            yield return manager.SendData(data, "register_push");
        }

        private IEnumerator RemoveToken()
        {
            // "token" is the placeholder kept until a registration id arrives, so nothing is
            // removed before registering.
            if(token == "token")
            {
                yield break;
            }

            var manager = Singleton<WWWManager>.Instance;
            var data = new Dictionary<string, string>
            {
                { "token",  token },
                { "provider", provider }
            };
            yield return manager.SendData(data, "remove_push");
        }

        private void OnNotificationClicked(UTNotifications.ReceivedNotification notification)
        {
            Debug.Log("Push Notifications: Clicked notification");
        }

        private void OnNotificationsReceived(IList<UTNotifications.ReceivedNotification> receivedNotifications)
        {
            Debug.Log("Push Notifications: Recieved");
        }

        public static void ClearNotifications()
        {
            Manager.Instance.SetBadge(0);
            Manager.Instance.HideAllNotifications();
            Manager.Instance.CancelAllNotifications();
            Debug.Log("Push Notifications: Cleared");
        }
    }
}
