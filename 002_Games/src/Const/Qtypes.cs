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
        public static readonly string AROUNDTHEWORLD = "aroundtheworld";
        public static readonly string ARRANGEWATERMELON = "arrangewatermelon";
        public static readonly string ARROWBARRIERMAZE = "arrowbarriermaze";
        public static readonly string ARROWMAZE = "arrowmaze";
        public static readonly string BACKVIEW = "backview";
        public static readonly string BALLOONSBOMBS = "balloonsbombs";
        public static readonly string BLACKWHITETICTACTOE = "blackwhitetictactoe";
        public static readonly string BLOCKOVERLAP = "blockoverlap";
        public static readonly string BOMB = "bomb";
        public static readonly string BOMB2ND = "bomb2nd";
        public static readonly string BONGARD = "bongard";
        public static readonly string COINMAZEBATTLE = "coinmazebattle";
        public static readonly string COLORFULPALLETE = "colorfulpallete";
        public static readonly string COMBINEBLOCKS = "combineblocks";
        public static readonly string CONNECTIMAGES = "connectimages";
        public static readonly string CONNECTINORDER = "connectinorder";
        public static readonly string CONNECTMARK = "connectmark";
        public static readonly string COUNT = "count";
        public static readonly string COUNTDIFFERENCE = "countdifference";
        public static readonly string CROCODILE = "crocodile";
        public static readonly string CUBEATTACH = "cubeattach";
        public static readonly string CUBECOMBINATION = "cubecombination";
        public static readonly string CUBECUBE = "cubecube";
        public static readonly string DANMENKAIZEN = "danmenkaizen";
        public static readonly string DIVIDEBLOCK = "divideblock";
        public static readonly string DIVIDEBLOCKKAIZEN = "divideblockkaizen";
        public static readonly string DOUBLELASERBEAM = "doublelaserbeam";
        public static readonly string EXTENDLINE = "extendline";
        public static readonly string FINDSQUARE = "findsquare";
        public static readonly string FINDTRIANGLE = "findtriangle";
        public static readonly string FITTHEBLOCKS = "fittheblocks";
        public static readonly string FITTHEBLOCKSKAIZEN = "fittheblockskaizen";
        public static readonly string FITTHECOLORFULBLOCKS = "fitthecolorfulblocks";
        public static readonly string FOLDPAPER = "foldpaper";
        public static readonly string FOURISINVALID = "fourisinvalid";
        public static readonly string FROGCOUNT = "frogcount";
        public static readonly string GETRICH = "getrich";
        public static readonly string GHOSTMANSION = "ghostmansion";
        public static readonly string HIDDENCOUNT = "hiddencount";
        public static readonly string HORSELABYRINTH = "horselabyrinth";
        public static readonly string ICFINDSQUARE = "icfindsquare";
        public static readonly string ICLEFTBALLOON = "icleftballoon";
        public static readonly string ICEFLOOR = "icefloor";
        public static readonly string ICEFLOOR2ND = "icefloor2nd";
        public static readonly string INORDER = "inorder";
        public static readonly string JALRORO = "jalroro";
        public static readonly string JUNBANLINE = "junbanline";
        public static readonly string JUNBANPLANE = "junbanplane";
        public static readonly string KAIDANMAZE = "kaidanmaze";
        public static readonly string KILLBALLOON = "killballoon";
        public static readonly string LADYBUGMAZE = "ladybugmaze";
        public static readonly string LASERBEAM = "laserbeam";
        public static readonly string LEFTBALLOON = "leftballoon";
        public static readonly string MAKECUBE = "makecube";
        public static readonly string MAKETREES = "maketrees";
        public static readonly string MATHMAZE = "mathmaze";
        public static readonly string MOAIMAZE = "moaimaze";
        public static readonly string MOGURARESCUE = "mogurarescue";
        public static readonly string MONOMAZE = "monomaze";
        public static readonly string MONSTERBOMB = "monsterbomb";
        public static readonly string MOREMELON = "moremelon";
        public static readonly string NUMBERBALLOON = "numberballoon";
        public static readonly string NUMBERLINK = "numberlink";
        public static readonly string NUMBERPITTAN = "numberpittan";
        public static readonly string ONESTROKE = "onestroke";
        public static readonly string ONESTROKEPROGRAMMING = "onestrokeprogramming";
        public static readonly string OTHELLO = "othello";
        public static readonly string PAINTROLLER = "paintroller";
        public static readonly string PATHGAMECONTROLLER = "pathgamecontroller";
        public static readonly string PATHGAMEKAIZEN = "pathgamekaizen";
        public static readonly string PITTAN = "pittan";
        public static readonly string PITTAN3D = "pittan3d";
        public static readonly string PLANES = "planes";
        public static readonly string PROGRESSION = "progression";
        public static readonly string PROJECTION = "projection";
        public static readonly string PUZZLE = "puzzle";
        public static readonly string PUZZLEKAIZEN = "puzzlekaizen";
        public static readonly string RITTAI = "rittai";
        public static readonly string ROTATEDOOR = "rotatedoor";
        public static readonly string ROTATEDOORMAZE = "rotatedoormaze";
        public static readonly string SEEABOVE = "seeabove";
        public static readonly string SIMPLEPUZZLE = "simplepuzzle";
        public static readonly string SIXSIGHT = "sixsight";
        public static readonly string STAMP = "stamp";
        public static readonly string SUPERKILLBALLOONKAIZEN = "superkillballoonkaizen";
        public static readonly string TAORERU = "taoreru";
        public static readonly string TRANSIT = "transit";
        public static readonly string TSURARAMAZE = "tsuraramaze";
        public static readonly string TURNBLOCKS = "turnblocks";
        public static readonly string TWINMAZE = "twinmaze";
        public static readonly string TWOCOLORS = "twocolors";
        public static readonly string TWOIMAGES = "twoimages";
        public static readonly string UNBALANCE = "unbalance";
        public static readonly string WATERMAZE = "watermaze";
        public static readonly string WINDMAZE = "windmaze";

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
