/*
 * Thin static wrappers that report store, account and game-session events to Fabric Answers,
 * adding custom attributes only where a call must tell variants apart.
 */
using System.Collections.Generic;
using Fabric.Answers;

namespace Monster.Utils
{
    public class Analytics
    {
        /// <summary>
        /// Logs two events per call: an add-to-cart for the item, then a checkout start with a
        /// quantity of 1.
        /// </summary>
        public static void StartCheckout(decimal price, string currency, string itemName, string itemType, string itemId)
        {
            Answers.LogAddToCart(price, currency, itemName, itemType, itemId, null);
            Answers.LogStartCheckout(price, currency, 1, null);
        }

        public static void Purchase(decimal price, string currency, bool success,
            string itemName, string itemType, string itemId, string failReason = null)
        {
            // The fail reason is sent as a custom attribute only when one is given; otherwise no
            // attributes are attached.
            Dictionary<string, object> reason = null;
            if(failReason != null)
            {
                reason = new Dictionary<string, object>
                {
                    { "Fail Reason", failReason }
                };
            }

            Answers.LogPurchase(price, currency, success,
                itemName, itemType, itemId, reason);
        }

        public static void SignUp(string type, bool success)
        {
            Answers.LogSignUp(type, success, null);
        }

        public static void AddSignUp(string type, bool success)
        {
            // Add and remove reuse the sign-up event and are told apart by a custom attribute set
            // to true.
            var success2 = new Dictionary<string, object>
            {
                { "Add", true }
            };
            Answers.LogSignUp(type, success, success2);
        }

        public static void RemoveSignUp(string type, bool success)
        {
            var success2 = new Dictionary<string, object>
            {
                { "Remove", true }
            };
            Answers.LogSignUp(type, success, success2);
        }

        public static void LogIn(string type, bool success)
        {
            Answers.LogLogin(type, success, null);
        }

        public static void GameStart(string monster)
        {
            Answers.LogLevelStart(monster, null);
        }

        public static void GameEnd(string monster)
        {
            // Both end events log no score. GameEnd marks the level as succeeded and GameQuit
            // marks it as not succeeded.
            Answers.LogLevelEnd(monster, default(double?), true, null);
        }

        public static void GameQuit(string monster)
        {
            Answers.LogLevelEnd(monster, default(double?), false, null);
        }
    }
}
