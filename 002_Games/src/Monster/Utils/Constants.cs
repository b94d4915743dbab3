/*
 * Key names for values stored in PlayerPrefs, such as the saved costume parts, user name, tokens
 * and settings flags.
 */
using UnityEngine;

namespace Monster.Utils
{
    public class Constants : MonoBehaviour
    {
        public static readonly string MIGRATE_ID = "migrate_id";
        public static readonly string MIGRATE_PASS = "migrate_pass";
        public static readonly string ACCOUNT_TOKEN = "account_token";
        public static readonly string USER_TOKEN = "user_token";
        public static readonly string USER_NAME = "user_name";
        /// <summary>
        /// UserFace.SaveCostume writes the face, eyes, colour, hat and clothes keys together.
        /// UserFace.SetFromSaved reads all of them except the clothes key.
        /// </summary>
        public static readonly string USER_FACE = "user_face";
        public static readonly string USER_EYES = "user_eyes";
        public static readonly string USER_COLOR = "user_color";
        public static readonly string USER_HAT = "user_hat";
        public static readonly string USER_CLOTHES = "user_clothes";
        public static readonly string NEWS_IDS = "news_ids";
        public static readonly string ENABLE_NOTIFICATIONS = "enable_notifications";
        public static readonly string FINISHED_TUTORIAL = "finished_tutorial";
        public static readonly string SELECTED_WORLD = "selected_world";
    }
}
