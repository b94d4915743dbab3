using UnityEngine;

namespace Const
{
    /// <summary>
    /// The store pages of the app and the game server's address. SERVER_URL ends in a slash, so an
    /// endpoint path such as "users/select_user" is appended directly.
    /// </summary>
    public static class Urls
    {
        public static readonly string ANDROID_STORE_URL = "https://play.google.com/store/apps/details?id=" + Application.identifier;
        public static readonly string AMAZON_STORE_URL = "https://www.amazon.co.jp/gp/mas/dl/android?p=" + Application.identifier;

        /// <summary>
        /// Taken from the environment variable GAME_SERVER_URL when it is set.
        /// </summary>
        public static string SERVER_URL = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://game-server.example/";
    }
}
