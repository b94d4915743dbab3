namespace Const
{
    /// <summary>
    /// Question types: each names a mini-game, and its prefab External/GamePrefabs/&lt;qtype&gt;. A
    /// game's qtype is its folder name in lower case. The mix types play the questions of several
    /// games in turn (WorldCupController): WORLDCUP draws them at random by level, PRACTISE walks
    /// them in order.
    /// </summary>
    public static class Qtypes
    {
        public static readonly string COUNT = "count";
        public static readonly string CUBEATTACH = "cubeattach";
        public static readonly string CUBECOMBINATION = "cubecombination";
        public static readonly string CUBECUBE = "cubecube";
        public static readonly string DANMENKAIZEN = "danmenkaizen";
        public static readonly string MAKECUBE = "makecube";
        public static readonly string PITTAN3D = "pittan3d";
        public static readonly string RITTAI = "rittai";
        public static readonly string SEEABOVE = "seeabove";
        public static readonly string SIXSIGHT = "sixsight";
        public static readonly string WORLDCUP = "worldcup";
        public static readonly string PRACTISE = "practise";

        /// <summary>
        /// Games drawn as 3D models: the battle shows them on a lighter, see-through background.
        /// </summary>
        private static readonly string[] LIGHT_GAMES = { COUNT, CUBEATTACH, CUBECOMBINATION, CUBECUBE, DANMENKAIZEN, MAKECUBE, PITTAN3D, RITTAI, SIXSIGHT };

        public static bool IsMixGame(string qtype)
        {
            return qtype == WORLDCUP || qtype == PRACTISE;
        }

        public static bool IsPractiseGame(string qtype)
        {
            return qtype == PRACTISE;
        }

        public static bool IsLightGame(string qtype)
        {
            return System.Array.IndexOf(LIGHT_GAMES, qtype) >= 0;
        }
    }
}
