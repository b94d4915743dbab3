/*
 * Sets up the look of one maze node. Awake caches the children by index: 0 is the off image, 1 the
 * start/goal marker, 2 the on image, and the glow is the first child of the on image.
 * ChangeColors, which the controller calls right after instantiation, fills them with the red or
 * blue sprites. Start/goal cells also show the marker, turn on the Warmup animation that the
 * controller later stops through child 2, and are renamed EndRed or EndBlue; plain cells become
 * Red or Blue.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


namespace Games.MonoMaze
{
    public class NodeBlockController : MonoBehaviour
    {
        //子オブジェクト
        GameObject off;
        GameObject on;
        GameObject startGoal;
        GameObject bokashi;

        [Header("Red Node")]
        //スプライト
        public Sprite RedOff;
        public Sprite RedOn;
        public Sprite RedBokashi;

        [Space(10)]
        [Header("Blue Node")]
        public Sprite BlueOff;
        public Sprite BlueOn;
        public Sprite BlueBokashi;

        /// <summary>
        /// Awake runs during Instantiate for an active prefab, so the cache is ready when
        /// ChangeColors is called.
        /// </summary>
        void Awake()
        {
            off = gameObject.transform.GetChild(0).gameObject;
            on = gameObject.transform.GetChild(2).gameObject;
            bokashi = on.transform.GetChild(0).gameObject;
            startGoal = gameObject.transform.GetChild(1).gameObject;
        }

        void Start()
        {

        }

        public void ChangeColors(CellType c)
        {
            if (c == CellType.Red || c == CellType.StartGoalRed)
            {
                off.GetComponent<Image>().sprite = RedOff;
                on.GetComponent<Image>().sprite = RedOn;
                bokashi.GetComponent<Image>().sprite = RedBokashi;
                if (c == CellType.StartGoalRed)
                {
                    startGoal.SetActive(true);
                    on.GetComponent<Animator>().SetBool("Warmup", true);
                    gameObject.name = "EndRed";
                }
                else
                {
                    gameObject.name = "Red";
                }
            }
            // A given value can match at most one of the two checks; any other cell type leaves
            // sprites and name unchanged.
            if (c == CellType.Blue || c == CellType.StartGoalBlue)
            {
                off.GetComponent<Image>().sprite = BlueOff;
                on.GetComponent<Image>().sprite = BlueOn;
                bokashi.GetComponent<Image>().sprite = BlueBokashi;
                if (c == CellType.StartGoalBlue)
                {
                    startGoal.SetActive(true);
                    on.GetComponent<Animator>().SetBool("Warmup", true);
                    gameObject.name = "EndBlue";
                }
                else
                {
                    gameObject.name = "Blue";
                }
            }
        }
    }
}
