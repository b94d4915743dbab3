/*
 * Holds the fixed audio clip names, resource folder paths and colors that other code reads
 * directly, for example Const.AudioName.BGM_MAP when the world map starts its music. The three
 * classes are static and hold only static readonly fields, so nothing is created and each value is
 * set once by the class's static initializer. Folder paths are built by joining a root prefix with
 * a subfolder, and the colors cover default text, transparent empty cells, the difficulty levels
 * and warning and danger timer states.
 */
using UnityEngine;

namespace Const
{
    /// <summary>
    /// Fields are grouped into music, monster effects, battle, weapon, unlock and shared effects
    /// only by the comments between them. They are static readonly rather than const, so their
    /// values are read at run time and cannot be used as switch case labels or attribute arguments.
    /// </summary>
    public static class AudioName
    {
        /// BGM
        public static readonly string BGM_MAIN_THEME = "maintheme";
        public static readonly string BGM_USER_MENU = "usermenu";
        public static readonly string BGM_MAP = "map";
        public static readonly string BGM_BATTLE = "battle";
        public static readonly string BGM_BOSS = "boss";
        public static readonly string BGM_LOBBY = "lobby";
        /// <summary>
        /// Holds the same text as SE_LOSE in the battle group, but the two are separate fields, so
        /// changing one leaves the other as it is.
        /// </summary>
        public static readonly string BGM_LOSE = "lose";
        public static readonly string BGM_WIN = "win";

        /// SE
        public static readonly string SE_MONSTER_BACK = "monster-back";
        /// <summary>
        /// Values in this group mix hyphens (monster-back) and underscores (monster_appear), so
        /// each one has to be copied exactly and cannot be derived from its field name.
        /// </summary>
        public static readonly string SE_MONSTER_LEVELUP = "monster-levelup";
        public static readonly string SE_MONSTER_LEVELUPITEM = "monster-levelupitem";
        public static readonly string SE_MONSTER_SELECT = "monster-select";
        public static readonly string SE_MONSTER_START = "monster-start";
        public static readonly string SE_MONSTER_APPEAR = "monster_appear";
        public static readonly string SE_MONSTER_DISAPPEAR = "monster_disappear";
        /// <summary>
        /// The value begins with monster- although the field name does not, another place where
        /// field name and value do not line up.
        /// </summary>
        public static readonly string SE_BOSS_UNLOCK = "monster-boss-unlock";

        /// Battle SE
        public static readonly string SE_ATTACK_1 = "attack-01";
        public static readonly string SE_ATTACK_2 = "attack-02";
        public static readonly string SE_ATTACK_3 = "attack-03";
        public static readonly string SE_ATTACK_MONSTER = "attack-monster";
        public static readonly string SE_LOSE = "lose";

        ///Weapon SE
        public static readonly string SE_AXE_1 = "monster_axe1";
        /// <summary>
        /// Axe and bow clips come in numbered sets of three, 1 to 3, held as separate fields and
        /// not as an array, so code picking one by index has to map the index to a field itself.
        /// </summary>
        public static readonly string SE_AXE_2 = "monster_axe2";
        public static readonly string SE_AXE_3 = "monster_axe3";
        public static readonly string SE_BOW_1 = "monster_bow1";
        public static readonly string SE_BOW_2 = "monster_bow2";
        public static readonly string SE_BOW_3 = "monster_bow3";

        /// <summary>
        /// WorldMap.UnlockWorld plays this clip when its unlock flash reaches full white.
        /// </summary>
        public static readonly string SE_UNLOCK_WORLD = "monster_unlock_world";
        public static readonly string SE_UNLOCK_WEAPON = "monster_unlock_weapon";

        /// Common
        public static readonly string SE_ANSWER = "answer";
        public static readonly string SE_ARROW = "arrow";
        public static readonly string SE_ATTACK_CUBE = "attack_cube";
        public static readonly string SE_ATTACK_FLOOR = "attack_floor";
        public static readonly string SE_ATTENTION2 = "attention2";
        public static readonly string SE_BACK_PROMENU = "back_promenu";
        public static readonly string SE_BACKVIEW_KAITEN = "backview_kaiten";
        public static readonly string SE_BACKVIEW_SHUTSUGEN = "backview_shutsugen";
        public static readonly string SE_BAKUDAN_DOKAAAN = "bakudan-dokaaan";
        public static readonly string SE_BAKUDAN_GET_BOMB = "bakudan-get_bomb";
        public static readonly string SE_BALLOON = "balloon";
        public static readonly string SE_BLOCK_HANARERU = "block_hanareru";
        public static readonly string SE_BLOCK_KASANARU = "block_kasanaru";
        public static readonly string SE_BOFUN1 = "bofun1";
        public static readonly string SE_BOFUN2 = "bofun2";
        public static readonly string SE_CAMERA = "camera";
        public static readonly string SE_CAMERA_SHUTTER = "camera_shutter";
        public static readonly string SE_CAR = "car";
        public static readonly string SE_CAR_BOON = "car_boon";
        public static readonly string SE_COLORFULPALETTE_DRAG = "colorfulpalette_drag";
        public static readonly string SE_COLORFULPALETTE_DROP = "colorfulpalette_drop";
        public static readonly string SE_CORRECT = "correct";
        public static readonly string SE_COUNTCUBE = "countcube";
        public static readonly string SE_COUNTDOWN = "countdown";
        public static readonly string SE_CROC_GROWL = "croc-growl";
        public static readonly string SE_CROC_WATER = "croc_water";
        public static readonly string SE_CUBE_MOVE = "cube_move";
        public static readonly string SE_CUBE_PITA = "cube_pita";
        public static readonly string SE_CUT = "cut";
        public static readonly string SE_DRONE_01 = "drone-01";
        public static readonly string SE_DRONE_01_FAST = "drone-01-fast";
        public static readonly string SE_DRONE_UP = "drone-up";
        public static readonly string SE_EXTEND_LINE = "extend_line";
        public static readonly string SE_FAAAN = "faaan";
        public static readonly string SE_FITTHEBLOCK = "fittheblock";
        public static readonly string SE_FOLDPAPER = "foldpaper";
        public static readonly string SE_HAJIMEKARA = "hajimekara";
        public static readonly string SE_HINT = "hint";
        public static readonly string SE_INCORRECT = "incorrect";
        public static readonly string SE_JUNBAN_GET_ITEM = "junban-get_item";
        public static readonly string SE_JUNBAN_SINK_FLOOR = "junban-sink_floor";
        public static readonly string SE_KAIDAN_DOWN = "kaidan_down";
        public static readonly string SE_KAIDAN_UP = "kaidan_up";
        public static readonly string SE_KAITEN = "kaiten";
        public static readonly string SE_LASERBEAM = "laserbeam";
        public static readonly string SE_LEVELUP_SE = "levelup_se";
        public static readonly string SE_LILY_SINK = "lily_sink";
        public static readonly string SE_MAKECUBE_DONE = "makecube_done";
        public static readonly string SE_MAKECUBE_SHOT = "makecube_shot";
        public static readonly string SE_MAZE_CRASH = "maze_crash";
        public static readonly string SE_MEIROBUTTON = "meirobutton";
        public static readonly string SE_MIHARI_MISS = "mihari-miss";
        public static readonly string SE_MINUS = "minus";
        public static readonly string SE_MINUS_FROG = "minus-frog";
        public static readonly string SE_MOAIMAZE_WALK = "moaimaze_walk";
        public static readonly string SE_MOAIMAZE_PUSH = "moaimaze_push";
        public static readonly string SE_MUSHROOM_CURSOR = "mushroom_cursor";
        public static readonly string SE_MUSHROOM_GOAL = "mushroom_goal";
        public static readonly string SE_MUSHROOM_WALK = "mushroom_walk";
        public static readonly string SE_NAKIGOE_FROG = "nakigoe_frog";
        public static readonly string SE_NAKIGOE_FUSEN = "nakigoe_fusen";
        public static readonly string SE_NAKIGOE_NEKO = "nakigoe_neko";
        public static readonly string SE_NAKIGOE_PENGUIN = "nakigoe_penguin";
        public static readonly string SE_ONAJIKAZU_FALL_AFTER = "onajikazu_fall_after";
        public static readonly string SE_ONAJIKAZU_FALL_BEFORE = "onajikazu_fall_before";
        public static readonly string SE_ONAJIKAZU_MOVE = "onajikazu_move";
        public static readonly string SE_OTHER = "other";
        public static readonly string SE_PANELMOVE = "panelmove";
        public static readonly string SE_PAPER_CLOSE = "paper-close";
        public static readonly string SE_PAPER_OPEN = "paper-open";
        public static readonly string SE_PIECE = "piece";
        public static readonly string SE_PLUS = "plus";
        public static readonly string SE_PLUS_FROG = "plus-frog";
        public static readonly string SE_POLICE_SIREN = "police_siren";
        public static readonly string SE_POPUP_FALL = "popup-fall";
        public static readonly string SE_ROTATE_WALL = "rotate_wall";
        public static readonly string SE_SHIP = "ship";
        public static readonly string SE_SHOTOTSU = "shototsu";
        public static readonly string SE_SLIDE = "slide";
        public static readonly string SE_SPIN = "spin";
        public static readonly string SE_STONE = "stone";
        public static readonly string SE_SUBMIT = "submit";
        public static readonly string SE_TIMEUP = "timeup";
        public static readonly string SE_TRAIN = "train";
        public static readonly string SE_TWINMAZE_GOAL = "twinmaze_goal";
        public static readonly string SE_TWINMAZE_MISS = "twinmaze_miss";
        public static readonly string SE_WARP = "warp";
        public static readonly string SE_WARP_WARP = "warp-warp";
        public static readonly string SE_SWITCH_DOWN = "switch_down";
        public static readonly string SE_SWITCH_UP = "switch_up";
        /// <summary>
        /// The shared block is mostly ordered by value but not strictly (the switch pair and this
        /// field come after warp), so search for a name instead of relying on position.
        /// </summary>
        public static readonly string SE_BALLOON_DAMAGE = "balloon_damage";
    }

    /// <summary>
    /// Most entries end in a slash so a file name can be appended directly, for example SE_DIR_PATH
    /// + "correct" gives "External/Sounds/SE/correct".
    /// </summary>
    public static class DirPath
    {
        /// <summary>
        /// The two roots; every other path in this class starts with one of them.
        /// </summary>
        public static readonly string LOCAL_DIR_PATH = "Local/";
        public static readonly string EXTERNAL_DIR_PATH = "External/";

        /// <summary>
        /// Static readonly fields are set in the order they are written, so this must stay below
        /// EXTERNAL_DIR_PATH; placed above it, the prefix would still be null and the result would
        /// be just "Games/".
        /// </summary>
        public static readonly string GAMEASSETS_DIR_PATH = EXTERNAL_DIR_PATH + "Games/";
        /// <summary>
        /// BGM and SE paths are written out in full rather than built from EXTERNAL_DIR_PATH, so
        /// they do not follow a change to that field.
        /// </summary>
        public static readonly string BGM_DIR_PATH = "External/Sounds/BGM/";
        public static readonly string SE_DIR_PATH = "External/Sounds/SE/";
        public static readonly string GAME_PREFAB_DIR_PATH = EXTERNAL_DIR_PATH + "GamePrefabs/";

        /// Views
        public static readonly string CORE_VIEW_DIR_PATH = LOCAL_DIR_PATH + "Prefabs/Core/View/";

        /// Jsons
        public static readonly string JSON_DIR_PATH = EXTERNAL_DIR_PATH + "Jsons/";

        /// Popup
        public static readonly string POPUP_DIR_PATH = LOCAL_DIR_PATH + "Prefabs/Popup/";

        // SceneLoader
        public static readonly string SCENELOADER_DIR_PATH = LOCAL_DIR_PATH + "Prefabs/SceneLoader/";

        /// Sprites
        public static readonly string GROUPS_DIR_PATH = LOCAL_DIR_PATH + "Sprites/Groups/Groups";
        /// <summary>
        /// Like GROUPS_DIR_PATH above, this ends in a name instead of a slash and gives
        /// "Local/Sprites/Icons/Icons", while MEDALS_DIR_PATH below is a plain folder ending in a
        /// slash.
        /// </summary>
        public static readonly string ICONS_DIR_PATH = LOCAL_DIR_PATH + "Sprites/Icons/Icons";
        public static readonly string MEDALS_DIR_PATH = LOCAL_DIR_PATH + "Sprites/Medals/";
    }

    /// <summary>
    /// Color32 stores red, green, blue and alpha as bytes from 0 to 255; converting to Unity's
    /// Color divides each by 255, so 250 becomes about 0.98 and the alpha of 0 in COLOR_EMPTY makes
    /// it fully transparent.
    /// </summary>
    public static class GameColors
    {
        //default color
        public static readonly Color32 COLOR_DEFAULT_TEXT = new Color32(98, 92, 84, 255);

        //colors for empty cells
        public static readonly Color32 COLOR_EMPTY = new Color32(255, 255, 255, 0);

        /// <summary>
        /// COLOR_EASY has the same channels (250, 195, 83) as WARNING_TIME further down.
        /// </summary>
        public static readonly Color32 COLOR_EASY = new Color32(250, 195, 83, 255);
        public static readonly Color32 COLOR_NORMAL = new Color32(115, 196, 167, 255);
        public static readonly Color32 COLOR_HARD = new Color32(92, 122, 196, 255);
        public static readonly Color32 COLOR_VERYHARD = new Color32(239, 114, 108, 255);
        public static readonly Color32 COLOR_DUNGEON = new Color32(75, 73, 79, 255);

        //cell time
        public static readonly Color32 EASY_WARNING_TIME = new Color32(252, 136, 61, 255);
        /// <summary>
        /// EASY_DANGER_TIME has the same channels (253, 79, 75) as DANGER_TIME, while the HARD_
        /// pair below uses lighter yellow values.
        /// </summary>
        public static readonly Color32 EASY_DANGER_TIME = new Color32(253, 79, 75, 255);
        public static readonly Color32 HARD_WARNING_TIME = new Color32(247, 219, 125, 255);
        public static readonly Color32 HARD_DANGER_TIME = new Color32(251, 208, 20, 255);
        public static readonly Color32 WARNING_TIME = new Color32(250, 195, 83, 255);
        public static readonly Color32 DANGER_TIME = new Color32(253, 79, 75, 255);
    }
}
