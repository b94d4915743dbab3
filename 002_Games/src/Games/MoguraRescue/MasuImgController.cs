/*
 * Switches the child images of one grid cell in the MoguraRescue game: the hole states, the
 * character expressions and the road connectors. InitImg resets the cell for a new board, and the
 * other methods change which images are shown after taps, correct answers and mistakes.
 */
using UnityEngine;

namespace Games.MoguraRescue{
    public class MasuImgController : MonoBehaviour {

        [SerializeField] //[SerializeField]シリアライズ化…オブジェクトの内部状態を出力したりスクリプトで設定した値とインスペクターに保存される値を同期するのに使われる
        public GameObject hole_on;
        public GameObject hole_off;
        public GameObject hole_tap;
        public GameObject hole_seikai;
        public GameObject komatta_1;
        public GameObject komatta_2;
        public GameObject odoroki;
        public GameObject ikari_1;
        public GameObject ikari_2;
        public GameObject road_yoko;
        public GameObject road_tate;
        public GameObject road_default_yoko;
        public GameObject road_default_tate;
        public GameObject road_seikai_yoko;
        public GameObject road_seikai_tate;


        /// <summary>
        /// Hides everything, then shows hole_off and resets odoroki's scale, which ShowRoad may
        /// have tweened to zero.
        /// </summary>
        public void InitImg(int i, int level, int mog_flag)//i(masuNum)レベル(level)もぐらフラグ(mog_flag)
        {
            //全部一旦非表示
            hole_on.SetActive(false);
            hole_tap.SetActive(false);
            hole_seikai.SetActive(false);
            komatta_1.SetActive(false);
            komatta_2.SetActive(false);
            odoroki.SetActive(false);
            ikari_1.SetActive(false);
            ikari_2.SetActive(false);
            road_yoko.SetActive(false);
            road_tate.SetActive(false);
            road_default_yoko.SetActive(false);
            road_default_tate.SetActive(false);
            road_seikai_yoko.SetActive(false);
            road_seikai_tate.SetActive(false);

            //穴（普通）を表示
            hole_off.SetActive(true);

            //おどろきの大きさを戻す
            odoroki.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            

            //※masuNumは0始まり
            if (i % level != level - 1)
            {
                road_default_yoko.SetActive(true);
            }
            if (i < level * (level - 1))
            {
                road_default_tate.SetActive(true);
            }

            //もぐらがいたら穴（普通）を非表示 、穴（もぐら）と穴（もぐら）の丸印を表示
            if (mog_flag == 1)
            {
                hole_off.SetActive(false);
                hole_on.SetActive(true);
                komatta_1.SetActive(true);
            }

            //もぐら分のフレームがあったらもぐら分のフレームを表示
            if (mog_flag == 2)
            {
                hole_off.SetActive(false);
                hole_on.SetActive(true);
            }
        }

        public void OdorokiController(bool active)//おどろき（成功した時）表示、非表示
        {
            if (active)
            {
                komatta_1.SetActive(false);
                komatta_2.SetActive(false);
                odoroki.SetActive(true);
            }
            else
            {
                komatta_1.SetActive(true);
                odoroki.SetActive(false);
            }
        }

        //穴（道あり）について穴（普通）で表示、穴（道あり）で非表示、逆も同じ
        public void HoleTapActive(bool active)
        {
            if (active)
            {
                hole_off.SetActive(false);
                hole_tap.SetActive(true);
            }
            else
            {
                hole_off.SetActive(true);
                hole_tap.SetActive(false);
            }
        }

        public void ShowRoad(int mog_flag)	//正解した時
        {
            komatta_2.SetActive(false);
            hole_tap.SetActive(false);
            hole_seikai.SetActive(true);

            // hole_seikai was activated just above, so this block always runs. Whichever of
            // road_yoko and road_tate is showing is swapped for its seikai image.
            if (hole_seikai.activeSelf)
            {

                if (road_yoko.activeSelf)
                {

                    road_yoko.SetActive(false);
                    road_seikai_yoko.SetActive(true);
                }

                if (road_tate.activeSelf)
                {

                    road_tate.SetActive(false);
                    road_seikai_tate.SetActive(true);
                }
            }

            if(mog_flag == 1)	//もぐら分だったら
            {
                // Shrinks odoroki to zero over 0.3 s; InitImg restores its scale.
                iTween.ScaleTo(odoroki.gameObject, iTween.Hash(
                "x", 0, "y", 0, "time", 0.3f, "easetype", iTween.EaseType.easeInQuart
                ));
            }


        }

        /// <summary>
        /// Only when mog_flag is 1 and seed_flag is false does it switch the expression to ikari_1
        /// and return 1. Every other case changes nothing and returns 0.
        /// </summary>
        public int IkariController(int mog_flag, bool seed_flag)	//もぐら分の怒りと通常時の怒りの表示切替（間違えた時）
        {
            if (mog_flag == 1 && !seed_flag)	//もぐら分だったら
            {
                komatta_1.SetActive(false);
                komatta_2.SetActive(false);
                odoroki.SetActive(false);
                ikari_1.SetActive(true);
                return 1;
            }
            else
            {
                return 0;
            }

        }
    }
}
